/*
 * Shows a two-line message panel that slides up from y 800, rests, and slides back down. Start
 * sets it up, Update moves it once per call and returns Wait until it is gone, and Draw renders it
 * at the current y. A stopping popup rests at 350 and sets the game's paused flags when it
 * arrives; it only leaves once PlatformerGame.popUpPaused is false.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;

namespace rock_a_block
{
    public class PopUp
    {
        public String str;
        public String str2;
        public bool canCancel;
        public PopUpResult result;
        public float y;
        public int wait;
        public bool active;
        public bool willStop;


        public void Start(String astr, String astr2, bool acancel,bool stop)
        {
            str = astr;
            str2 = astr2;
            canCancel = acancel;
            result = PopUpResult.Wait;
            y = 800;
            wait = 200;
            active = true;
            willStop = stop;
        }

        public PopUp()
        {
            active = false;
        }

        // returns if should disappear

        public PopUpResult Update()
        {
            int restY = 500;
            if (!active)
                return PopUpResult.Done;

            if (willStop)
                restY = 350;
            // Moves up 10 per update, so a non-stopping popup reaches 500 after 30 updates; there
            // wait becomes 300 and the check below lowers it to 299 in the same call.
            if (y > restY && wait > 0)
            {
                y -= 10;
                if (y <= restY)
                {
                    if (willStop)
                    {
                        PlatformerGame.popUpPaused = true;
                        PlatformerGame.paused = true;
                        wait = 0;
                    }
                    else
                        wait = 300;
                }
            }
            if (y <= 500 && wait > 0)
            {
                wait--;
            }

            // Moves down 10 per update; starting from 500 it passes 800 after 31 updates, then it
            // deactivates and returns Done.
            if(wait==0&&!PlatformerGame.popUpPaused)
            {
                y += 10;
                if (y > 800)
                {
                    result = PopUpResult.Done;
                    this.active = false;
                    return result;
                }
            }

            return result;
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            if (!active)
                return;

            Rectangle titleSafeArea = PlatformerGame.graphics.GraphicsDevice.Viewport.TitleSafeArea;
            Vector2 titleSafeTopLeft = new Vector2(titleSafeArea.X, titleSafeArea.Y);
            Vector2 titleSafeCenter = new Vector2(titleSafeArea.X+titleSafeArea.Width/2f, titleSafeArea.Y+titleSafeArea.Height/2f);


            Vector2 meas1 = Menu.font.MeasureString(str);
            Vector2 meas2 = Menu.font.MeasureString(str2);
            Vector2 pos1 = titleSafeCenter - meas1 / 2;
            Vector2 pos2 = titleSafeCenter - meas2 / 2;

            Texture2D panelTex = PlatformerGame.popupTex;
            if (willStop)
                panelTex = PlatformerGame.popupTexMed;

            Vector2 texMeas = new Vector2(panelTex.Width,panelTex.Height);
            // This works out to half the panel height minus half the second line's height, which
            // centres that line vertically inside the panel.
            float h = pos2.Y-(titleSafeCenter.Y-texMeas.Y/2);

            // titleSafeCenter is reused as the panel's top-left corner, taking its y from the
            // animated position.
            titleSafeCenter.Y = this.y;
            titleSafeCenter.X -= texMeas.X / 2;

            Color txtColor = new Color(13, 107, 221, 255);

            spriteBatch.Draw(panelTex, titleSafeCenter, Color.White);

            pos1.X += 43;
            pos2.X += 43;

            pos1.Y = this.y + h -20;
            pos2.Y = this.y + h +20;

            spriteBatch.DrawString(Menu.font, str, pos1, txtColor);
            spriteBatch.DrawString(Menu.font, str2, pos2, txtColor);

        }
    }
}
