using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace rock_a_block.Tests
{
    /// <summary>
    /// One real game for all tests, stepped a frame at a time under the display (Xvfb in CI).
    /// Keys are handed to MonoGame's keyboard state in place of the window's events, and the save
    /// device's folder lies in a fresh temporary data folder.
    /// </summary>
    public class GameFixture : IDisposable
    {
        public PlatformerGame Game;
        public List<Keys> Down = new List<Keys>();
        public bool ExitRequested;
        public bool VideoSeen, SkippedVideo;
        public string StartPopup;
        public string DataFolder = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

        public GameFixture()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataFolder);
            // A name prompt no test answers takes its default text.
            Console.SetIn(new StringReader(""));
            Game = new PlatformerGame();
            Game.IsFixedTimeStep = false;
            Game.Exiting += (s, e) => { ExitRequested = true; e.Cancel = true; };
            typeof(Keyboard).GetMethod("SetKeys", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { Down });
            // Start-up: the logo and the intro play until Space skips each, then the menus come in.
            for (int i = 0; i < 2000 && !(PlatformerGame.mainMenu != null && Menu.status.statusMode == bringOnMode.Wait); i++)
            {
                Frame();
                if (PlatformerGame.videoPlayer != null && PlatformerGame.videoPlayer.State == MediaState.Playing)
                {
                    VideoSeen = true;
                    Press(Keys.Space);
                    SkippedVideo |= PlatformerGame.videoPlayer == null || PlatformerGame.videoPlayer.State != MediaState.Playing;
                }
                if (PlatformerGame.popup.active && StartPopup == null)
                    StartPopup = PlatformerGame.popup.str + " " + PlatformerGame.popup.str2;
            }
        }

        public static Level CurrentLevel
        {
            get { return (Level)typeof(PlatformerGame).GetField("level", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null); }
        }

        /// <summary>
        /// After a level built by a test alone, the menu runs with none, as it does at start-up.
        /// </summary>
        public void ForgetLevel()
        {
            typeof(PlatformerGame).GetField("level", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            Level.state = LevelState.Menu;
        }

        public void Frame(int count = 1)
        {
            for (int i = 0; i < count; i++)
                Game.RunOneFrame();
        }

        /// <summary>
        /// Each key is held for one frame and let go for two.
        /// </summary>
        public void Press(params Keys[] keys)
        {
            foreach (Keys key in keys)
            {
                Down.Add(key);
                Frame();
                Down.Clear();
                Frame(2);
            }
        }

        public bool Until(Func<bool> done, int maxFrames = 3000)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (done())
                    return true;
                Frame();
            }
            return done();
        }

        /// <summary>
        /// Leaves whatever runs for the main menu, as Escape does, and lets it settle.
        /// </summary>
        public void ToMainMenu()
        {
            Press(Keys.Escape);
            PlatformerGame.paused = false;
            PlatformerGame.popUpPaused = false;
            PlatformerGame.popup.active = false;
            Until(() => Menu.status.statusMode == bringOnMode.Wait);
            // A race that was won ends on its own and then opens the buy screen (trial).
            PlatformerGame.mainMenu.buyNow = false;
            Press(Keys.W, Keys.W, Keys.W, Keys.W, Keys.W, Keys.W);
        }

        /// <summary>
        /// From the main menu, item mainItem, then each key of keys: '.' Space, '>' right, 'v' down.
        /// </summary>
        public void StartRace(string keys, int mainItem = 0)
        {
            ToMainMenu();
            Level.saveGame.firstGame = false;
            for (int i = 0; i < mainItem; i++)
                Press(Keys.S);
            Press(Keys.Space);
            foreach (char c in keys)
                Press(c == '>' ? Keys.D : c == 'v' ? Keys.S : Keys.Space);
        }

        /// <summary>
        /// Moves the clock past the fly-in and the countdown.
        /// </summary>
        public void SkipToRace()
        {
            PlatformerGame.TotalMilliseconds += 6100;
            Until(() => Level.state == LevelState.CountDown);
            PlatformerGame.TotalMilliseconds += 3100;
            Until(() => Level.state == LevelState.Race);
        }

        public void Dispose()
        {
            Game.Dispose();
            try { Directory.Delete(DataFolder, true); } catch { }
        }
    }

    [CollectionDefinition("game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }
}
