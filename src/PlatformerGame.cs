/*
 * Runs a block-racing game: a staged startup shows a logo, loads content late, plays two videos,
 * asks for a save device, loads or creates the save and builds the menus. After that, each Update
 * turns finished menu choices into races, handles pause, quit and skip input, and steps the level
 * and popups. Draw renders startup, pause or quit screens, or the 3D track, crowd and coloured
 * blocks with 2D league tables, menus, HUD, results and best times over them. Level's static state
 * (saveData, saveGame, state, forceSave) ties menus, races, championship rounds and saving
 * together, and Update does the requested saves.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;
using System.Xml.Serialization;
using System.IO;
using EasyStorage;

namespace rock_a_block
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class PlatformerGame : Microsoft.Xna.Framework.Game
    {
        #region Graphics

        /// <summary>
        /// The constructor sets the frame step directly as 166666 ticks, about 16.67 ms or 60
        /// frames a second, rather than reading this constant.
        /// </summary>
        const int TargetFrameRate = 60;
        /// <summary>
        /// Back buffer is 1280x720; the constructor requests these sizes and sizeX/sizeY start from
        /// them.
        /// </summary>
        const int BackBufferWidth = 1280;
        const int BackBufferHeight = 720;
        /// <summary>
        /// Public static copies of the back buffer size, set once from the constants above.
        /// </summary>
        public static int sizeX = BackBufferWidth;
        public static int sizeY = BackBufferHeight;
        public static bool DepthRender = false;
        public static PostFX DOF;
        /// <summary>
        /// Set at the start of each Draw so DrawScene can hand the current frame time to
        /// level.Draw.
        /// </summary>
        public static GameTime drawGameTime;
        #endregion

        #region Update and Draw

        /// <summary>
        /// Nine track display names, in the same order as the track menu items and the mapImages
        /// slots filled in LoadContentLate.
        /// </summary>
        public static string[] mapNames = new string[]{ "mr wabbly",
                    "loop de loop",
                    "clover",
                    "swirly",
                    "serpentine",
                    "big dipper",
                    "triple ripple",
                    "corkscrew",
                    "racing heart"
        };
        /// <summary>
        /// Grows only on unpaused frames, so race start times, whenWon and the bring-on end times
        /// measured against it freeze during a pause.
        /// </summary>
        public static double TotalMilliseconds = 0; // total elapsed time
        /// <summary>
        /// When level.TimeRemaining drops to 30 seconds or less, DrawHud alternates the time colour
        /// between yellow and red each second.
        /// </summary>
        static readonly TimeSpan WarningTime = TimeSpan.FromSeconds(30);

        /// <summary>
        /// The A button skips startup videos, dismisses race results and clears a popup pause.
        /// </summary>
        const Buttons ContinueButton = Buttons.A;

        // GamePad State of previous frame
        GamePadState gamepadStatePrev;

        /// <summary>
        /// Set whenever a video is started; Draw reads the player state only once this is set.
        /// </summary>
        private bool videoPlayerCanStart;
        /// <summary>
        /// Startup stage counter: LoadContent sets 1, Update counts up to 10 on its own (late
        /// content at 4, logo video at 9), then the video, device and save branches in Update and
        /// the save device events move it through 11 to 15, where normal play begins.
        /// </summary>
        private int loadState = 0;

        /// <summary>
        /// Trial flag captured once the intro video ends; Update later compares it with the current
        /// trial state to notice a purchase.
        /// </summary>
        public static bool wasTrial = false;

        /// <summary>
        /// Bring-on animator for the result overlays in DrawHud; its statusX gives the overlay's
        /// horizontal position as it slides.
        /// </summary>
        bringOn statusScreen = new bringOn();

        /// <summary>
        /// Set at the end of LoadContentLate; Draw shows video frames only once this is true.
        /// </summary>
        private bool contentLoaded = false;

        /// <summary>
        /// True while the high-score keyboard prompt is open, from DrawHud until GetScore runs.
        /// </summary>
        public bool showGetName = false;
        /// <summary>
        /// True once the name is entered or skipped, which lets the result screen close; Update
        /// clears it when a new race starts.
        /// </summary>
        public bool gotName = false;

        /// <summary>
        /// Created and registered as a component in the constructor; its event handlers move
        /// loadState from 12 to 13.
        /// </summary>
        public static SharedSaveDevice sharedSaveDevice;

        private void TestDevice() 
        {
        }

        /// <summary>
        /// Previous-frame left/right state for the best times screen, so a held key moves one map
        /// per press; starting true means a key already held on entry does not move.
        /// </summary>
        public bool LastLeft = true;
        public bool LastRight = true;

        /// <summary>
        /// Shown full screen while quitTimer counts down, after which Update exits the game.
        /// </summary>
        public Texture2D quitScreen = null;
        /// <summary>
        /// Frames left before exit; the quit menu item sets it to 300, about five seconds at 60
        /// frames a second.
        /// </summary>
        public int quitTimer = 0;

        /// <summary>
        /// When true, the level and popups keep updating while paused and Draw skips the pause
        /// screen.
        /// </summary>
        public static bool screenshot = false;

        public static PopUp popup = new PopUp();

        /// <summary>
        /// One XmlSerializer for SaveGame, built once and shared through this static field.
        /// </summary>
        public static readonly XmlSerializer serializerSaveGame = new XmlSerializer(typeof(SaveGame));

        /// <summary>
        /// Each frame: advance timers and music, step the startup stages, do any pending save,
        /// update the menu and start a race when a selection completes, then handle input and
        /// update the level and popup.
        /// </summary>
        protected override void Update(GameTime gameTime)
        {
            // Counts down the frames of input lockout set after pause changes; the P key toggles
            // pause only when this has reached 0.
            if (ignoreInput > 0) ignoreInput--;
            if (!paused) TotalMilliseconds += gameTime.ElapsedGameTime.TotalMilliseconds;
            // Cooldown in frames between music track changes.
            if (Level.musicChangeWait > 0) Level.musicChangeWait--;

            // Once startup is done and a track has stopped, alternate the two tracks: musicIndex 0
            // becomes 1 and plays music, the next stop makes it 2 and plays music2. The 100-frame
            // wait keeps this from firing again on the following frames.
            if ((Level.musicChangeWait == 0) && (MediaPlayer.State == MediaState.Stopped) && (loadState >= 15))
            {
                Level.musicIndex++;
                Level.musicChangeWait = 100;
                if ((Level.musicIndex & 1) == 1)
                    MediaPlayer.Play(Level.music);
                else MediaPlayer.Play(Level.music2);
            }

            // After the save stage, a game that started as a trial and now reports full mode
            // merges the trial save, forces a save and rebuilds the menus, which drops the
            // trial-only buy item.
            if (loadState > 11)
            {
                if (wasTrial)
                    if (Guide.IsTrialMode == false)
                    {
                        SaveGame.DoMerge();
                        wasTrial = false;
                        Level.forceSave = true;
                        InitMenus();
                        mainMenu.Active = mainMenu;
                        mainMenu.pressed = "";
                        mainMenu.pressed2 = "";
                    }
            }

            // loadState counts up by itself only below 10; the value 4 is reached on exactly one
            // frame, so LoadContentLate runs once, a few frames after the logo is first drawn.
            if (loadState < 10) loadState++;
            if (loadState == 4)
                this.LoadContentLate();

            // At 9 the logo video starts and loadState jumps to 10 in the same frame, so the
            // counter above stops incrementing.
            if (loadState == 9)
            {
                videoPlayerCanStart = true;
                videoPlayer.Play(myVideoFileLogo);
                loadState++;
            }
            else if ((loadState == 10) && (videoPlayer != null) && (videoPlayer.State != MediaState.Playing))
            {
                videoPlayerCanStart = true;
                videoPlayer.Play(myVideoFile);
                loadState++;
            }
            else if ((loadState == 11) && (videoPlayer != null) && (videoPlayer.State != MediaState.Playing))
            {
                wasTrial = Guide.IsTrialMode;
                loadState = 12;
                sharedSaveDevice.PromptForDevice();
            }
            else if (loadState > 12 && (deviceSelected == false || sharedSaveDevice != null) && Level.saveGame == null)
            {
                // No device gives a fresh SaveGame; a device in full mode loads from storage; a
                // device in trial mode gives a fresh save plus a notice popup.
                if (deviceSelected == false)
                    Level.saveGame = new SaveGame();
                else if (Guide.IsTrialMode == false)
                    SaveGame.DoLoad();
                else
                {
                    Level.saveGame = new SaveGame();
                    popup.Start("save game not", "loaded in trial game", false, false);
                }
                // Menus are built only now because InitMenus reads the lock arrays from
                // Level.saveGame.
                InitMenus();
                loadState = 14;
                // Non-repeating play lets the track stop, which is what triggers the track
                // alternation at the top of Update.
                MediaPlayer.IsRepeating = false;
                MediaPlayer.Play(Level.music2);


                // Level.saveData was created in LoadContentLate, so the stored volume can be read
                // here.
                MediaPlayer.Volume = Level.saveData.musicVolume;
            }
            else if (loadState == 14 && Menu.status.statusMode == bringOnMode.Wait)
            {
                loadState = 15;
                myVideoFile = null;
                videoPlayer = null;
            }

            // Quit countdown; the return skips the rest of the frame on the frame the game exits.
            if (quitTimer > 0)
            {
                if (--quitTimer <= 0)
                {
                    this.Exit();
                    return;
                }
            }

            if (mainMenu != null)
            {
                if (mainMenu.Active != null)
                {
                    // Saves requested through forceSave (EndRace, GetScore, trial merge) are
                    // written here only while a menu is active, so a request made during a race
                    // waits until the player is back in a menu.
                    if (Level.forceSave)
                    {
                        Level.forceSave = false;
                        Level.saveGame.DoSave();  // must go after the menu deals with it, because the menu saved the settings for opponent/2nd player
                    }
                }
                mainMenu.Update(gameTime);
                // Being in any menu cancels a running championship, so it restarts from round 0.
                // EndRace leaves the menu inactive between championship rounds, which keeps the
                // round count. After round 8 the count also stays while drawLeagueExtra still shows
                // the final table.
                if (mainMenu.Active != null)
                    if (Level.saveData.champRound != 0 && drawLeagueExtra == 0)
                        Level.saveData.champRound = 0;

                // The menu goes inactive when a choice chain completes. pressed is searched for
                // text from several menu levels (add-on names, track labels, league names), so it
                // carries the whole chain of choices.
                if (mainMenu.Active == null && Level.state == LevelState.Menu && mainMenu.pressed.Contains("best times"))
                {
                    Level.state = LevelState.BestTimes;
                    // The best times screen opens on table 0.
                    Level.saveData.currentmap = 0;
                }
                else if (mainMenu.Active == null && Level.state == LevelState.Menu)
                {
                    // The buy item opens the marketplace; if that throws, a sign-in prompt is
                    // tried, and any failure there is ignored. Either way the game returns to the
                    // menu without starting a race.
                    if (mainMenu.pressed.Contains("buy me"))
                    {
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
                        this.quitToMenu();
                        return;

                    }
                    else if (mainMenu.pressed.Contains("quit"))
                    {
                        // Only starts the countdown if it is not already running; the return keeps
                        // a race from being started.
                        if (quitTimer == 0) quitTimer = 300;
                        return;
                    }

                    // Items tagged '*' come from the one-player add-on menus and set player 1's
                    // add-on.
                    if (mainMenu.pressed.Contains("*"))
                    {

                        ChooseAddOn(mainMenu.pressed, ref Level.addOnModel, ref Level.p1AddOn);
                    }
                    // Items tagged '@' come from the two-player add-on menu and the opponent menu;
                    // for player 1 this picks the add-on from pressed.
                    if (mainMenu.pressed.Contains("@"))
                    {

                        ChooseAddOn(mainMenu.pressed, ref Level.addOnModel, ref Level.p1AddOn);
                    }
                    // The opponent, if any, is read from the same '@'-tagged text.
                    if (mainMenu.pressed.Contains("@"))
                    {

                        Level.SetOpponent(mainMenu.pressed);
                    }
                    // pressed2 holds the second player's choice in the two-player add-on menu and
                    // sets the opponent model and player 2 add-on.
                    if (mainMenu.pressed2.Contains("@"))
                    {
                        ChooseAddOn(mainMenu.pressed2, ref Level.opponentModel, ref Level.p2AddOn);
                    }

                    // Returns the map file number; for a championship it also picks the round's
                    // map and, on round 0, resets the league table.
                    Level.saveData.currentmap = getMapNumber(mainMenu.pressed);

                    // Builds a new Level from the map file for currentmap, so it has to come
                    // before StartLevel on the new level.
                    LoadNextLevel();

                    level.StartLevel(mainMenu.pressed, PlatformerGame.TotalMilliseconds);
                    // Closes the menu bring-on, timed from the current game clock.
                    Menu.status.End((int)PlatformerGame.TotalMilliseconds);
                    // Clears the name flag so the new race can offer high-score name entry.
                    gotName = false;
                }


            }

            modelRotation += 0.03f;

            // Input runs before the level update, so a pause pressed this frame already stops the
            // level.
            HandleInput();

            // The level does not advance while paused (unless screenshot is set) or while a system
            // guide screen is showing.
            if (level != null)
                if (!paused || screenshot)
                    if (Guide.IsVisible == false)
                    {
                        level.Update(gameTime);
                    }

            // Popups keep updating during a popup-raised pause so the popup can still run while
            // the race is held.
            if (!paused || screenshot || popUpPaused)
                if (Guide.IsVisible == false)
                    popup.Update();

            // Lets registered components such as the gamer services and save device components
            // update.
            base.Update(gameTime);
        }


        /// <summary>
        /// Ends a race: records trial and first-game flags, requests a save, and either returns to
        /// the menu or moves on to the next championship round.
        /// </summary>
        private void EndRace()
        {
            // In trial mode the menu is told to show its buy prompt.
            if (Guide.IsTrialMode && mainMenu != null)
                mainMenu.buyNow = true;

            // Only one-player races clear the first-game flag.
            if (Level.saveData.twoPlayer == false)
                Level.saveGame.firstGame = false;


            Level.forceSave = true;  // has to happen in main thread

            // Outside a championship the round counter is kept at 0.
            if (Level.saveData.championship==false)
                Level.saveData.champRound = 0;
            // Leaving the else branch for a championship keeps the menu inactive with the same
            // pressed text, so Update's race-start block fires again next frame and getMapNumber
            // picks the next map from the raised champRound. Reaching round 8 instead returns to
            // the menu.
            if (Level.saveData.championship == false || Level.saveData.champRound == 8)
            {
                // After the final round (8) the points table stays on screen for 300 more frames
                // over the menu bring-on, or until that bring-on reaches Wait or the main menu is left.
                if (Level.saveData.champRound == 8)
                    drawLeagueExtra = 300;
                // Crowd volume fades out in small steps of 0.01.
                Level.crowdVol.fadeIn(1, -0.01f, "race over");
                // Restarts the menu bring-on animation.
                Menu.status.Start(-20);
                mainMenu.Active = mainMenu;
                mainMenu.pressed = "";
                mainMenu.pressed2 = "";
            }
            else
                Level.saveData.champRound++;

            // Cleared winner and loser leave no stale result for the next race's Winner state.
            Level.state = LevelState.Menu;
            Level.whoWon = null;
            Level.whoLost = null;
        }

        /// <summary>
        /// Returning to the menu always abandons a championship by resetting champRound to 0,
        /// and leaves any pause, so the next race does not start paused.
        /// </summary>
        private void quitToMenu()
        {
            Level.saveData.champRound = 0;
            paused = false;
            popUpPaused = false;
            if (mainMenu != null)
            {
                mainMenu.Active = mainMenu;
                mainMenu.pressed = "";
                mainMenu.pressed2 = "";
            }
            Level.state = LevelState.Menu;
            Level.whoWon = null;
            Level.whoLost = null;
            Menu.status.statusMode = bringOnMode.Accelerate;

            // Fades the crowd out ten times faster than EndRace does.
            Level.crowdVol.fadeIn(1, -0.1f, "race over");
        }

        /// <summary>
        /// Both flags are set for a pause raised by a popup; HandleInput reads that pair to decide
        /// how the pause can be cleared.
        /// </summary>
        public static bool paused = false;
        public static bool popUpPaused = false;
        /// <summary>
        /// Reads the keyboard and the controlling pad, compares with the previous frame's pad to
        /// detect fresh presses, and applies pause, resume, quit, video skip and result dismissal.
        /// </summary>
        private void HandleInput()
        {
            // get all of our input states
            KeyboardState keyboardState = Keyboard.GetState();
            // Only the controlling player's pad drives pause and menu actions.
            GamePadState gamePadState = GamePad.GetState(Menu.controllingPlayer);
            // During startup, A on any of the four pads, or Escape or Space, stops a playing
            // video.
            if (loadState < 14)
                for (int i = 0; i < 4; i++)
                {
                    GamePadState gp = GamePad.GetState((PlayerIndex)i);
                    if (videoPlayer != null)
                        if ((videoPlayer.State == MediaState.Playing))
                            if (gp.IsButtonDown(ContinueButton) ||
                                keyboardState.IsKeyDown(Keys.Escape) ||
                                keyboardState.IsKeyDown(Keys.Space)
                                )
                            {
                                videoPlayer.Stop();
                            }
                }


            // A popup pause clears on a fresh A press; the 10-frame lockout stops the same press
            // from acting elsewhere.
            if (popUpPaused && paused) // was paused by popup
                 if (gamePadState.IsButtonDown(ContinueButton) &&
                  gamepadStatePrev.IsButtonDown(ContinueButton) == false)
                {
                    ignoreInput = 10;
                    popUpPaused = false;
                    paused = false;
                }
            // Back while paused abandons the race and returns to the menu.
            if (paused && gamePadState.IsButtonDown(Buttons.Back) &&
              gamepadStatePrev.IsButtonDown(Buttons.Back) == false)
            {
                quitToMenu();
                paused = false;
                if (popUpPaused)
            
                {
                    ignoreInput = 10;
                    popUpPaused = false;
                }

            }
            else if (paused && ((gamePadState.IsButtonDown(Buttons.B) &&
              gamepadStatePrev.IsButtonDown(Buttons.B) == false) || keyboardState.IsKeyDown(Keys.Space)) )
            {
                ignoreInput = 10;
                paused = false;
                if (popUpPaused)
                {
                    ignoreInput = 10;
                    popUpPaused = false;
                }
            }
            else if ((gamePadState.IsButtonDown(Buttons.Start) &&
              gamepadStatePrev.IsButtonDown(Buttons.Start) == false)  || (keyboardState.IsKeyDown(Keys.P) && ignoreInput == 0))
            {

                if (Level.state == LevelState.Race || Level.state == LevelState.CountDown ||
                                 Level.state == LevelState.Demo || Level.state == LevelState.Winner)
                {
                    paused = !paused;
                    if (paused == false)
                    if (popUpPaused)
                    {
                        ignoreInput = 10;
                        popUpPaused = false;
                    }
                }
                ignoreInput = 10;
            }

            // A disconnected controlling pad forces a pause during play.
            if (gamePadState.IsConnected == false)
                if ( Level.state == LevelState.Race || Level.state == LevelState.CountDown ||
                                 Level.state == LevelState.Demo || Level.state == LevelState.Winner)
                    paused = true;

            // The controlling pad or Escape/Space also stops a video after startup.
            if (videoPlayer != null)
                if ((videoPlayer.State == MediaState.Playing))
                    if (gamePadState.IsButtonDown(ContinueButton) ||
                        keyboardState.IsKeyDown(Keys.Escape) ||
                        keyboardState.IsKeyDown(Keys.Space)
                        )
                    {
                        videoPlayer.Stop();
                    }
            
            // F during a race ends it at once with player 1 as winner over player 2 and records
            // the championship results.
            if (keyboardState.IsKeyDown(Keys.F) && Level.state==LevelState.Race)
            {
                Level.state = LevelState.Winner;
                Level.whoWon = level.Player;
                Level.whoLost = level.Player2;
                Level.ChampionshipResults();
            }

            if ((gamePadState.IsButtonDown(ContinueButton) ||
                keyboardState.IsKeyDown(Keys.Escape) ||
                keyboardState.IsKeyDown(Keys.Space)
                ) &&
                (Level.state == LevelState.Winner || Level.state == LevelState.ShowLeague))
            {
                // A one-player win by the player (index 0) is left to the name entry flow in
                // DrawHud. Here only two-player results, losses, races with no winner and the
                // league screen can be dismissed.
                if ((Level.saveData.twoPlayer || Level.whoWon == null || Level.whoWon.index != 0 || Level.state == LevelState.ShowLeague))
                {
                    // Dismissal waits 4200 ms after the win, so the result overlay, which DrawHud
                    // shows from 4000 ms, is up before it can be closed.
                    float dt = (float)(PlatformerGame.TotalMilliseconds - Level.whenWon);
                    if (dt > 4200)
                    {
                        EndRace();
                    }
                }
            }
            else if (keyboardState.IsKeyDown(Keys.Escape))
            {
                quitToMenu();
            }

            // Stored for next frame's fresh-press checks.
            gamepadStatePrev = gamePadState;
        }

        #endregion

        #region Level Loading

        /// <summary>
        /// Loads Content/Levels/map{currentmap}.txt. Each line is split on spaces; tokens 1 to 15
        /// fill a 4x4 matrix row by row with M44 set to 1. Each matrix is turned about its own up
        /// axis and its up vector is kept consistent with the previous block. Some maps then get
        /// reordered, a new Level is built, and blocks are sorted by colour into the instanced draw
        /// arrays.
        /// </summary>
        void LoadMap()
        {
            // Room for 500 track blocks; a map file is expected to have no more than 500 lines.
            Matrix[] mats = new Matrix[500];
            float[] mvals = new float[16];
            // The colour arrays were shrunk to their counts at the end of the last load, so they
            // are grown back before refilling.
            Array.Resize(ref matsRed, 500);
            Array.Resize(ref matsGreen, 500);
            Array.Resize(ref matsBlue, 500);
            Array.Resize(ref matsYellow, 500);
            string path;
            string[] strs = new string[20];
            char[] splitChars = { ' ' };

            path = "Levels/map" + Level.saveData.currentmap.ToString() + ".txt";
             path = Path.Combine(StorageContainer.TitleLocation, "Content/" + path);
             TextReader tr = new StreamReader(path);
            string str = tr.ReadLine();
            Vector3 avg = new Vector3(0, 0, 0);
            Vector3 min = new Vector3(99999);
            Vector3 max = new Vector3(-99999);
            Vector3 upVector = new Vector3(0, 1, 0);
            int index = 0;

            while (str != null)
            {
                strs = str.Split(splitChars);
                Matrix m = Matrix.Identity;

                for (int ii = 1; ii < 16; ii++)
                {
                    // Token 0 is skipped. InvariantCulture keeps '.' as the decimal separator on
                    // any system locale.
                    mvals[ii - 1] = float.Parse(strs[ii], System.Globalization.CultureInfo.InvariantCulture);
                }

                m.M11 = mvals[0];
                m.M12 = mvals[1];
                m.M13 = mvals[2];
                m.M14 = mvals[3];

                m.M21 = mvals[4];
                m.M22 = mvals[5];
                m.M23 = mvals[6];
                m.M24 = mvals[7];

                m.M31 = mvals[8];
                m.M32 = mvals[9];
                m.M33 = mvals[10];
                m.M34 = mvals[11];

                m.M41 = mvals[12];
                m.M42 = mvals[13];
                m.M43 = mvals[14];
                m.M44 = 1;

                // Translation is saved because multiplying by the rotation would also rotate the
                // position; it is put back below.
                Vector3 trans = m.Translation;

                // The rotation is flipVert times pi about the block's up axis: 0.5 gives a quarter
                // turn, while map 2 uses 1.5, a three-quarter turn.
                float flipVert = 0.5f;
                if (Level.saveData.currentmap == 2)
                    flipVert = 1.5f;
                Matrix mRot = Matrix.CreateFromAxisAngle(m.Up, MathHelper.Pi * flipVert);
                m = Matrix.Multiply(m, mRot);
                // Map 8 also gets a half turn about the forward axis.
                if (Level.saveData.currentmap == 8)
                {
                    Matrix mRot2 = Matrix.CreateFromAxisAngle(m.Forward, MathHelper.Pi );
                    m = Matrix.Multiply(m, mRot2);
                }

                // Maps 4 and 1 are raised by 70 and 20 units.
                if (Level.saveData.currentmap == 4)
                    trans.Y += 70;
                if (Level.saveData.currentmap == 1)
                    trans.Y+=20;

                m.Translation = trans;

                m.M44 = 1;

                mats[index] = m;

                // The first block sets the reference up. After that, an up pointing nearly
                // opposite (dot below -0.7) is flipped with left swapped to match. Example:
                // previous up (0,1,0) and new up (0,-1,0) give dot -1, so the stored up becomes
                // (0,1,0).
                if (index == 0)
                    upVector = m.Up;
                else
                {
                    float dotProd = Vector3.Dot(upVector, m.Up);
                    if (dotProd < -0.7f)
                    {
                        mats[index].Up = -m.Up;
                        mats[index].Left = m.Right;
                    }
                    else if (dotProd < 0.6f)
                    {
                        float dotProd2 = Vector3.Dot(upVector, m.Left);
                        if (dotProd2 > 0.7f)
                        {
                            mats[index].Up = m.Left;
                            mats[index].Left = -m.Up;
                        }
                        if (dotProd2 < -0.7f)
                        {
                            mats[index].Up = m.Right;
                            mats[index].Left = m.Up;
                        }
                    }
                }

                // The corrected up becomes the reference, so gradual twists along the track are
                // followed block by block.
                upVector = mats[index].Up;

                str = tr.ReadLine();
                avg += m.Translation;
                min = Vector3.Min(min, m.Translation);
                max = Vector3.Max(max, m.Translation);

                index++;
            }
            tr.Close();

            // Map 2's block order is reversed. Example with 5 blocks: i runs 0 to 2, swapping 0
            // with 4 and 1 with 3, and leaving 2 in place.
            if (Level.saveData.currentmap == 2)
                for (int i = 0; i <= ((index-1) >> 1); i++)
                {
                    Matrix tmat = mats[i];
                    mats[i] = mats[(index - 1) - i];
                    mats[(index - 1) - i] = tmat;
                }

            // Maps 8 and 4 shift the start of the track: slot i takes block (i + offset) mod
            // (index - 1), leaving the last block alone. With 201 blocks and offset 150, slot 0
            // gets block 150 and slot 50 gets block 0.
            if (Level.saveData.currentmap == 8 || Level.saveData.currentmap==4)
            {
                Matrix[] mats2 = new Matrix[500];
                int offset = 150;
                if (Level.saveData.currentmap == 4)
                    offset = 16;
                for (int i = 0; i < index - 1; i++)
                    mats2[i] = mats[(i + offset) % (index - 1)];
                for (int i = 0; i < index - 1; i++)
                    mats[i] = mats2[i];
            }

            level = new Level(mats, index);
            int redIndexInt = 0;
            int greenIndexInt = 0;
            int blueIndexInt = 0;
            int yellowIndexInt = 0;
            // Blocks 1 to index-2 are sorted by the level's colour letter; redIndex[i] and the
            // like map a track position to its slot in that colour's draw array, and the first and
            // last blocks are not drawn as coloured blocks.
            for (int i = 1; i < index - 1; i++)
                switch (level.GetColour(i))
                {
                    case 'R':
                        redIndex[i] = redIndexInt;
                        matsRed[redIndexInt++] = mats[i];
                        break;
                    case 'G':
                        greenIndex[i] = greenIndexInt;
                        matsGreen[greenIndexInt++] = mats[i];
                        break;
                    case 'B':
                        blueIndex[i] = blueIndexInt;
                        matsBlue[blueIndexInt++] = mats[i];
                        break;
                    case 'Y':
                        yellowIndex[i] = yellowIndexInt;
                        matsYellow[yellowIndexInt++] = mats[i];
                        break;
                }
            // Track positions are scaled by TrackScale. The colour arrays were copied before this
            // step and get the full scale matrix below, which scales their size and position
            // alike.
            for (int i = 1; i < index - 1; i++)
            {
                mats[i].M41 *= Level.TrackScale;
                mats[i].M42 *= Level.TrackScale;
                mats[i].M43 *= Level.TrackScale;
            }
            Matrix scaleMatrix = Matrix.CreateScale(Level.TrackScale, Level.TrackScale, Level.TrackScale);
            for (int i = 0; i < redIndexInt; i++)
            {
                matsRed[i] = Matrix.Multiply(matsRed[i], scaleMatrix);
                // The Original arrays keep a copy of each block's scaled pose as loaded.
                matsRedOriginal[i] = matsRed[i];
            }

            for (int i = 0; i < greenIndexInt; i++)
            {
                matsGreen[i] = Matrix.Multiply(matsGreen[i], scaleMatrix);
                matsGreenOriginal[i] = matsGreen[i];
            }

            for (int i = 0; i < blueIndexInt; i++)
            {
                matsBlue[i] = Matrix.Multiply(matsBlue[i], scaleMatrix);
                matsBlueOriginal[i] = matsBlue[i];
            }

            for (int i = 0; i < yellowIndexInt; i++)
            {
                matsYellow[i] = Matrix.Multiply(matsYellow[i], scaleMatrix);
                matsYellowOriginal[i] = matsYellow[i];
            }
            // Shrinking makes each array's Length equal to the number of blocks of that colour.
            Array.Resize(ref matsRed, redIndexInt);
            Array.Resize(ref matsGreen, greenIndexInt);
            Array.Resize(ref matsBlue, blueIndexInt);
            Array.Resize(ref matsYellow, yellowIndexInt);
        }


        /// <summary>
        /// Loads Content/Levels/crowd.txt in the same line format as the maps, with a quarter turn
        /// about each entry's up and the same up-vector correction. Odd-numbered lines go to
        /// crowdMats, which bob in DrawCrowd, and even-numbered lines go to crowdMats2, which stay
        /// still. Base translations are stored alongside each set as the bobbing origin.
        /// </summary>
        void LoadCrowd()
        {
            Matrix scaleMatrix = Matrix.CreateScale(10, 10, 10);
            float[] mvals = new float[16];
            string path;
            string[] strs = new string[20];
            char[] splitChars = { ' ' };

            path = "Levels/crowd.txt";
            path = Path.Combine(StorageContainer.TitleLocation, "Content/" + path);
            TextReader tr = new StreamReader(path);
            string str = tr.ReadLine();
            Vector3 upVector = new Vector3(0, 1, 0);
            int index = 0;

            while (str != null)
            {
                strs = str.Split(splitChars);
                Matrix m = Matrix.Identity;

                for (int ii = 1; ii < 16; ii++)
                {
                    mvals[ii - 1] = float.Parse(strs[ii],System.Globalization.CultureInfo.InvariantCulture);
                }

                m.M11 = mvals[0];
                m.M12 = mvals[1];
                m.M13 = mvals[2];
                m.M14 = mvals[3];

                m.M21 = mvals[4];
                m.M22 = mvals[5];
                m.M23 = mvals[6];
                m.M24 = mvals[7];

                m.M31 = mvals[8];
                m.M32 = mvals[9];
                m.M33 = mvals[10];
                m.M34 = mvals[11];

                m.M41 = mvals[12];
                m.M42 = mvals[13];
                m.M43 = mvals[14];
                m.M44 = 1;

                Vector3 trans = m.Translation;

                Matrix mRot = Matrix.CreateFromAxisAngle(m.Up, MathHelper.PiOver2);
                m = Matrix.Multiply(m, mRot);

                m.Translation = trans;
                m.M44 = 1;

                if (index == 0)
                    upVector = m.Up;
                else
                {
                    // m2 holds the unmodified axes, because m.Up is overwritten before m.Left is
                    // set from the old up.
                    Matrix m2 = m;
                    float dotProd = Vector3.Dot(upVector, m.Up);
                    if (dotProd < -0.7f)
                    {
                        m.Up = -m2.Up;
                        m.Left = m2.Right;
                    }
                    else if (dotProd < 0.6f)
                    {
                        float dotProd2 = Vector3.Dot(upVector, m.Left);
                        if (dotProd2 > 0.7f)
                        {
                            m.Up = m2.Left;
                            m.Left = -m2.Up;
                        }
                        if (dotProd2 < -0.7f)
                        {
                            m.Up = m2.Right;
                            m.Left = m2.Up;
                        }
                    }
                }

                // Alternating lines split the crowd into two instanced sets, each holding up to
                // 3000 entries.
                if ((index&1) == 1)
                {
                    crowdMats[crowdMatMax] = m;
                    crowdMatsTrans[crowdMatMax] = m.Translation;
                    crowdMatMax++;
                }
                else
                {
                    crowdMats2[crowdMatMax2] = m;
                    crowdMatsTrans2[crowdMatMax2] = m.Translation;
                    crowdMatMax2++;
                }
                upVector = m.Up;

                str = tr.ReadLine();
                index++;
            }
            tr.Close();

            // Shrinking to the filled counts keeps the instanced draws to loaded entries only.
            Array.Resize(ref crowdMats, crowdMatMax);
                Array.Resize(ref crowdMats2, crowdMatMax2);
        }

        /// <summary>
        /// Loads the map numbered by Level.saveData.currentmap and replaces the current level.
        /// </summary>
        void LoadNextLevel()
        {
            // Load the level.
            LoadMap();
        }

        /// <summary>
        /// currentmap is left unchanged, so this rebuilds the same map.
        /// </summary>
        void ReloadCurrentLevel()
        {
            LoadNextLevel();
        }

        #endregion

        #region Draw

        /// <summary>
        /// Draws the race timer and each player's best run with a black outline under white text.
        /// </summary>
        protected void DrawDebugText()
        {
            spriteBatch.Begin();

            // debugTextHeight has X 0, so X is 130 and Y is 460 plus three line heights; with a
            // line spacing of 30 that is 460 + 105 = 565.
            Vector2 panelPosition = new Vector2((float)Math.Floor((130 + 3 * this.debugTextHeight.X)),(float)Math.Floor((10 + 3 * this.debugTextHeight.Y))+450);
            if (Level.state == LevelState.Race || Level.state == LevelState.Winner)
            {

                // During a race the time runs from the race start; once won it shows the recorded
                // race time.
                int time = (int)(PlatformerGame.TotalMilliseconds - Level.raceStartTimeInMilliSecs);
                if (Level.state == LevelState.Winner)
                    time = (int)Level.raceTimeInMilliSecs;
                // Example: 83456 ms gives 1 minute, 23 seconds and (83456 - 60000 - 23000) / 10 =
                // 45 hundredths, shown as 1:23:45.
                int mins = time / 60000;
                int secs = (time - mins * 60000) / 1000;
                int millis = (time - mins * 60000 - (secs * 1000 )) / 10;
                string timeStr = "Time:  " + mins.ToString() + ":" + secs.ToString("00") + ":" + millis.ToString("00");

                String scoreStr = "Best Run:  " + level.Player.BestRun.ToString();
                // Two black copies offset by 2 pixels each way, then white on top, give an
                // outlined look.
                spriteBatch.DrawString(Menu.font, scoreStr, panelPosition + new Vector2(-2, 48), Color.Black);
                spriteBatch.DrawString(Menu.font, scoreStr, panelPosition + new Vector2(2, 52), Color.Black);
                spriteBatch.DrawString(Menu.font, scoreStr, panelPosition + new Vector2(0, 50), Color.White);

                // In two-player races the second player's best run is drawn 800 pixels to the
                // right.
                if (Level.saveData.twoPlayer == true)
                {
                    scoreStr = "Best Run:  " + level.Player2.BestRun.ToString();
                    spriteBatch.DrawString(Menu.font, scoreStr, panelPosition + new Vector2(798, 48), Color.Black);
                    spriteBatch.DrawString(Menu.font, scoreStr, panelPosition + new Vector2(802, 52), Color.Black);
                    spriteBatch.DrawString(Menu.font, scoreStr, panelPosition + new Vector2(800, 50), Color.White);
                }
                spriteBatch.DrawString(Menu.font, timeStr, panelPosition + new Vector2(-2, -2), Color.Black);
                spriteBatch.DrawString(Menu.font, timeStr, panelPosition + new Vector2(2, 2), Color.Black);
                spriteBatch.DrawString(Menu.font, timeStr, panelPosition + new Vector2(0, 0), Color.White);
            }
            spriteBatch.End();
        }

        /// <summary>
        /// Ranks the four league entries by points, draws the points table, the current result box
        /// and a rank message, and on the final round unlocks rewards when the player comes first.
        /// </summary>
        protected void DrawLeague()
        {
            // One row per group of three rounds (champRound / 3) giving the order in which entries
            // appear in the result box.
            int[,] indexes = { { 2, 3, 0, 1 }, { 2, 0, 3, 1 }, { 0, 3, 1, 2 },  }; 

            float y = 90;

            // Four bubble-sort passes of three comparisons each rank the entries by total. Entry 3
            // is the player and moves ahead on equal points: with the player and another entry
            // both on 5, the player ranks higher.
            int[] newChampOrder2 = { 0, 1, 2, 3 }; //order of people by points
            for (int i = 0 ; i < 4; i++)
            {
                for (int i2 = 0; i2 < 3; i2++)
                {
                    if (champs[newChampOrder2[i2]].total < champs[newChampOrder2[i2 +1]].total  ||
                        (newChampOrder2[i2 +1]==3 &&  champs[newChampOrder2[i2]].total<= champs[newChampOrder2[i2 + 1]].total))  // player wins ties
                    {
                        int swap = newChampOrder2[i2];
                        newChampOrder2[i2] = newChampOrder2[i2 + 1];
                        newChampOrder2[i2 + 1] = swap;
                    }
                }
            }

            Vector2 panelPosition = new Vector2(90,y);

            String leagueString = "";
            // Rounds 0-2, 3-5 and 6-8 pick rows 0, 1 and 2 of indexes.
            int champsNum = Level.saveData.champRound / 3;
            // The round number is shown as a word, counting from one, so round 0 shows "one".
            switch (Level.saveData.champRound)
            {
                case 0: leagueString = "one"; break;
                case 1: leagueString = "two"; break;
                case 2: leagueString = "three"; break;
                case 3: leagueString = "four"; break;
                case 4: leagueString = "five"; break;
                case 5: leagueString = "six"; break;
                case 6: leagueString = "seven"; break;
                case 7: leagueString = "eight"; break;
                case 8: leagueString = "nine"; break;
            }
            Vector2 size = jellyFont.MeasureString(leagueString);
            panelPosition.X = 718;
            panelPosition.Y = 108;
            // On the final round the player finishing first unlocks the next league, an opponent
            // or an add-on, depending on the league type. The lock check makes each unlock, popup
            // and save happen once even though this is drawn every frame.
            if (Level.saveData.champRound == 8)
            {
                if (newChampOrder2[0] == 3 && champType == "bronze" && Level.saveGame.leaguesLocked[1])
                {
                    Level.saveGame.leaguesLocked[1] = false;
                    popup.Start(" you have unlocked", "silver championship", false, false);
                    Level.saveGame.DoSave();
                }
                if (newChampOrder2[0] == 3 && champType == "silver" && Level.saveGame.leaguesLocked[2])
                {
                    Level.saveGame.leaguesLocked[2] = false;
                    Level.saveGame.opponentsLocked[4] = false;
                    popup.Start(" you have unlocked", "a new opponent", false, false);
                    Level.saveGame.DoSave();
                }
                if (newChampOrder2[0] == 3 && champType == "gold" && Level.saveGame.addOnsLocked[8])
                {
                    Level.saveGame.addOnsLocked[8] = false;
                    popup.Start(" you have unlocked", "a new add on", false, false);
                    Level.saveGame.DoSave();
                }
            }

            Color colblack = new Color(0, 0, 0, 255);
            Color colblue = new Color(13, 107, 221, 255);
            // The final round uses its own background and shows no round word.
            if (Level.saveData.champRound == 8)
                spriteBatch.Draw(menuPointsFinal, Vector2.Zero, Color.White);
            else
            {
                spriteBatch.Draw(menuPoints, Vector2.Zero, Color.White);
                spriteBatch.DrawString(jellyFont, leagueString, panelPosition, colblue);
            }
            y += 137;
            panelPosition.Y = y;

            // Records the player's rank for the message at the end.
            int wonPos = 0;
            for (int wonIndex = 0; wonIndex < 4; wonIndex++)
            {
                int myIndex = wonIndex + 1;
                int theIndex = newChampOrder2[wonIndex];
                if (theIndex == 3)
                    wonPos = wonIndex;

                // Rank numbers are centred on x = 382.
                size = PlatformerGame.smallFont.MeasureString(myIndex.ToString());
                panelPosition.Y = y;
                panelPosition.X = 382 - size.X*0.5f;
                spriteBatch.DrawString(PlatformerGame.smallFont, myIndex.ToString(), panelPosition, colblack);

                panelPosition.X = 500;
                spriteBatch.DrawString(PlatformerGame.smallFont, champs[theIndex].name, panelPosition, colblack);

                panelPosition.X = 790;
                    
                // Positive scores get a "+" and others a leading space so the column lines up.
                if (champs[theIndex].score > 0)
                    spriteBatch.DrawString(PlatformerGame.smallFont, "+"+champs[theIndex].score.ToString(), panelPosition, colblack);
                else
                    spriteBatch.DrawString(PlatformerGame.smallFont, " " + champs[theIndex].score.ToString(), panelPosition, colblack);
                
                panelPosition.X = 1028;
                spriteBatch.DrawString(PlatformerGame.smallFont, champs[theIndex].total.ToString(), panelPosition, colblack);

                y += 40;
            }

            // Result rows fall at y = 424, 464, 524 and 564: every entry adds 40, and entries 1
            // and 3 add 20 more, which spaces the rows into pairs.
            y = 424;  //  information about result inbox
            for (int indexID = 0; indexID < 4; indexID++)
            {
                int wonIndex = indexes[champsNum, indexID];

                panelPosition.Y = y;
                panelPosition.X = 500;
                spriteBatch.DrawString(PlatformerGame.smallFont, champs[wonIndex].name, panelPosition, colblack);

                panelPosition.X = 747;
                // A positive round score is shown as a win.
                if (champs[wonIndex].score > 0)
                    spriteBatch.DrawString(PlatformerGame.smallFont, "won", panelPosition, colblack);
                else
                    spriteBatch.DrawString(PlatformerGame.smallFont, "lost", panelPosition, colblack);

                if (indexID == 0 || indexID == 2)
                {
                    panelPosition.Y = y + 20;
                    panelPosition.X = 350;
                }
                else y += 20;
                y += 40;
            }

            // Messages are picked by the player's rank; the final round uses the second set.
            String[] positionStrings = { " keep it up \n   you're\n number one",
                                         "you are primed \n to take first\nplace next round",
                                         " third place,\nit ain't great",
                                         " try harder\n    you're\ncoming last!" };
            String[] positionStrings2 = {"  well done! \n   you're\n  number one",
                                         "  not bad \nyou finished\nin 2nd place",
                                         " third place,\nnot so great",
                                         "  try harder\n   you \ncame last!" };

            Color col = new Color(0, 53, 127, 255);
            panelPosition.Y = 420;
            panelPosition.X = 870;
            if (Level.saveData.champRound == 8)
                spriteBatch.DrawString(Menu.font, positionStrings2[wonPos], panelPosition, col, 0, Vector2.Zero, 0.8f, SpriteEffects.None, 0);
            else
                spriteBatch.DrawString(Menu.font, positionStrings[wonPos], panelPosition, col, 0, Vector2.Zero, 0.8f, SpriteEffects.None, 0);
        }

        /// <summary>
        /// Draws each mesh with its absolute bone transform followed by mat, the level camera view
        /// and a 45-degree perspective with near 1 and far 20000, using default lighting with the
        /// shared ambient colour. Depth testing is switched back to default on each effect, since
        /// sprite batches may leave it changed.
        /// </summary>
        public static void DrawModel(Model model, Matrix mat)
        {
            // Copy any parent transforms.
            var transforms = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(transforms);

            float aspectRatio = (float)PlatformerGame.graphics.GraphicsDevice.Viewport.Width /
                (float)PlatformerGame.graphics.GraphicsDevice.Viewport.Height;

            // Compute camera matrices.
            Matrix view = Level.cameraMatrix;
            Matrix projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45.0f), aspectRatio, 1, 20000);

            foreach (ModelMesh mesh in model.Meshes)
            {
                // The bone transform is applied first, then the model's world matrix.
                Matrix worldMatrix = transforms[mesh.ParentBone.Index] * mat;
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.EnableDefaultLighting();
                    effect.World = worldMatrix;
                    effect.View = view;
                    effect.Projection = projection;
                    effect.AmbientLightColor = PlatformerGame.ambientCol;
                    effect.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
                }
                mesh.Draw();
            }
        }

        /// <summary>
        /// Number of bobbing crowd entries loaded into crowdMats.
        /// </summary>
        public static int crowdMatMax = 0;
        public static int crowdMatMax2 = 0;
        /// <summary>
        /// Crowd arrays start with room for 3000 entries and are shrunk to their counts after
        /// loading.
        /// </summary>
        public static Matrix[] crowdMats = new Matrix[3000];
        public static Matrix[] crowdMats2 = new Matrix[3000];
        /// <summary>
        /// Base positions for the bobbing crowd, so each frame's bob is computed from the loaded
        /// height.
        /// </summary>
        public static Vector3[] crowdMatsTrans = new Vector3[3000];
        public static Vector3[] crowdMatsTrans2 = new Vector3[3000];
        /// <summary>
        /// Coloured block poses for instanced drawing, refilled and resized by each LoadMap.
        /// </summary>
        public static Matrix[] matsRed = new Matrix[500];
        public static Matrix[] matsGreen = new Matrix[500];
        public static Matrix[] matsBlue = new Matrix[500];
        public static Matrix[] matsYellow = new Matrix[500];
        public static Matrix[] matsRedOriginal = new Matrix[500];
        public static Matrix[] matsGreenOriginal = new Matrix[500];
        public static Matrix[] matsBlueOriginal = new Matrix[500];
        public static Matrix[] matsYellowOriginal = new Matrix[500];
        /// <summary>
        /// Maps a track block index to that block's slot in the matching colour array.
        /// </summary>
        public static int[] redIndex = new int[500];
        public static int[] greenIndex = new int[500];
        public static int[] blueIndex = new int[500];
        public static int[] yellowIndex = new int[500];
        /// <summary>
        /// Bob phase for the crowd, advanced by 1/6 each drawn frame.
        /// </summary>
        private static float TickTime = 0;
        private static Vector3 ambientCol = new Vector3(1, 1, 1);

        public static InstancedModel simpleCube;
        public static InstancedModel simpleCube2;
        public static InstancedModel blockRed;
        public static InstancedModel blockGreen;
        public static InstancedModel blockBlue;
        public static InstancedModel blockYellow;

        /// <summary>
        /// Bobs the odd crowd set, then draws both crowd sets and the four coloured block sets with
        /// instancing under the level camera.
        /// </summary>
        private void DrawCrowd()
        {
            TickTime += 1.0f/6.0f;
            

            float aspectRatio = (float)PlatformerGame.graphics.GraphicsDevice.Viewport.Width /
                           (float)PlatformerGame.graphics.GraphicsDevice.Viewport.Height;

            // Compute camera matrices.
            Matrix view = Level.cameraMatrix;
            Matrix projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45.0f), aspectRatio, 1, 20000);

            // Each entry rises by |sin(TickTime + i)| * 10, so it moves between 0 and 10 units
            // above its base, with neighbours out of phase. Positions are not changed while
            // paused.
            if (paused == false)
                for (int i = 0; i < crowdMatMax; i++)
                {
                    Vector3 trans = crowdMatsTrans[i];
                    trans.Y += (float)Math.Abs(Math.Sin(TickTime + i))*10;
                    crowdMats[i].Translation = trans;
                }
            simpleCube.DrawInstances(crowdMats, view, projection);
            simpleCube2.DrawInstances(crowdMats2, view, projection);

                        blockRed.DrawInstances(matsRed, view, projection);
                        blockGreen.DrawInstances(matsGreen, view, projection);
                        blockBlue.DrawInstances(matsBlue, view, projection);
                        blockYellow.DrawInstances(matsYellow, view, projection);

        }


        /// <summary>
        /// True while the shoulder, d-pad or keyboard left is held; the best times screen turns it
        /// into single presses with LastLeft.
        /// </summary>
        private bool GetLeft()
        {
                GamePadState gamePadState = GamePad.GetState(Menu.controllingPlayer);
                KeyboardState keyboardState = Keyboard.GetState();
                if (gamePadState.IsButtonDown(Buttons.LeftShoulder) ||
                    gamePadState.IsButtonDown(Buttons.DPadLeft) ||
                    keyboardState.IsKeyDown(Keys.A) ||
                    keyboardState.IsKeyDown(Keys.Left))
                    return true;
                return false;
        }

        private bool GetRight()
        {
            
                GamePadState gamePadState = GamePad.GetState(Menu.controllingPlayer);
                KeyboardState keyboardState = Keyboard.GetState();
                if (gamePadState.IsButtonDown(Buttons.RightShoulder) ||
                    gamePadState.IsButtonDown(Buttons.DPadRight) ||
                    keyboardState.IsKeyDown(Keys.D) ||
                    keyboardState.IsKeyDown(Keys.Right) )
                    return true;
            
            return false;
        }

        /// <summary>
        /// B on the pad or Backspace on the keyboard leaves the best times screen.
        /// </summary>
        private bool GetBackOne()
        {
            GamePadState gamePadState = GamePad.GetState(Menu.controllingPlayer);
            KeyboardState keyboardState = Keyboard.GetState();
            if (gamePadState.IsButtonDown(Buttons.B) ||
                keyboardState.IsKeyDown(Keys.Back))
                return true;
            return false;
        }

        /// <summary>
        /// Draws the level, then the crowd and coloured blocks, only when a level exists.
        /// </summary>
        public void DrawScene()
        {
            if (level != null)
            {
                level.Draw(drawGameTime, spriteBatch);
                DrawCrowd();
            }
        }


        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        protected override void Draw(GameTime gameTime)
        {
            // Stored so DrawScene, which takes no parameters, can pass the frame time on.
            drawGameTime = gameTime;
            Rectangle titleSafeArea = GraphicsDevice.Viewport.TitleSafeArea;
            Vector2 position = new Vector2(titleSafeArea.X, titleSafeArea.Y);
            Vector2 center = new Vector2(titleSafeArea.X + titleSafeArea.Width / 2f, titleSafeArea.Y + titleSafeArea.Height / 2f);

            graphics.GraphicsDevice.Clear(Color.CornflowerBlue);

            if (videoPlayerCanStart && videoPlayer != null)
            {
                MediaState state = videoPlayer.State;
            }

            // While the quit countdown runs, only the quit screen is drawn.
            if (quitTimer > 0)
            {
                spriteBatch.Begin();
                spriteBatch.Draw(quitScreen, new Rectangle(0, 0, controller.Width, controller.Height),
          Color.White);
                spriteBatch.End();

                return;
            }
            // A pause raised by the player shows the controller screen and marks in the save that
            // it has been seen; popup pauses and screenshots draw the scene as normal.
            if (popUpPaused==false && screenshot == false && paused)
                if (Level.state == LevelState.Race || Level.state == LevelState.CountDown ||
                                 Level.state == LevelState.Demo || Level.state == LevelState.Winner)
                {
                    Level.saveGame.shownPause = true;
                    spriteBatch.Begin();
                    spriteBatch.Draw(controller, new Rectangle(0, 0, controller.Width, controller.Height),
              Color.White);
                    spriteBatch.End();
                    return;
                }


            // While a startup video plays, its current frame replaces all other drawing.
            if (contentLoaded && videoPlayer != null)
            {
                if (videoPlayer.State == MediaState.Playing)
                {
                    spriteBatch.Begin();
                    spriteBatch.Draw(videoPlayer.GetTexture(), new Rectangle(0, 0, myVideoFile.Width, myVideoFile.Height),
            Color.White);
                    spriteBatch.End();

                    return;
                }
            }
            // The logo stays until startup reaches stage 15; the scene below is drawn after it in
            // the same frame.
            if (loadState < 15)
            {
                spriteBatch.Begin();
                Vector2 size2 = new Vector2(logo.Width, logo.Height);
                spriteBatch.Draw(logo, center - size2 / 2, Color.White);
                spriteBatch.End();

            }

            if (spriteBatch == null)
            {
                return;
            }

            Vector3 bouyLocation = Vector3.Zero;
            Vector3 bouyOffset = new Vector3(10, 0, 0);
            Matrix bouyScale = Matrix.CreateScale(1);

            DrawScene();

            // 2d
            spriteBatch.Begin();
            // Keeps the final league table over the menu for the remaining frames of
            // drawLeagueExtra.
            if (drawLeagueExtra > 0)
            {
                --drawLeagueExtra;
                if (Menu.status.statusMode == bringOnMode.Wait || mainMenu.Active != mainMenu)
                    drawLeagueExtra = 0;
                DrawLeague();
            }

            // The menu is drawn after the league table, so it appears on top.
            if (mainMenu != null)
            {
                mainMenu.Draw(spriteBatch);
            }

            if (level != null)
                DrawHud(gameTime);

            popup.Draw(spriteBatch);


            // The best times screen is driven from Draw: left and right step between tables on
            // fresh presses, and Back returns to the main menu.
            if (Level.state == LevelState.BestTimes)
            {
                if (this.GetLeft())
                {
                    if (LastLeft == false)
                        Level.saveData.currentmap--;
                    LastLeft = true;
                }
                else
                    LastLeft = false;


                if (this.GetRight())
                {
                    if (LastRight == false)
                        Level.saveData.currentmap++;
                    LastRight = true;
                }
                else
                    LastRight = false;

                if (this.GetBackOne())
                {
                    mainMenu.Active = mainMenu;
                    mainMenu.pressed = "";
                    mainMenu.pressed2 = "";
                    Level.state = LevelState.Menu;
                }
                // The table index wraps within 0 to 9: pressing left on 0 gives -1, which becomes
                // 9. Table 9 is the overall table used by GetScore.
                if (Level.saveData.currentmap < 0) Level.saveData.currentmap = 9;
                if (Level.saveData.currentmap > 9) Level.saveData.currentmap = 0;

                Vector2 pos = new Vector2(0, 0);
                spriteBatch.Draw(HighScoresBackground, pos, Color.White);
                // The table is labelled with its index plus one.
                Level.saveGame.ScoreTables[Level.saveData.currentmap].Draw(spriteBatch, Level.saveData.currentmap + 1);
            }

            spriteBatch.End();

            // frame rate

            totalTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
            // Frame rate is worked out about once a second, for example 61 frames over 1.01 s
            // gives about 60.4.
            numFrames++;
            if (totalTime > 1)
            {
                fps = numFrames / totalTime;
                totalTime = 0;
                numFrames = 0;
            }

            // Drawn after the main batch has ended, because DrawDebugText opens its own Begin and
            // End.
            if (level != null)
                DrawDebugText();

            base.Draw(gameTime);
        }

        /// <summary>
        /// Draws both players' HUDs, the league table when in ShowLeague, and in the Winner state
        /// runs the result overlay, high-score name entry and the move on to the league or the
        /// menu.
        /// </summary>
        private void DrawHud(GameTime gameTime)
        {
            Rectangle titleSafeArea = GraphicsDevice.Viewport.TitleSafeArea;
            Vector2 hudLocation = new Vector2(titleSafeArea.X, titleSafeArea.Y);
            Vector2 center = new Vector2(titleSafeArea.X + titleSafeArea.Width / 2f, titleSafeArea.Y + titleSafeArea.Height / 2f);

            level.Player.DrawHud(hudLocation, spriteBatch);
            level.Player2.DrawHud(hudLocation, spriteBatch);
            float angle = level.Player.angle;
            angle = angle % MathHelper.TwoPi;
            // Turns the angle into quarter turns: pi/2 gives floor((pi + 0.1) / pi) = 1. The 0.1
            // lets an angle up to 0.05 radians short of a boundary count as the next quarter.
            angle = (float)Math.Floor((angle * 2 + 0.1f) / MathHelper.Pi);

            int iAngle = (int)angle;
            String statusmsg = "ANGLE: " + iAngle + " ticks " + level.Player.ticks + " dy " + level.Player.debugDY;
            
            Color timeColor;
            // Above the warning time the colour stays yellow; below it, even seconds are yellow
            // and odd seconds red, so it blinks.
            if (level.TimeRemaining > WarningTime ||
                (int)level.TimeRemaining.TotalSeconds % 2 == 0)
            {
                timeColor = Color.Yellow;
            }
            else
            {
                timeColor = Color.Red;
            }

            Vector2 statusPosition = new Vector2(0, hudFont.MeasureString(statusmsg).Y);


            if (Level.state == LevelState.ShowLeague)
                DrawLeague();

            if (Level.state == LevelState.Winner)
            {
                Texture2D over = null;
                if (Level.whoWon != null)
                {
                    float dt = (float)(PlatformerGame.TotalMilliseconds - Level.whenWon);
                    // Overlays appear 4000 ms after the win: the two-player winner image, or for
                    // one player a win or loss image depending on who won.
                    if (dt > 4000){
                        if (Level.saveData.twoPlayer)
                            over = winnerOverlay;
                        else if (Level.whoWon.index == 0)
                            over = winOverlay;
                        else
                            over = loseOverlay;
                        // The bring-on is started when idle, updated every frame, and when it
                        // finishes again the game moves to the league table (championship) or ends
                        // the race.
                        if (statusScreen.statusMode == bringOnMode.Done)
                            {
                                statusScreen.Start(-20);
                            }
                            statusScreen.Update(gameTime, over);
                        if (statusScreen.statusMode == bringOnMode.Done)
                        {
                            if (Level.saveData.championship)
                                Level.state = LevelState.ShowLeague;
                            else EndRace();
                        }
                        else
                        {
                            // Once the overlay has settled, a one-player, non-championship win by
                            // the player asks for a name if the race time would enter that map's
                            // table or the best run would enter the overall table. If the prompt
                            // throws, name entry is skipped.
                            if (Level.saveData.twoPlayer==false && Level.saveData.championship==false &&  Level.whoWon.index == 0 && statusScreen.statusMode == bringOnMode.Wait
                                && showGetName == false && gotName == false)
                            {
                                // Map numbers 1 to 9 use score tables 0 to 8.
                                int mapIndex = Level.saveData.currentmap - 1;
                                ScoreTable scoreTab = Level.saveGame.ScoreTables[mapIndex];
                                ScoreTable scoreOverall = Level.saveGame.ScoreTables[9];
                                if (scoreTab.TopScore((int)Level.raceTimeInMilliSecs) || scoreOverall.TopScore(level.Player.BestRun))
                                {
                                    try
                                    {
                                        Guide.BeginShowKeyboardInput(Menu.controllingPlayer, "High Score!",
                    "you have a high score, please enter your name for the high score table", Level.saveGame.lastName, GetScore, this);
                                        showGetName = true;
                                    }
                                    catch
                                    {

                                        showGetName = false;
                                        gotName = true;
                                    }
                                }
                                
                            }
                            else if (Level.whoWon.index != 0 || Level.saveData.championship)
                            {
                                if (statusScreen.statusMode == bringOnMode.Wait && showGetName == false && gotName == false)
                                    gotName = true;
                            }
                            // With the name done, the overlay closes, with its end time set 500 ms
                            // ahead of the clock.
                            if (statusScreen.statusMode == bringOnMode.Wait && showGetName == false && gotName == true)
                                statusScreen.End(TotalMilliseconds + 500);

                        }

                    }
                }
                else if (level.Player.IsAlive == false)
                    over = diedOverlay;

                if (over != null)
                {
                    // The overlay is centred vertically, and its X follows the bring-on slide.
                    Vector2 size2 = new Vector2(over.Width, over.Height);
                    Vector2 pos = center - size2 / 2;
                    pos.X = statusScreen.statusX;
                    spriteBatch.Draw(over, pos, Color.White);
                    center.X += 10;
                    center.Y += 50;
                }
            }

        }

        /// <summary>
        /// Draws text with a black copy one pixel down and right as a shadow.
        /// </summary>
        private void DrawShadowedString(SpriteFont font, string value, Vector2 position, Color color)
        {
            spriteBatch.DrawString(font, value, position + new Vector2(1.0f, 1.0f), Color.Black);
            spriteBatch.DrawString(font, value, position, color);
        }

        /// <summary>
        /// Callback for the name prompt: an empty or failed result becomes "Anonymous", names are
        /// cut to 20 characters, the race time goes into the map's table and the best run into the
        /// overall table, then a save is requested for Update to perform.
        /// </summary>
        private void GetScore(IAsyncResult result)
        {
            String str = "";

            try
            {
                str = Guide.EndShowKeyboardInput(result);
            }
            catch
            {
                str = "";
            }

            if (str == null || str == "") str = "Anonymous";

            if (str.Length > 20) str = str.Substring(0, 20);

            Level.saveGame.lastName = str;
            int mapIndex = Level.saveData.currentmap - 1;
            ScoreTable scoreTab = Level.saveGame.ScoreTables[mapIndex];
            ScoreTable scoreOverall = Level.saveGame.ScoreTables[9];


            scoreTab.Add(new ScoreItem(str, (int)Level.raceTimeInMilliSecs, false));

            scoreOverall.Add(new ScoreItem(str, level.Player.BestRun, true));

            // Only the forceSave flag is set here; Update does the actual save.
            Level.forceSave = true; // need to save in main thread
            showGetName = false;
            gotName = true;
        }

        #endregion

        /// <summary>
        /// Startup videos, released at stage 15 once the menu is up.
        /// </summary>
        public static Video myVideoFile;
        public static Video myVideoFileLogo;
        public static VideoPlayer videoPlayer;

        /// <summary>
        /// League entries for the running championship, with the player added last at index 3,
        /// which DrawLeague's tie rule and win checks rely on; getMapNumber rebuilds the list on
        /// round 0.
        /// </summary>
        static public List<champ> champs = new List<champ>();
        /// <summary>
        /// League type set by getMapNumber, empty for single races; DrawLeague uses it to choose
        /// the final-round unlock.
        /// </summary>
        static public string champType = "";

        /// <summary>
        /// Builds the menu tree. One-player race goes through add-on, track and opponent menus;
        /// championship goes through add-on and league menus; two-player goes through the
        /// two-player add-on and track menus. Each submenu takes its lock array from the loaded
        /// save, so this must run after the save exists, and it starts the menu bring-on.
        /// </summary>
        protected void InitMenus()
        {
            mainMenu = new Menu(MenuType.MAIN);

            Menu trackMenu;
            Menu twoPlayerTrackMenu;
            Menu leagueMenu;
            Menu addOnMenu;
            Menu championshipAddOnMenu;
            Menu opponentMenu;
            Menu twoPlayerAddOnMenu;

            trackMenu = new Menu(MenuType.SCROLLER, buttonCTBackground,null,null,buttonCTGrid, Level.saveGame.mapsLocked);
            twoPlayerTrackMenu = new Menu(MenuType.SCROLLER, buttonCTBackground, null, null, buttonCTGrid, Level.saveGame.mapsLocked);
            leagueMenu = new Menu(MenuType.NORMAL, null, null,null, null, Level.saveGame.leaguesLocked);
            addOnMenu = new Menu(MenuType.SCROLLER,buttonCABackground, null, null, buttonCTGrid, Level.saveGame.addOnsLocked);
            championshipAddOnMenu = new Menu(MenuType.SCROLLER, buttonCABackground, null, null, buttonCTGrid, Level.saveGame.addOnsLocked);
            opponentMenu = new Menu(MenuType.SCROLLER, buttonCOBackground, null, null, buttonCTGrid, Level.saveGame.opponentsLocked);
            twoPlayerAddOnMenu = new Menu(MenuType.SCROLLER2, buttonCABackground2Player, null, null, buttonCTGrid, Level.saveGame.addOnsLocked);

            mainMenu.AddItem(new MenuItem("one player race", buttonStart,  addOnMenu));
            mainMenu.AddItem(new MenuItem("one player championship" , buttonStart,  championshipAddOnMenu));
            mainMenu.AddItem(new MenuItem("two player", buttonStart,  twoPlayerAddOnMenu));

            mainMenu.AddItem(new MenuItem("best times", buttonHiScores, null));
            // The buy item is added only in trial mode, so rebuilding the menus after a purchase
            // removes it.
            if (Guide.IsTrialMode)
                mainMenu.AddItem(new MenuItem("buy me, only 80 points", buttonQuit, null));
            mainMenu.AddItem(new MenuItem("quit", buttonQuit, null));

            // Panel position for the track and one-player add-on item images.
            Vector2 pad = new Vector2(891f, 326f);
            // The "MapN" text in each label is what getMapNumber searches for, so N is the map
            // file number.
            trackMenu.AddItem(new MenuItem("mr wabbly^     Map1 (curvey but flat)", buttonCTMrWabbly, opponentMenu, pad));
            trackMenu.AddItem(new MenuItem("loop de loop^  Map2 (loop the loop)- InsideOut", buttonCTLoopDeLoop, opponentMenu, pad));
            trackMenu.AddItem(new MenuItem("clover^        Map3 (clover)", buttonCTClover, opponentMenu, pad));
            trackMenu.AddItem(new MenuItem("swirly^        Map4 swirly", buttonCTSwirly, opponentMenu, pad));
            trackMenu.AddItem(new MenuItem("serpentine^    Map5 (double knot) mostly inside out", buttonCTSerpentine, opponentMenu, pad));
            trackMenu.AddItem(new MenuItem("bigdipper^     Map6 (roller coaster) ", buttonCTBigDipper, opponentMenu, pad));
            trackMenu.AddItem(new MenuItem("trippleripple^ Map7 (zigzag)", buttonCTTripleRipple, opponentMenu, pad));
            trackMenu.AddItem(new MenuItem("corkscrew^     Map8 (corckscrew) inside out", buttonCTCorkscrew, opponentMenu, pad));
            trackMenu.AddItem(new MenuItem("racing heart^  Map9 (racing heart)", buttonCTRacingheart, opponentMenu, pad));

            twoPlayerTrackMenu.AddItem(new MenuItem("mr wabbly^     Map1 (curvey but flat)", buttonCTMrWabbly, null,  pad));
            twoPlayerTrackMenu.AddItem(new MenuItem("loop de loop^  Map2 (loop the loop)- InsideOut", buttonCTLoopDeLoop, null, pad));
            twoPlayerTrackMenu.AddItem(new MenuItem("clover^        Map3 (clover)", buttonCTClover, null, pad));
            twoPlayerTrackMenu.AddItem(new MenuItem("swirly^        Map4 flat loops", buttonCTSwirly, null, pad));
            twoPlayerTrackMenu.AddItem(new MenuItem("serpentine^    Map5 (double knot) mostly inside out", buttonCTSerpentine, null, pad));
            twoPlayerTrackMenu.AddItem(new MenuItem("bigdipper^     Map6 (roller coaster) ", buttonCTBigDipper, null, pad));
            twoPlayerTrackMenu.AddItem(new MenuItem("trippleripple^ Map7 (zigzag)", buttonCTTripleRipple, null, pad));
            twoPlayerTrackMenu.AddItem(new MenuItem("corkscrew^     Map8 (corckscrew) inside out", buttonCTCorkscrew, null, pad));
            twoPlayerTrackMenu.AddItem(new MenuItem("racing heart^  Map9 (racing heart)", buttonCTRacingheart, null, pad));

            leagueMenu.AddItem(new MenuItem("bronze league maps", null, null ));
            leagueMenu.AddItem(new MenuItem("silver league maps", null, null));
            leagueMenu.AddItem(new MenuItem("gold league maps", null, null));

            // The '*' tag marks one-player add-on items; ChooseAddOn matches the add-on names in
            // the text.
            addOnMenu.AddItem(new MenuItem("Skis*", buttonCASki,  trackMenu, pad,"@faster min speed"));
            addOnMenu.AddItem(new MenuItem("Ears*", buttonCABunnyEars,  trackMenu, pad,"@faster max speed"));
            addOnMenu.AddItem(new MenuItem("Cap*", buttonCACap,  trackMenu, pad,"@super turbo speed"));
            addOnMenu.AddItem(new MenuItem("Sunglasses*", buttonCASunglasses,  trackMenu, pad,"@easy turbo speed"));
            addOnMenu.AddItem(new MenuItem("Daisy*", buttonCADaisy, trackMenu, pad, "@longer turbo time"));
            addOnMenu.AddItem(new MenuItem("Devil*", buttonCADevil, trackMenu, pad, "@slower opponent"));
            addOnMenu.AddItem(new MenuItem("HotRod*", buttonCAHotRod, trackMenu, pad, "@more acceleration"));
            addOnMenu.AddItem(new MenuItem("Shark Fin*", buttonCASharkFin, trackMenu, pad, "@an extra turbo"));
            addOnMenu.AddItem(new MenuItem("Xwing*", buttonCAXwing, trackMenu, pad, "@3 coin turbo"));

            championshipAddOnMenu.AddItem(new MenuItem("Skis*", buttonCASki, leagueMenu, pad, "@faster min speed"));
            championshipAddOnMenu.AddItem(new MenuItem("Ears*", buttonCABunnyEars, leagueMenu, pad, "@faster max speed"));
            championshipAddOnMenu.AddItem(new MenuItem("Cap*", buttonCACap, leagueMenu, pad, "@super turbo speed"));
            championshipAddOnMenu.AddItem(new MenuItem("Sunglasses*", buttonCASunglasses, leagueMenu, pad, "@easy turbo speed"));
            championshipAddOnMenu.AddItem(new MenuItem("Daisy*", buttonCADaisy, leagueMenu, pad, "@longer turbo time"));
            championshipAddOnMenu.AddItem(new MenuItem("Devil*", buttonCADevil, leagueMenu, pad, "@slower opponent"));
            championshipAddOnMenu.AddItem(new MenuItem("HotRod*", buttonCAHotRod, leagueMenu, pad, "@more acceleration"));
            championshipAddOnMenu.AddItem(new MenuItem("Shark Fin*", buttonCASharkFin, leagueMenu, pad, "@an extra turbo"));
            championshipAddOnMenu.AddItem(new MenuItem("Xwing*", buttonCAXwing, leagueMenu, pad, "@3 coin turbo"));
            pad = new Vector2(478f, 425f);


            // The '@' tag marks two-player add-on choices, read by Update for both players.
            twoPlayerAddOnMenu.AddItem(new MenuItem("Skis@", buttonCASki, twoPlayerTrackMenu, pad, "@faster min speed"));
            twoPlayerAddOnMenu.AddItem(new MenuItem("Ears@", buttonCABunnyEars, twoPlayerTrackMenu, pad, "@faster max speed"));
            twoPlayerAddOnMenu.AddItem(new MenuItem("Cap@", buttonCACap, twoPlayerTrackMenu, pad, "@super turbo speed"));
            twoPlayerAddOnMenu.AddItem(new MenuItem("Sunglasses@", buttonCASunglasses, twoPlayerTrackMenu, pad, "@easy turbo speed"));
            twoPlayerAddOnMenu.AddItem(new MenuItem("Daisy@", buttonCADaisy, twoPlayerTrackMenu, pad, "@longer turbo time"));
            twoPlayerAddOnMenu.AddItem(new MenuItem("Devil@", buttonCADevil, twoPlayerTrackMenu, pad, "@slower opponent"));
            twoPlayerAddOnMenu.AddItem(new MenuItem("HotRod@", buttonCAHotRod, twoPlayerTrackMenu, pad, "@more acceleration"));
            twoPlayerAddOnMenu.AddItem(new MenuItem("Shark Fin@", buttonCASharkFin, twoPlayerTrackMenu, pad, "@an extra turbo"));
            twoPlayerAddOnMenu.AddItem(new MenuItem("Xwing@", buttonCAXwing, twoPlayerTrackMenu, pad, "@3 coin turbo"));

            pad = new Vector2(884f, 320f);
            // Opponent items also carry '@'; Level.SetOpponent reads the chosen name from pressed.
            opponentMenu.AddItem(new MenuItem("lance skidmarks@", buttonCOLanceSkidmarks, null, pad, "speed freak only cares\nabout a fast time"));
            opponentMenu.AddItem(new MenuItem("archibald winter bottom@", buttonCOArchibald, null, pad, "posh bloke likes money"));
            opponentMenu.AddItem(new MenuItem("clemence crazycoots@", buttonCOClemenceCrazycoots, null, pad, "clemence plays madly flinging\nfrom one side to the other"));
            opponentMenu.AddItem(new MenuItem("bouncer@", buttonCOBouncer, null, pad, "bully boy, likes to\npush people about"));
            opponentMenu.AddItem(new MenuItem("richard nose@", buttonCORichardNose, null, pad, "annoying chap, likes\nto get in the way"));

            Menu.status.Start(-20);
        }

        /// <summary>
        /// Returns the first "Map0" to "Map9" found in pressed. Failing that, a league name sets
        /// champType and returns that league's map for the current round, resetting the league
        /// table on round 0. If nothing matches it returns 0, and champType is cleared on each
        /// call.
        /// </summary>
        private int getMapNumber(string menu)
        {
            string searchStr = "";
            champType = "";
            for (int i = 0; i < 10; i++)
            {
                searchStr = "Map" + i;
                if (mainMenu.pressed.Contains(searchStr))
                    return i;
            }
            searchStr = "bronze";
            if (mainMenu.pressed.Contains(searchStr))
            {
                champType = "bronze";
                if (Level.saveData.champRound >= 1)
                {
                    // Rounds after 0 cycle through the league's three maps: bronze round 1 gives
                    // map 2, round 2 gives map 3 and round 3 gives map 1. Silver and gold work the
                    // same from maps 4 and 7.
                    return 1 + (Level.saveData.champRound % 3);
                }
                else
                {
                    champs.Clear();
                    champs.Add(new champ("archibald"));
                    champs.Add(new champ("lance"));
                    champs.Add(new champ("clemence"));
                    champs.Add(new champ("player"));

                    return 1;
                }
            }
            searchStr = "silver";
            if (mainMenu.pressed.Contains(searchStr))
            {
                champType = "silver";
                if (Level.saveData.champRound >= 1)
                {
                    return 4 + (Level.saveData.champRound % 3);
                }
                else
                {
                    champs.Clear();
                    champs.Add(new champ("bouncer"));
                    champs.Add(new champ("lance"));
                    champs.Add(new champ("clemence"));
                    champs.Add(new champ("player"));
                    return 4;
                }
            }
            searchStr = "gold";
            if (mainMenu.pressed.Contains(searchStr))
            {
                champType = "gold";
                if (Level.saveData.champRound >= 1)
                {
                    return 7 + (Level.saveData.champRound % 3);
                }
                else
                {
                    champs.Clear();
                    champs.Add(new champ("archibald"));
                    champs.Add(new champ("richard"));
                    champs.Add(new champ("bouncer"));
                    champs.Add(new champ("player"));
                    return 7;
                }
            }
            return 0;
        }

        /// <summary>
        /// Sets the add-on model and type from the name in str. If several names match, the last
        /// check wins; if none match, both references are left unchanged.
        /// </summary>
        private void ChooseAddOn(string str, ref Model addOnModel, ref AddOns pAddOn)
        {
            if (str.Contains("Ski"))
            {
                addOnModel = Level.addOnSkis;
                pAddOn = AddOns.SKIS;
            }
            if (str.Contains("Daisy"))
            {
                addOnModel = Level.addOnDaisy;
                pAddOn = AddOns.DAISY;
            }
            if (str.Contains("Ears"))
            {
                addOnModel = Level.addOnBunnyEars;
                pAddOn = AddOns.EARS;
            }
            if (str.Contains("Devil"))
            {
                addOnModel = Level.addOnDevil;
                pAddOn = AddOns.DEVIL;
            }
            if (str.Contains("HotRod"))
            {
                addOnModel = Level.addOnHotRod;
                pAddOn = AddOns.HOTROD;
            }
            if (str.Contains("Shark Fin"))
            {
                addOnModel = Level.addOnFin;
                pAddOn = AddOns.SHARK;
            }
            if (str.Contains("Cap"))
            {
                addOnModel = Level.addOnCap;
                pAddOn = AddOns.CAP;
            }
            if (str.Contains("Xwing"))
            {
                addOnModel = Level.addOnXwing;
                pAddOn = AddOns.XWING;
            }
            if (str.Contains("Sunglasses"))
            {
                addOnModel = Level.addOnSunglasses;
                pAddOn = AddOns.SUNGLASSES;
            }
        }


        /// <summary>
        /// Frames left in the input lockout; Update counts it down.
        /// </summary>
        public static int ignoreInput = 0;

        private int levelIndex = 1;
        /// <summary>
        /// The current race level, replaced by each LoadMap.
        /// </summary>
        private static Level level;
        private bool wasContinuePressed;

        /// <summary>
        /// Frames left to show the final league table over the menu; EndRace sets 300 after round
        /// 8.
        /// </summary>
        public static int drawLeagueExtra = 0;

        private float totalTime;
        private float numFrames;
        private float fps;
        /// <summary>
        /// Track preview images, filled in LoadContentLate in the same order as mapNames.
        /// </summary>
        static public Texture2D[] mapImages = new Texture2D[9];

        private List<Color> colors = new List<Color>() { Color.Red, Color.Green, Color.Blue, Color.White, Color.Black };

        public static Model cubeSimple;

        public static Menu mainMenu;

        #region Miscellaneous

        /// <summary>
        /// Sets up 1280x720 with a multisample hook, a 60-per-second frame step, gamer services and
        /// the shared save device whose events drive the device stage of startup.
        /// </summary>
        public PlatformerGame()
        {
            LastLeft = true;
            LastRight = true;
            graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = BackBufferWidth;
            graphics.PreferredBackBufferHeight = BackBufferHeight;
            graphics.PreparingDeviceSettings += new EventHandler<PreparingDeviceSettingsEventArgs>(graphics_PreparingDeviceSettings);

            Content.RootDirectory = "Content";

            // 166666 ticks of 100 ns is about 16.67 ms per frame.
            this.TargetElapsedTime = TimeSpan.FromTicks(166666);

            // The gamer services component backs the Guide calls used for trial checks,
            // marketplace and keyboard input.
            this.Components.Add(new GamerServicesComponent(this));

            sharedSaveDevice = new SharedSaveDevice("Bounce");
            this.Components.Add(sharedSaveDevice);
            // A chosen device moves a waiting startup from 12 to 13 and marks the device as
            // selected.
            sharedSaveDevice.DeviceSelected += (s, e) => { if (loadState == 12) loadState = 13; deviceSelected = true; };
            // Cancelling sets the Force response and records that no device was selected.
            sharedSaveDevice.DeviceSelectorCanceled += (s, e) => { e.Response = SaveDeviceEventResponse.Force; deviceSelected = false;};
            // If the reselect prompt closes without opening the selector, the game goes on without
            // a device and a waiting startup moves to 13.
            sharedSaveDevice.DeviceReselectPromptClosed += (s, e) => { if (e.ShowDeviceSelector == false) { deviceSelected = false; 
            if (loadState==12) loadState = 13; } ; };
            // On disconnect the game records no device, sets the Force response and directs the
            // prompt to the controlling player.
            sharedSaveDevice.DeviceDisconnected += (s, e) => { deviceSelected = false; e.Response = SaveDeviceEventResponse.Force; e.PlayerToPrompt=Menu.controllingPlayer; };

            videoPlayer = new VideoPlayer();

        }

        /// <summary>
        /// Whether a storage device is in use; Update's save stage creates a fresh save when this
        /// is false.
        /// </summary>
        public static bool deviceSelected = false;

        private float modelRotation = 0;
        private SpriteBatch spriteBatch;
        public static GraphicsDeviceManager graphics;
        private float aspectRatio;
        Matrix[] boneTransforms;
        private float cameraRotation;
        private float cameraDistance = 40;
        private Vector2 debugTextHeight;

        List<GeometricPrimitive> primitives = new List<GeometricPrimitive>();
        SpriteFont hudFont;
        public static SpriteFont smallFont;
        SpriteFont jellyFont;

        public static Texture2D popupTex, popupTexMed;

        Texture2D logo;
        Texture2D winOverlay = null;
        Texture2D loseOverlay = null;
        Texture2D diedOverlay = null;
        Texture2D winnerOverlay = null;
        public static Texture2D buyNow = null;
        public static Texture2D iconTurbo = null;
        public static Texture2D iconCoin = null;
        
        public static Texture2D buttonPadlock = null;
        public static Texture2D buttonNotInTrial = null;
        public static Texture2D controller = null;

        Texture2D buttonBackground;
        Texture2D buttonSelected;
        Texture2D buttonUnSelected;
        Texture2D buttonStart;
        Texture2D buttonQuit;
        Texture2D buttonHiScores;

        Texture2D button1Player;
        Texture2D button2Player;
        Texture2D buttonSpiral;

        Texture2D buttonCircle;

        Texture2D buttonCTBackground;
        Texture2D buttonCTLeft;
        Texture2D buttonCTRight;
        public static Texture2D buttonCTGrid;
        public static Texture2D buttonCTGrid2;
        public static Texture2D buttonCTGrid3;

        public static Texture2D buttonCTBigDipper;
        public static Texture2D buttonCTClover;
        public static Texture2D buttonCTCorkscrew;
        public static Texture2D buttonCTLoopDeLoop;
        public static Texture2D buttonCTMrWabbly;
        public static Texture2D buttonCTSerpentine;
        public static Texture2D buttonCTSwirly;
        public static Texture2D buttonCTTripleRipple;
        public static Texture2D buttonCTRacingheart;

        Texture2D buttonCABackground;
        Texture2D buttonCABackground2Player;

        Texture2D buttonCABunnyEars;

        Texture2D buttonCACap;

        Texture2D buttonCADaisy;

        Texture2D buttonCADevil;

        Texture2D buttonCAHotRod;

        Texture2D buttonCAPlain;

        Texture2D buttonCASharkFin;

        Texture2D buttonCASki;

        Texture2D buttonCASunglasses;

        Texture2D buttonCAXwing;

        public static Texture2D buttonCOBackground;

        public static Texture2D buttonCOArchibald;

        public static Texture2D buttonCOClemenceCrazycoots;

        public static Texture2D buttonCOLanceSkidmarks;

        public static Texture2D buttonCORichardNose;

        public static Texture2D buttonCOBouncer;

        Texture2D menuPoints;
        Texture2D menuPointsFinal;

        public static Texture2D HighScoresBackground;

        void graphics_PreparingDeviceSettings(object sender, PreparingDeviceSettingsEventArgs e)
        {
            PresentationParameters pp = e.GraphicsDeviceInformation.PresentationParameters;
            // Requests 4x multisampling for the back buffer.
            pp.MultiSampleCount = 4;
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            // Create a new SpriteBatch, which can be used to draw textures.
            spriteBatch = new SpriteBatch(GraphicsDevice);
            
            // Only the logo is loaded here so it can be drawn at once; setting loadState to 1 lets
            // Update call LoadContentLate a few frames later.
            logo = this.Content.Load<Texture2D>("Buttons/Logo");
            loadState = 1;
            
        }

        /// <summary>
        /// Loads everything else, starting with default save settings. It builds the instanced
        /// models, loads the crowd and the level's own data, and marks content as loaded last so
        /// Draw only then shows video frames.
        /// </summary>
        protected void LoadContentLate()
        {
            // Default settings exist before any save is read, so values such as the music volume
            // are available during startup.
            Level.saveData = new SaveData(); 

            quitScreen = this.Content.Load<Texture2D>("Buttons/QuitScreen");
            buyNow = this.Content.Load<Texture2D>("Buttons/BuyNow");
            myVideoFile = this.Content.Load<Video>("Videos/Intro");
            myVideoFileLogo = this.Content.Load<Video>("Videos/LogoX");
            popupTex = this.Content.Load<Texture2D>("Buttons/popupSmall");
            popupTexMed = this.Content.Load<Texture2D>("Buttons/popupMedium");
            
            hudFont = this.Content.Load<SpriteFont>("Fonts/Hud");
            smallFont = this.Content.Load<SpriteFont>("Fonts/MenuFontSmall");
            jellyFont = this.Content.Load<SpriteFont>("Fonts/JellyFont");
            // One HUD line plus 5 pixels, used to place the debug timer panel.
            debugTextHeight = new Vector2(0, hudFont.LineSpacing + 5);

            winOverlay = this.Content.Load<Texture2D>("Buttons/youwon");
            loseOverlay = this.Content.Load<Texture2D>("Buttons/youlost");
            winnerOverlay = this.Content.Load<Texture2D>("Buttons/winner");
            HighScoresBackground = this.Content.Load<Texture2D>("HighScores/background");

            menuPoints = this.Content.Load<Texture2D>("Buttons/pointsTable");
            menuPointsFinal = this.Content.Load<Texture2D>("Buttons/pointsTableFinal");


            buttonPadlock = this.Content.Load<Texture2D>("Buttons/padlock");
            buttonNotInTrial = this.Content.Load<Texture2D>("Buttons/NotInTrial");
            iconTurbo = this.Content.Load<Texture2D>("Buttons/TurboIcon_Tiny");
            iconCoin = this.Content.Load<Texture2D>("Buttons/CoinIcon_Tiny");

            buttonBackground = Content.Load<Texture2D>("Buttons/Menu_Background");
            buttonSelected = Content.Load<Texture2D>("Buttons/Button_Selected");
            buttonUnSelected = Content.Load<Texture2D>("Buttons/Button_Unselected");

            // The menu textures and font are static on Menu, shared by every menu built in
            // InitMenus.
            Menu.background = buttonBackground;
            Menu.button = buttonSelected;
            Menu.buttonUnselected = buttonUnSelected;

            Menu.font = Content.Load<SpriteFont>("Fonts/MenuFont");

            buttonStart = Content.Load<Texture2D>("Buttons/Start");
            buttonQuit = Content.Load<Texture2D>("Buttons/Quit");
            buttonHiScores = Content.Load<Texture2D>("Buttons/HiScores");

            button1Player = Content.Load<Texture2D>("Buttons/1Player");
            button2Player = Content.Load<Texture2D>("Buttons/2Player");

            buttonSpiral = Content.Load<Texture2D>("Buttons/spiral");

            buttonCircle = Content.Load<Texture2D>("Buttons/circle");

            buttonCTGrid = Content.Load<Texture2D>("ChooseTrack/grid");
            buttonCTGrid2 = Content.Load<Texture2D>("ChooseTrack/grid2");
            buttonCTGrid3 = Content.Load<Texture2D>("ChooseTrack/grid3");
            buttonCTBigDipper = Content.Load<Texture2D>("ChooseTrack/BigDipper2");
            buttonCTClover = Content.Load<Texture2D>("ChooseTrack/Clover2");
            buttonCTCorkscrew= Content.Load<Texture2D>("ChooseTrack/Corkscrew2");
            buttonCTLoopDeLoop= Content.Load<Texture2D>("ChooseTrack/LoopDeLoop2");
            buttonCTMrWabbly= Content.Load<Texture2D>("ChooseTrack/MrWabbly2");
            buttonCTSerpentine= Content.Load<Texture2D>("ChooseTrack/Serpentine2");
            buttonCTSwirly= Content.Load<Texture2D>("ChooseTrack/Swirly2");
            buttonCTTripleRipple= Content.Load<Texture2D>("ChooseTrack/TrippleRipple2");
            buttonCTRacingheart= Content.Load<Texture2D>("ChooseTrack/Racingheart2");

            // Filled in the same order as mapNames and the track menu.
            mapImages[0] = buttonCTMrWabbly;
            mapImages[1] = buttonCTLoopDeLoop;
            mapImages[2] = buttonCTClover;
            mapImages[3] = buttonCTSwirly;
            mapImages[4] = buttonCTSerpentine;
            mapImages[5] = buttonCTBigDipper;
            mapImages[6] = buttonCTTripleRipple;
            mapImages[7] = buttonCTCorkscrew;
            mapImages[8] = buttonCTRacingheart;
            
            controller = Content.Load<Texture2D>("Buttons/controller");

            buttonCTBackground = Content.Load<Texture2D>("ChooseTrack/Page_Background2");
            buttonCTLeft = Content.Load<Texture2D>("ChooseTrack/ButtonsPortraitArrowLeft");
            buttonCTRight = Content.Load<Texture2D>("ChooseTrack/ButtonsPortraitArrowRight");

            buttonCABackground = Content.Load<Texture2D>("ChooseAddon/Page_Background2");
            buttonCABackground2Player = Content.Load<Texture2D>("ChooseAddon/Page_Background2player");

            buttonCABunnyEars= Content.Load<Texture2D>("ChooseAddon/BunnyEars");

            buttonCACap= Content.Load<Texture2D>("ChooseAddon/Cap");

            buttonCADaisy= Content.Load<Texture2D>("ChooseAddon/Daisy");

            buttonCADevil= Content.Load<Texture2D>("ChooseAddon/Devil");

            buttonCAHotRod= Content.Load<Texture2D>("ChooseAddon/Hotrod");

            buttonCAPlain= Content.Load<Texture2D>("ChooseAddon/PlainCube");

            buttonCASharkFin= Content.Load<Texture2D>("ChooseAddon/SharkFin");

            buttonCASki= Content.Load<Texture2D>("ChooseAddon/Ski");

            buttonCASunglasses= Content.Load<Texture2D>("ChooseAddon/Sunglasses");

            buttonCAXwing= Content.Load<Texture2D>("ChooseAddon/XWing");


            buttonCOBackground= Content.Load<Texture2D>("ChooseOpponent/PAGE_background");

            buttonCOArchibald= Content.Load<Texture2D>("ChooseOpponent/ArchibaldWinterbottom");

            buttonCOClemenceCrazycoots= Content.Load<Texture2D>("ChooseOpponent/ClemenceCrazycoots");

            buttonCOLanceSkidmarks= Content.Load<Texture2D>("ChooseOpponent/LanceSkidmarks");

            buttonCORichardNose= Content.Load<Texture2D>("ChooseOpponent/RichardNose");

            buttonCOBouncer= Content.Load<Texture2D>("ChooseOpponent/Bouncer");

            simpleCube = new InstancedModel(Content.Load<Model>("models/Cube_Simple_Hat"));
            simpleCube2 = new InstancedModel(Content.Load<Model>("models/Cube_Simple_Flag"));
            // Each instanced model is initialised with the graphics device here, before DrawCrowd
            // draws it.
            simpleCube.Initialize(GraphicsDevice);
            simpleCube2.Initialize(GraphicsDevice);
            blockRed = new InstancedModel(Content.Load<Model>("models/RedBlock01"));
            blockGreen = new InstancedModel(Content.Load<Model>("models/GreenBlock01"));
            blockBlue = new InstancedModel(Content.Load<Model>("models/BlueBlock01"));
            blockYellow = new InstancedModel(Content.Load<Model>("models/YellowBlock01"));
            blockRed.Initialize(GraphicsDevice);
            blockGreen.Initialize(GraphicsDevice);
            blockBlue.Initialize(GraphicsDevice);
            blockYellow.Initialize(GraphicsDevice);

            aspectRatio = (float)graphics.GraphicsDevice.Viewport.Width /
                (float)graphics.GraphicsDevice.Viewport.Height;

            debugTextHeight = new Vector2(0, hudFont.LineSpacing + 5);

            // The crowd is loaded once here; its arrays are shrunk to size at the end of
            // LoadCrowd.
            LoadCrowd();
            Level.LoadData(this.Content.ServiceProvider);

            // Set last, after every asset above has loaded.
            contentLoaded = true;
        }
        #endregion
    }
}
