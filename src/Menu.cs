/*
 * Builds and drives a tree of game menus, each a list of MenuItem entries whose next field points
 * to a submenu. One root Menu holds the navigation state: Active is the menu on screen, Parent
 * links lead back, and current and current2 are the first and second player's cursors. Update
 * advances the shared bring-on transition, then passes each relevant pad to HandleInput.
 * HandleInput uses padButton for edge-triggered presses and moves Active forward on a select or
 * back to Parent on Back. Draw renders Active, or ActiveLast once a final choice has left Active
 * null, as a buy screen, a vertical button list or a three-column icon grid. Previous pad and
 * keyboard states are saved only after a frame's input, so each press fires once.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
#endregion

namespace rock_a_block
{
    public class Menu
    {
        /// <summary>
        /// Transition state shared by every menu. Update advances it each frame, its statusX slides
        /// everything Draw renders sideways, and while its mode is Done there is no drawing and no
        /// input.
        /// </summary>
        public static bringOn status = new bringOn();
        /// <summary>
        /// Per-item lock flags indexed like items; null means nothing is locked. When set, it needs
        /// an entry for every item, because Draw and HandleInput index it by item position.
        /// </summary>
        public bool[] locked;

        /// <summary>
        /// Shared by every menu: the font for labels and titles, the background used when no
        /// override is given, and the selected and unselected button images for list menus.
        /// </summary>
        public static SpriteFont font;
        public static Texture2D background;
        public static Texture2D button;
        public static Texture2D buttonUnselected;
        /// <summary>
        /// Optional left and right arrow images, drawn at fixed screen spots when non-null.
        /// </summary>
        public Texture2D buttonL;
        public Texture2D buttonR;
        /// <summary>
        /// Replaces the shared background for this menu when non-null.
        /// </summary>
        public Texture2D backgroundOverride;
        /// <summary>
        /// Grid highlight for the first player's cursor. On scroller menus, grid icons, highlights
        /// and padlocks are drawn only when this is non-null.
        /// </summary>
        public Texture2D hiLite;
        /// <summary>
        /// Menu currently shown and taking input; only the root's field drives navigation. It
        /// becomes the selected item's next menu, which may be null after a final choice.
        /// </summary>
        public Menu Active;
        /// <summary>
        /// Menu left by the last forward selection; Draw shows it while Active is null.
        /// </summary>
        public Menu ActiveLast;
        /// <summary>
        /// Menu to return to on Back, set when this menu is entered.
        /// </summary>
        public Menu Parent;

        /// <summary>
        /// When true, Draw shows only the buy screen and HandleInput handles only buy or Back. It
        /// is cleared on every input pass outside trial mode.
        /// </summary>
        public bool buyNow;

        /// <summary>
        /// Insertion order gives the item index used for cursors, grid cells, locked flags and save
        /// lookups.
        /// </summary>
        private List<MenuItem> items;
        /// <summary>
        /// Cursor of player slot 0 in whatever menu is active; set back to 0 whenever a selection
        /// enters a new menu.
        /// </summary>
        private int current;
        /// <summary>
        /// Cursor of player slot 1, used on SCROLLER2 menus; only Reset sets it back to 0.
        /// </summary>
        private int current2;
        /// <summary>
        /// Concatenation of the str of each item chosen along the path; e.g. choosing "Play" then
        /// "Easy" gives "PlayEasy". On SCROLLER2 it holds the first player's pick.
        /// </summary>
        public string pressed;
        /// <summary>
        /// Second player's pick on a SCROLLER2 menu.
        /// </summary>
        public string pressed2;
        public MenuType menuType;
        /// <summary>
        /// The bits combine: 3 means both players have chosen, which is what lets a SCROLLER2
        /// selection advance.
        /// </summary>
        int ready; // 1: guy 1 has chosen it, 2: guy 2 has chosen it
        /// <summary>
        /// Value of the root's pressed before this menu was entered; Back restores it.
        /// </summary>
        public string pressedParent;
        public string pressed2Parent;

        /// <summary>
        /// Pad that drives MAIN and SCROLLER menus and the first player on SCROLLER2. A selection
        /// on a MAIN menu reassigns it to the selecting pad.
        /// </summary>
        public static PlayerIndex controllingPlayer = PlayerIndex.One;
        /// <summary>
        /// Pad that last made a second-player pick on SCROLLER2.
        /// </summary>
        public static PlayerIndex controllingPlayer2 = PlayerIndex.Two;
        /// <summary>
        /// Previous frame's pad state per PlayerIndex. It is written at the end of each HandleInput
        /// call, so every padButton test within one call compares against the same earlier state.
        /// </summary>
        public static GamePadState[] gamePadStatePrev = new GamePadState[4];
        /// <summary>
        /// Written only by Update after all HandleInput calls of a frame, so every pad handled in
        /// that frame sees the same key edges.
        /// </summary>
        public static KeyboardState keyboardStatePrev = new KeyboardState();

        /// <summary>
        /// Constructs a menu with no pictures and no locks, such as the main menu.
        /// </summary>
        public Menu(MenuType amenuType)
            : this(amenuType, null, null, null, null, null)
        {
        }

        /// <summary>
        /// Constructs a new menu.
        /// </summary>
        public Menu(MenuType amenuType, Texture2D abackground, Texture2D abuttonLeft, Texture2D abuttonRight, Texture2D ahiLite, bool[] alocked)
        {
            locked = alocked;
            Parent = null;
            // A new menu is its own root: Active starts at itself and there is no Parent.
            Active = this;
            items = new List<MenuItem>();
            current = 0;
            pressed = "";
            pressed2 = "";
            menuType = amenuType;
            backgroundOverride = abackground;
            buttonL = abuttonLeft;
            buttonR = abuttonRight;
            hiLite = ahiLite;
        }

        /// <summary>
        /// Returns a root menu to its first screen, with both cursors at 0 and no pending picks.
        /// ActiveLast, buyNow and other menus' fields are left as they are.
        /// </summary>
        public void Reset()
        {
            Parent = null;
            Active = this;
            current = 0;
            current2 = 0;
            pressed = "";
            pressed2 = "";
            ready = 0;
        }



        /// <summary>
        /// An ExcludedFromTrial item shows a not-in-trial badge on list menus and cannot be
        /// selected while Guide.IsTrialMode is true.
        /// </summary>
        public void AddItem(MenuItem item, bool ExcludedFromTrial)
        {
            item.ExcludedFromTrial = ExcludedFromTrial;
            items.Add(item);
        }
        public void AddItem(MenuItem item)
        {
            item.ExcludedFromTrial = false;
            items.Add(item);
        }

        /// <summary>
        /// Draws the active menu.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch)
        {
            // Cursor and ready state always come from this root menu, not from the menu being
            // drawn.
            Menu a = Active;
            if (status.statusMode == bringOnMode.Done) // draw nothing while fading out
            {
                return;
            }
            // A final choice leaves Active null, so the menu just left stays on screen.
            if (a == null)
            {
                a = ActiveLast;
            }
            // Everything is shifted horizontally by the transition's statusX so the whole menu
            // slides in and out together.
            Vector2 outOffset = new Vector2(status.statusX, 0);
            float x = 50;
            int j = 0;
            int num = a.items.Count;
            // The buy screen replaces the whole menu.
            if (a.buyNow)
            {
                spriteBatch.Draw(PlatformerGame.buyNow, outOffset, Color.White);
                return;
            }
            if (a.backgroundOverride != null)
            {
                spriteBatch.Draw(a.backgroundOverride, outOffset, Color.White);
            }
            else
            {
                spriteBatch.Draw(background, outOffset, Color.White);
            }
            if (a.buttonL != null)
            {
                Vector2 arrowPosition = new Vector2(488, 473);
                spriteBatch.Draw(a.buttonL, outOffset + arrowPosition, Color.White);
            }
            if (a.buttonR != null)
            {
                Vector2 arrowPosition = new Vector2(1020, 473);
                spriteBatch.Draw(a.buttonR, outOffset + arrowPosition, Color.White);
            }
            // Scroller layout: items fill a grid three columns wide, with a large preview of each
            // selected item.
            if (a.menuType == MenuType.SCROLLER || a.menuType == MenuType.SCROLLER2)
            {
                Vector2 gridOrigin = new Vector2(367, 302);
                if (a.menuType == MenuType.SCROLLER2)
                {
                    gridOrigin = new Vector2(589, 273);
                }
                // Each player's ready label appears once that player's bit is set, one label on
                // each half of the screen.
                if (a.menuType == MenuType.SCROLLER2)
                {
                    if ((ready & 1) == 1)
                    {
                        spriteBatch.DrawString(font, "ready", new Vector2(390, 540) + outOffset, Color.Blue);
                    }
                    if ((ready & 2) == 2)
                    {
                        spriteBatch.DrawString(font, "ready", new Vector2(930, 540) + outOffset, Color.Blue);
                    }
                }
                foreach (MenuItem item in a.items)
                {
                    Vector2 cellPosition = gridOrigin;
                    Vector2 pos = item.offset;
                    // Preview of the first player's item at item.offset. On SCROLLER2 it is scaled
                    // to 60% and centred 40 px up and left of offset; e.g. a 200x100 texture
                    // becomes 120x60, with its left edge at offset.X - 40 - 60.
                    if (j == current)
                    {
                        if (a.menuType == MenuType.SCROLLER2)
                        {
                            Rectangle previewRect = new Rectangle((int)(pos.X + outOffset.X) - 40, (int)(pos.Y + outOffset.Y) - 40, (int)(item.tex.Width * 0.6f), (int)(item.tex.Height * 0.6f));
                            float previewScale = 0.6f;
                            previewRect.X -= (int)(item.tex.Width * previewScale * 0.5f);
                            previewRect.Y -= (int)(item.tex.Height * previewScale * 0.5f);
                            previewRect.Width = (int)(item.tex.Width * previewScale);
                            previewRect.Height = (int)(item.tex.Height * previewScale);
                            spriteBatch.Draw(item.tex, previewRect, Color.White);
                        }
                        else
                        {
                            // On SCROLLER the preview is drawn at full size, centred on offset.
                            pos.X = pos.X - item.tex.Width * 0.5f;
                            pos.Y = pos.Y - item.tex.Height * 0.5f;
                            spriteBatch.Draw(item.tex, pos + outOffset, Color.White);
                        }
                    }
                    // The second player's preview uses the same scaling but sits 500 px to the
                    // right of the first player's.
                    if (j == current2 && a.menuType == MenuType.SCROLLER2)
                    {
                        Rectangle previewRect = new Rectangle((int)(pos.X + outOffset.X) + 500, (int)(pos.Y + outOffset.Y) - 40, (int)(item.tex.Width * 0.6f), (int)(item.tex.Height * 0.6f));
                        float previewScale = 0.6f;
                        previewRect.X -= (int)(item.tex.Width * previewScale * 0.5f);
                        previewRect.Y -= (int)(item.tex.Height * previewScale * 0.5f);
                        previewRect.Width = (int)(item.tex.Width * previewScale);
                        previewRect.Height = (int)(item.tex.Height * previewScale);
                        spriteBatch.Draw(item.tex, previewRect, Color.White);
                    }
                    // Grid cell from the index: column j % 3 at 89 px and row j / 3 at 88 px. E.g.
                    // j = 4 gives column 1, row 1, so the cell is at (+89, +88) from gridOrigin.
                    float xOff = (j % 3) * 89;
                    float yOff = (j / 3) * 88;
                    cellPosition.X += xOff;
                    cellPosition.Y += yOff;
                    // The icon anchor is 27, 23 into the cell; the scaling below replaces the
                    // 50x50 size.
                    Rectangle iconRect = new Rectangle((int)(cellPosition.X + outOffset.X) + 27, (int)(cellPosition.Y + outOffset.Y) + 23, 50, 50);
                    if (a.hiLite != null)
                    {
                        if (j == current)
                        {
                            // The highlight is drawn up and left by (16, 18) to frame the cell,
                            // and then cellPosition is restored for the icons below.
                            cellPosition.X -= 16;
                            cellPosition.Y -= 18;
                            spriteBatch.Draw(a.hiLite, cellPosition + outOffset, Color.White);
                            cellPosition.X += 16;
                            cellPosition.Y += 18;
                        }
                        // The second player's frame is a combined image when both cursors share a
                        // cell, drawn over the first player's highlight; otherwise it is the
                        // second player's own image.
                        if (j == current2 && a.menuType == MenuType.SCROLLER2)
                        {
                            cellPosition.X -= 16;
                            cellPosition.Y -= 18;
                            if (current == current2)
                            {
                                spriteBatch.Draw(PlatformerGame.buttonCTGrid3, cellPosition + outOffset, Color.White); // both people on same one
                            }
                            else
                            {
                                spriteBatch.Draw(PlatformerGame.buttonCTGrid2, cellPosition + outOffset, Color.White); // person 2
                            }
                            cellPosition.X += 16;
                            cellPosition.Y += 18;
                        }
                        // Scales so the longer side is 60 px and centres the icon on the anchor;
                        // e.g. 120x80 gives scale 0.5 and size 60x40, with the anchor moved 30 px
                        // left and 20 px up.
                        if (item.tex.Height < item.tex.Width)
                        {
                            float scale = 60f / item.tex.Width;
                            iconRect.X -= (int)(item.tex.Width * scale * 0.5f);
                            iconRect.Y -= (int)(item.tex.Height * scale * 0.5f);
                            iconRect.Width = (int)(item.tex.Width * scale);
                            iconRect.Height = (int)(item.tex.Height * scale);
                        }
                        else
                        {
                            float scale = 60f / item.tex.Height;
                            iconRect.X -= (int)(item.tex.Width * scale * 0.5f);
                            iconRect.Y -= (int)(item.tex.Height * scale * 0.5f);
                            iconRect.Width = (int)(item.tex.Width * scale);
                            iconRect.Height = (int)(item.tex.Height * scale);
                        }
                        spriteBatch.Draw(item.tex, iconRect, Color.White);
                        // A locked item's padlock is a 75 px square starting 15 px above and left
                        // of the cell origin.
                        if (a.locked != null)
                        {
                            if (a.locked[j])
                            {
                                iconRect = new Rectangle((int)(cellPosition.X + outOffset.X) - 15, (int)(cellPosition.Y + outOffset.Y) - 15, 75, 75);
                                spriteBatch.Draw(PlatformerGame.buttonPadlock, iconRect, Color.White);
                            }
                        }
                    }
                    j++;
                }

                // if's a level select, show the little collection items on the current map.
                if (a.items[0].str.ToLower().Contains("map") == true)
                {
                    // Five collectible icons sit 80 px apart. Bit i of the save's beaten entry for
                    // the map under the cursor lights icon i; e.g. beaten 5 (binary 101) lights
                    // icons 0 and 2 and dims the rest with a grey tint.
                    Vector2 collectiblesOrigin = new Vector2(707, 472);
                    for (int i = 0; i < 5; ++i)
                    {
                        Rectangle collectibleRect = new Rectangle((int)(collectiblesOrigin.X + outOffset.X) - 15 + i * 80, (int)(collectiblesOrigin.Y + outOffset.Y) - 15, 75, 75);
                        // Index 0 keeps this default; the switch picks the others.
                        Texture2D collectible = PlatformerGame.buttonCOLanceSkidmarks;
                        switch (i)
                        {
                            case 1: collectible = PlatformerGame.buttonCOArchibald; break;
                            case 2: collectible = PlatformerGame.buttonCOClemenceCrazycoots; break;
                            case 3: collectible = PlatformerGame.buttonCOBouncer; break;
                            case 4: collectible = PlatformerGame.buttonCORichardNose; break;
                        }
                        Color nocolor = new Color(55, 55, 55, 55);
                        if ((Level.saveGame.beaten[current] & (1 << i)) == (1 << i))
                        {
                            spriteBatch.Draw(collectible, collectibleRect, Color.White);
                        }
                        else
                        {
                            spriteBatch.Draw(collectible, collectibleRect, nocolor);
                        }
                    }
                }
                // The second pass draws descriptions and titles for the items under the cursors.
                j = 0;
                Color fontColour = new Color(0, 53, 128);
                x = 150;
                foreach (MenuItem item in a.items)
                {
                    Vector2 offset = new Vector2(90 + PlatformerGame.graphics.GraphicsDevice.Viewport.Width * 0.5f - button.Width * 0.5f, x);
                    if (Active != null && Active.menuType == MenuType.SCROLLER2)
                    {
                        if (j == current2)
                        {
                            // The second player's info is centred near x 988 when it contains '@',
                            // and is then drawn without its first character; otherwise it is
                            // centred near x 483.
                            if (item.info != null)
                            {
                                if (item.info.Contains("@"))
                                {
                                    string panelText = item.info.Substring(1, item.info.Length - 1);
                                    Vector2 pos = new Vector2(988 - PlatformerGame.smallFont.MeasureString(item.info).X * 0.5f, 530 - PlatformerGame.smallFont.MeasureString(item.info).Y * 0.5f);
                                    spriteBatch.DrawString(PlatformerGame.smallFont, panelText, pos + outOffset, Color.Black);
                                }
                                else
                                {
                                    Vector2 pos = new Vector2(483 - PlatformerGame.smallFont.MeasureString(item.info).X * 0.5f, 530 - PlatformerGame.smallFont.MeasureString(item.info).Y * 0.5f);
                                    spriteBatch.DrawString(PlatformerGame.smallFont, item.info, pos + outOffset, Color.Black);
                                }
                            }
                        }
                    }
                    if (j == current)
                    {
                        // Text appears for the first player's item only if it has info or its str
                        // contains '^'.
                        if (item.info != null ||
                            item.str.Contains("^"))
                        {
                            if (item.info != null)
                            {
                                // Info containing '@' is drawn without its first character,
                                // centred near x 445 on SCROLLER2 and near x 893 otherwise. Other
                                // info is centred near x 483.
                                if (item.info.Contains("@"))
                                {
                                    string panelText = item.info.Substring(1, item.info.Length - 1);
                                    if (Active != null && Active.menuType == MenuType.SCROLLER2)
                                    {
                                        Vector2 pos = new Vector2(445 - PlatformerGame.smallFont.MeasureString(item.info).X * 0.5f, 530 - PlatformerGame.smallFont.MeasureString(item.info).Y * 0.5f);
                                        spriteBatch.DrawString(PlatformerGame.smallFont, panelText, pos + outOffset, Color.Black);
                                    }
                                    else
                                    {
                                        Vector2 pos = new Vector2(893 - PlatformerGame.smallFont.MeasureString(panelText).X * 0.5f, 555 - PlatformerGame.smallFont.MeasureString(item.info).Y * 0.5f);
                                        spriteBatch.DrawString(PlatformerGame.smallFont, panelText, pos + outOffset, Color.Black);
                                    }
                                }
                                else
                                {
                                    Vector2 pos = new Vector2(483 - PlatformerGame.smallFont.MeasureString(item.info).X * 0.5f, 530 - PlatformerGame.smallFont.MeasureString(item.info).Y * 0.5f);
                                    spriteBatch.DrawString(PlatformerGame.smallFont, item.info, pos + outOffset, Color.Black);
                                }
                            }
                            // The title is shown unless info contains '@'. It is str cut before
                            // the first '@', or failing that the first '^'; e.g. "Forest^2" gives
                            // "Forest", centred at x 893.
                            if (item.info == null || item.info.Contains("@") == false)
                            {
                                string title = item.str;
                                if (title.Contains("@"))
                                {
                                    int pos = title.IndexOf("@");
                                    title = title.Substring(0, pos);
                                }
                                else if (title.Contains("^"))
                                {
                                    int pos = title.IndexOf("^");
                                    title = title.Substring(0, pos);
                                }
                                Vector2 offsetEX = new Vector2(893 - font.MeasureString(title).X * 0.5f, 550);
                                spriteBatch.DrawString(font, title, offsetEX + outOffset, fontColour);
                            }
                        }

                    }
                    j++;
                    x += (500.0f / (num + 1));
                }
            }
            else
            {
                // List layout: buttons start at y 150, or 200 for exactly three items, and are
                // spaced 500 / (count + 1) apart; e.g. four items give 100 px steps.
                x = 150;
                if (num == 3)
                {
                    x += 50;
                }
                foreach (MenuItem item in a.items)
                {
                    // Buttons and labels are centred 90 px right of the viewport centre.
                    Vector2 offset = new Vector2(90 + PlatformerGame.graphics.GraphicsDevice.Viewport.Width * 0.5f - button.Width * 0.5f, x);
                    if (j == current)
                    {
                        spriteBatch.Draw(button, offset + outOffset, Color.White);
                    }
                    else
                    {
                        spriteBatch.Draw(buttonUnselected, offset + outOffset, Color.White);
                    }
                    offset.X += 70;
                    offset.Y += 10;
                    Vector2 size = font.MeasureString(item.str);
                    // The label is centred on the same line as the button, 10 px below its top.
                    offset.X = 90 + PlatformerGame.graphics.GraphicsDevice.Viewport.Width * 0.5f - size.X * 0.5f;
                    spriteBatch.DrawString(font, item.str, offset + outOffset, Color.White);

                    // The padlock for a locked item of the active menu sits 95 px left of its
                    // label.
                    if (Active != null && Active.locked != null)
                    {
                        if (Active.locked[j])
                        {
                            Rectangle padlockRect = new Rectangle((int)offset.X - 95, (int)offset.Y - 15, 75, 75);
                            spriteBatch.Draw(PlatformerGame.buttonPadlock, padlockRect, Color.White);
                        }
                    }

                    j++;
                    x += (500.0f / (num + 1));
                }

                // trial mode check
                x = 150;
                // Badges for trial-excluded items are centred 35 px below each button's starting
                // y, shown only while the game runs as a trial.
                foreach (MenuItem item in a.items)
                {
                    if (item.ExcludedFromTrial)
                    {
                        if (Guide.IsTrialMode)
                        {
                            Vector2 offset = new Vector2(90 + PlatformerGame.graphics.GraphicsDevice.Viewport.Width * 0.5f - PlatformerGame.buttonNotInTrial.Width * 0.5f,
                                35 + x - PlatformerGame.buttonNotInTrial.Height * 0.5f);
                            spriteBatch.Draw(PlatformerGame.buttonNotInTrial, offset + outOffset, Color.White);
                        }
                    }
                    x += (500.0f / (num + 1));
                }
            }
        }
        /// <summary>
        /// Reports whether a control was newly pressed this frame: the pad button going down, the
        /// key going down, or, for the four DPad directions, the left stick crossing 0.5 that way.
        /// The keyboard counts for PlayerIndex.One, and for player slot 1 on PlayerIndex.Four.
        /// Edges are measured against the saved previous states, which callers update only after
        /// use, so repeated calls in one frame give the same answer.
        /// </summary>
        private bool padButton(int player, PlayerIndex index, Buttons button, Keys key)
        {
            GamePadState gamePadState = GamePad.GetState(index);
            KeyboardState keyboardState = Keyboard.GetState();

            if (gamePadState.IsButtonDown(button) && gamePadStatePrev[(int)index].IsButtonDown(button) == false)
            {
                return (true);
            }
            if (index == PlayerIndex.One || (player == 1 && index == PlayerIndex.Four))
            {
                if (keyboardState.IsKeyDown(key) == true && keyboardStatePrev.IsKeyDown(key) == false)
                {
                    return (true);
                }
            }
            // Stick example: Left.Y at 0.7 now and 0.3 before counts as one up press; holding 0.7
            // on later frames does not.
            if (button == Buttons.DPadUp)
            {
                GamePadThumbSticks gpts = gamePadState.ThumbSticks;
                if (gpts.Left.Y > 0.5f)
                {
                    GamePadThumbSticks gptsPrev = gamePadStatePrev[(int)index].ThumbSticks;
                    if (gptsPrev.Left.Y < 0.5f)
                    {
                        return (true);
                    }
                }
            }
            if (button == Buttons.DPadDown)
            {
                GamePadThumbSticks gpts = gamePadState.ThumbSticks;
                if (gpts.Left.Y < -0.5f)
                {
                    GamePadThumbSticks gptsPrev = gamePadStatePrev[(int)index].ThumbSticks;
                    if (gptsPrev.Left.Y > -0.5f)
                    {
                        return (true);
                    }
                }
            }
            if (button == Buttons.DPadLeft)
            {
                GamePadThumbSticks gpts = gamePadState.ThumbSticks;
                if (gpts.Left.X < -0.5f)
                {
                    GamePadThumbSticks gptsPrev = gamePadStatePrev[(int)index].ThumbSticks;
                    if (gptsPrev.Left.X > -0.5f)
                    {
                        return (true);
                    }
                }
            }
            if (button == Buttons.DPadRight)
            {
                GamePadThumbSticks gpts = gamePadState.ThumbSticks;
                if (gpts.Left.X > 0.5f)
                {
                    GamePadThumbSticks gptsPrev = gamePadStatePrev[(int)index].ThumbSticks;
                    if (gptsPrev.Left.X < 0.5f)
                    {
                        return (true);
                    }
                }
            }
            return (false);
        }
        /// <summary>
        /// Applies one pad's input for this frame to the active menu. player, 0 or 1, picks the key
        /// set and which pick string a SCROLLER2 selection writes. currentIndex is the cursor to
        /// move, passed by reference so the root's current or current2 changes.
        /// </summary>
        public void HandleInput(int player, PlayerIndex index, ref int currentIndex)
        {
            GamePadState gamePadState = GamePad.GetState(index);
            KeyboardState keyboardState = Keyboard.GetState();
            if (Active != null)
            {
                // Back is read once up front and used at the end to go up a level.
                bool backup = padButton(player, index, Buttons.Back, Keys.Back);
                // The buy screen can stay up only in trial mode.
                if (Guide.IsTrialMode == false)
                {
                    Active.buyNow = false;
                }
                if (Active.buyNow)
                {
                    if (padButton(player, index, Buttons.Start, Keys.Space) == true)
                    {
                        // Start opens the marketplace for the controlling player. If that throws,
                        // a sign-in prompt is tried, and a second failure is ignored.
                        try
                        {
                            Guide.ShowMarketplace(Menu.controllingPlayer);
                        }
                        catch
                        {
                            try
                            {
                                Guide.ShowSignIn(1, false);
                            }
                            catch
                            {
                            }
                        }
                    }
                    else if (padButton(player, index, Buttons.Back, Keys.Back) == true)
                    {
                        Active.buyNow = false;
                    }
                    // The pad state is saved before returning so this press is not seen again next
                    // frame.
                    gamePadStatePrev[(int)index] = gamePadState;
                    return;
                }
                if (backup == true)
                {
                    Console.WriteLine("backup");
                }

                // Slot 0 uses W, S, A and D, and slot 1 the arrow keys, alongside the pad and
                // stick. For slot 1 the second call replaces the first.
                bool downPressed = padButton(player, index, Buttons.DPadDown, Keys.S);
                bool upPressed = padButton(player, index, Buttons.DPadUp, Keys.W);
                if (player == 1)
                {
                    downPressed = padButton(player, index, Buttons.DPadDown, Keys.Down);
                    upPressed = padButton(player, index, Buttons.DPadUp, Keys.Up);
                }
                bool somePrevious = false;
                bool someNext = false;

                // On a grid, up and down jump a row of three and clamp to 0..8, the cells of a 3x3
                // grid; left and right then step one cell.
                if (Active.menuType == MenuType.SCROLLER || Active.menuType == MenuType.SCROLLER2)
                {
                    if (upPressed == true)
                    {
                        Level.click01Sound.Play();
                        currentIndex -= 3;
                    }
                    if (downPressed == true)
                    {
                        Level.click01Sound.Play();
                        currentIndex += 3;
                    }
                    if (currentIndex < 0)
                    {
                        Level.click01Sound.Play();
                        currentIndex = 0;
                    }
                    if (currentIndex > 8)
                    {
                        Level.click01Sound.Play();
                        currentIndex = 8;
                    }
                    somePrevious = padButton(player, index, Buttons.DPadLeft, Keys.A);
                    someNext = padButton(player, index, Buttons.DPadRight, Keys.D);
                    if (player == 1)
                    {
                        somePrevious = padButton(player, index, Buttons.DPadLeft, Keys.Left);
                        someNext = padButton(player, index, Buttons.DPadRight, Keys.Right);
                    }
                }
                else
                {
                    // List menus change current itself. Callers pass current as currentIndex for
                    // slot 0, so the clamps below still apply to it.
                    if (upPressed == true)
                    {
                        Level.click01Sound.Play();
                        current--;
                    }
                    if (downPressed == true)
                    {
                        Level.click01Sound.Play();
                        current++;
                    }
                }
                // Select is Start or Space for slot 0, and Start or Enter for slot 1.
                bool selectPressed = padButton(player, index, Buttons.Start, Keys.Space);
                bool startPressed = false;
                bool selectHandled = false;
                if (player == 1)
                {
                    selectPressed = padButton(player, index, Buttons.Start, Keys.Enter);
                }
                if (somePrevious == true && currentIndex > 0)
                {
                    Level.click01Sound.Play();
                    currentIndex--;
                }
                if (someNext == true && currentIndex < Active.items.Count - 1)
                {
                    Level.click01Sound.Play();
                    currentIndex++;
                }
                // Clamps to the active menu's items; e.g. 5 items keep the cursor in 0..4.
                if (currentIndex < 0)
                {
                    currentIndex = 0;
                }
                if (currentIndex > Active.items.Count - 1)
                {
                    currentIndex = Active.items.Count - 1;
                }
                // The cursor cannot rest past the first locked item of a run: from 4, with items 2
                // and 3 locked, it steps back to 2. This loop never moves index 1 back.
                while (Active != null && Active.locked != null && currentIndex > 1 && Active.locked[currentIndex - 1] == true)
                {
                    currentIndex--;
                }
                if (Active != null)
                {
                    if (selectPressed == true || startPressed == true)
                    {
                        if (currentIndex < Active.items.Count)
                        {
                            selectHandled = true;
                            // Selecting a locked item, or a trial-excluded item in trial mode, has
                            // no effect.
                            if ((Active.locked != null && Active.locked[currentIndex] && startPressed == false) || (Active.items[currentIndex].ExcludedFromTrial && Guide.IsTrialMode))
                            {
                            }
                            else
                            {
                                Level.click02Sound.Play();
                                // Whichever pad selects on a MAIN menu becomes the controlling
                                // player.
                                if (Active.menuType == MenuType.MAIN)
                                {
                                    controllingPlayer = index;
                                }
                                // Records each player's pick and sets that player's ready bit. A
                                // repeat pick by the first player restarts pressed as "two player"
                                // plus the item; a repeat pick by the second restarts pressed2
                                // with just the item.
                                if (Active.menuType == MenuType.SCROLLER2)
                                {
                                    if (player == 0)
                                    {
                                        if ((ready & 1) == 1)
                                        {
                                            pressed = "two player";
                                        }
                                        pressed += Active.items[currentIndex].str;
                                        ready |= 1;
                                    }
                                    if (player == 1)
                                    {
                                        if ((ready & 2) == 2)
                                        {
                                            pressed2 = "";
                                        }
                                        pressed2 += Active.items[currentIndex].str;
                                        ready |= 2;
                                        controllingPlayer2 = index;
                                    }
                                }
                                // SCROLLER2 advances only once both bits are set (ready 3); a
                                // single player's pick waits.
                                if (Active.menuType == MenuType.SCROLLER2 && ready != 3)
                                {
                                    // not ready
                                }
                                else
                                {
                                    ready = 0;
                                    // storeOld becomes the new menu's pressedParent. On other
                                    // menus it is taken before this item's str is appended, so
                                    // Back drops that choice.
                                    string storeOld = pressed;
                                    if (Active.menuType != MenuType.SCROLLER2)
                                    {
                                        pressed += Active.items[currentIndex].str;
                                    }
                                    ActiveLast = Active;
                                    // A null next leaves Active null; Draw then shows ActiveLast
                                    // and Update stops taking input.
                                    Active = Active.items[currentIndex].next;
                                    if (Active != null)
                                    {
                                        Active.Parent = ActiveLast;
                                        Active.pressedParent = storeOld;
                                    }
                                    current = 0;
                                }
                            }
                        }
                    }
                }
                // Back goes up one level unless a select was handled in this call, restoring
                // pressed to its value on entry.
                if (backup == true && selectHandled == false && Active != null && Active.Parent != null)
                {
                    pressed = Active.pressedParent;
                    Active = Active.Parent;
                }
            }
            gamePadStatePrev[(int)index] = gamePadState;
        }

        /// <summary>
        /// Per-frame entry for the root menu: advances the transition, then routes pad input into
        /// HandleInput according to the active menu's type.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            status.Update(gameTime, background);

            if (status.statusMode == bringOnMode.Done) // don't bother input handle if the menu is fading out
            {
                return;
            }

            if (Active == null)
            {
                return;
            }

            if (Active != null)
            {
                // MAIN and SCROLLER listen only to the controlling pad, as player slot 0 moving
                // current.
                if (Active.menuType == MenuType.MAIN || Active.menuType == MenuType.SCROLLER)
                {
                    HandleInput(0, controllingPlayer, ref current);
                    keyboardStatePrev = Keyboard.GetState();
                    return;
                }
            }

            // Other menus poll all four pads. Active is checked on each pass because an earlier
            // pad's selection may have set it to null.
            for (PlayerIndex index = PlayerIndex.One; index <= PlayerIndex.Four; index++)
            {
                if (Active == null)
                    return;
                // check if it's a 2p scroller, as that means we 
                // handle input differently for each player
                if (Active.menuType == MenuType.SCROLLER2)
                {
                    // On SCROLLER2 the controlling pad is slot 0 moving current, and every other
                    // pad is slot 1, all sharing current2.
                    if (index == Menu.controllingPlayer)
                    {
                        HandleInput(0, index, ref current);
                    }
                    else
                    {
                        HandleInput(1, index, ref current2);
                    }
                }
                else
                {
                    HandleInput(0, index, ref current);
                }
            }
            // Saved after every pad has been handled, so each pad saw the same previous keyboard
            // state.
            keyboardStatePrev = Keyboard.GetState();
        }
    }
}
