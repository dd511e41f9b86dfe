/*
 * Checks the player's save and the settings file. SaveGame writes Bounce/SaveGame8.xml through the
 * save device, and DoLoad and DoMerge read it back into Level.saveGame. Score tables are checked
 * directly on fresh tables. Most tests that replace Level.saveGame keep the old one and restore it
 * in finally, since every test shares the one game.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace rock_a_block.Tests
{
    [Collection("game")]
    public class SaveAndScoreTests
    {
        GameFixture f;
        public SaveAndScoreTests(GameFixture fixture) { f = fixture; }

        /// <summary>
        /// The path starts at the fixture's DataFolder because the fixture points XDG_DATA_HOME
        /// there, and the save device's folder lies under the local application data folder that
        /// variable sets on Linux.
        /// </summary>
        string SaveFile { get { return Path.Combine(f.DataFolder, "Bounce", "SaveGame8.xml"); } }

        [Fact]
        public void SaveGameIsWrittenThroughTheSaveDeviceAndLoadedBack()
        {
            SaveGame keep = Level.saveGame;
            try
            {
                Assert.True(PlatformerGame.deviceSelected);
                SaveGame before = new SaveGame();
                before.mapsLocked[5] = false;
                before.beaten[2] = 6;
                before.lastName = "Ada";
                before.DoSave();
                Assert.True(File.Exists(SaveFile));
                // DoLoad puts a new object read from the file into Level.saveGame, so the values
                // are checked there and not on before.
                SaveGame.DoLoad();
                Assert.NotSame(before, Level.saveGame);
                Assert.False(Level.saveGame.mapsLocked[5]);
                Assert.Equal(6, Level.saveGame.beaten[2]);
                Assert.Equal("Ada", Level.saveGame.lastName);
            }
            finally
            {
                Level.saveGame = keep;
            }
        }

        [Fact]
        public void MissingOrDamagedSaveLoadsAFreshGame()
        {
            SaveGame keep = Level.saveGame;
            try
            {
                Level.saveGame.DoSave();
                // A cut-off XML document makes a damaged save; DoLoad then gives a fresh SaveGame
                // with firstGame set and track 2 locked, instead of failing.
                File.WriteAllText(SaveFile, "<SaveGame><beaten>");
                SaveGame.DoLoad();
                Assert.True(Level.saveGame.firstGame);
                Assert.True(Level.saveGame.mapsLocked[1]);
                // With the file gone, DoLoad again gives a fresh save and undoes the unlock just
                // made in memory.
                File.Delete(SaveFile);
                Level.saveGame.mapsLocked[1] = false;
                SaveGame.DoLoad();
                Assert.True(Level.saveGame.mapsLocked[1]);
            }
            finally
            {
                Level.saveGame = keep;
            }
        }

        [Fact]
        public void RacesAndUnlocksWriteTheSave()
        {
            f.ToMainMenu();
            // The file is deleted first, so its presence one frame after forceSave proves that
            // frame wrote it.
            if (File.Exists(SaveFile))
                File.Delete(SaveFile);
            Level.forceSave = true;
            f.Frame();
            Assert.True(File.Exists(SaveFile));
        }

        [Fact]
        public void MergeKeepsWhatEitherSaveUnlockedAndTheBetterScores()
        {
            SaveGame keep = Level.saveGame;
            try
            {
                // The file and the in-memory save each unlock something the other does not, so the
                // merge has to keep both.
                SaveGame saved = new SaveGame();
                saved.mapsLocked[3] = false;
                saved.beaten[0] = 1;
                saved.firstGame = false;
                saved.ScoreTables[0].Add(new ScoreItem("Fast", 150000, false));
                saved.ScoreTables[1].items[0] = new ScoreItem("Slow", 185000, false);
                saved.ScoreTables[9].Add(new ScoreItem("Runner", 99, true));
                saved.DoSave();

                SaveGame current = new SaveGame();
                current.opponentsLocked[4] = false;
                // beaten[0] is 1 on disk and 2 in memory, and the merge gives 3.
                current.beaten[0] = 2;
                Level.saveGame = current;
                SaveGame.DoMerge();

                Assert.False(current.mapsLocked[3]);
                Assert.False(current.opponentsLocked[4]);
                Assert.True(current.mapsLocked[4]);
                Assert.Equal(3, current.beaten[0]);
                Assert.True(current.firstGame == false);
                // Score tables merge by rank: "Fast" tops table 0, "Slow" in place of table 1's
                // best is dropped, and "Runner" tops run table 9.
                Assert.Equal("Fast", current.ScoreTables[0].items[0].name);
                Assert.DoesNotContain(current.ScoreTables[1].items, i => i.name == "Slow");
                Assert.Equal("Runner", current.ScoreTables[9].items[0].name);
                Assert.Equal("save game", PlatformerGame.popup.str);
            }
            finally
            {
                Level.saveGame = keep;
            }
        }

        [Fact]
        public void BuyingTheGameMergesTheTrialSaveAndDropsTheBuyItem()
        {
            f.ToMainMenu();
            // The file unlocks add-on 6 while the game runs on a fresh save; leaving trial mode
            // for one frame must merge that file in.
            SaveGame saved = new SaveGame();
            saved.addOnsLocked[6] = false;
            saved.DoSave();
            Level.saveGame = new SaveGame();
            try
            {
                Guide.IsTrialMode = false;
                f.Frame();
                Assert.False(Level.saveGame.addOnsLocked[6]);
                f.ToMainMenu();
                // With the buy item gone, four S presses land on the fifth main item, quit.
                f.Press(Keys.S, Keys.S, Keys.S, Keys.S, Keys.Space);
                Assert.Equal("quit", PlatformerGame.mainMenu.pressed);
            }
            finally
            {
                // Choosing quit starts the quit timer, so the timer, the menu and trial mode are
                // all put back for the tests that follow.
                f.Game.quitTimer = 0;
                PlatformerGame.mainMenu.Active = PlatformerGame.mainMenu;
                PlatformerGame.mainMenu.pressed = "";
                Guide.IsTrialMode = true;
                PlatformerGame.wasTrial = true;
            }
        }

        [Fact]
        public void ScoreTablesKeepTheBestFirstAndTakeOnlyStrictlyBetterEntries()
        {
            ScoreTable times = new SaveGame().ScoreTables[0];
            // TopScore takes only a time strictly below the last entry. Since 999999 is refused
            // and 999998 taken, a fresh table's last time is 999999.
            Assert.False(times.TopScore(999999));
            Assert.True(times.TopScore(999998));
            Assert.True(times.Add(new ScoreItem("Quick", 100000, false)));
            Assert.Equal("Quick", times.items[0].name);
            // A time equal to the 13th and last entry is refused both by Add and by TopScore.
            Assert.False(times.Add(new ScoreItem("Tie", times.items[12].timeMS, false)));
            Assert.False(times.TopScore(times.items[12].timeMS));
            for (int i = 1; i < 13; i++)
                Assert.True(times.items[i - 1].timeMS <= times.items[i].timeMS);

            ScoreTable runs = new SaveGame().ScoreTables[9];
            // Table 9 ranks the other way, larger values first: 1 does not get in and 50 goes to
            // the top.
            Assert.False(runs.TopScore(1));
            Assert.True(runs.Add(new ScoreItem("Long", 50, true)));
            Assert.Equal("Long", runs.items[0].name);
            for (int i = 1; i < 13; i++)
                Assert.True(runs.items[i - 1].timeMS >= runs.items[i].timeMS);

            Assert.True(times.Add(new ScoreItem("A\u00e9b", 1000, false)));
            // The é in the name is stored as '-'.
            Assert.Equal("A-b", times.items[0].name);
        }

        [Fact]
        public void SettingsFileIsWrittenAndReadBackAndADamagedOneGivesDefaults()
        {
            // SaveData reads and writes setup.xml in the current directory, so the test moves into
            // its own folder and moves back in finally.
            string dir = Path.Combine(f.DataFolder, "settings");
            Directory.CreateDirectory(dir);
            string old = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(dir);
            try
            {
                SaveData data = new SaveData();
                data.musicVolume = 0.25f;
                data.currentmap = 3;
                data.names[7] = "Zed";
                data.DoSave();
                SaveData read = SaveData.DoLoad();
                Assert.Equal(0.25f, read.musicVolume);
                Assert.Equal(3, read.currentmap);
                Assert.Equal("Zed", read.names[7]);
                File.WriteAllText("setup.xml", "not xml");
                // A setup.xml that is not XML loads the defaults, where currentmap is 8.
                Assert.Equal(8, SaveData.DoLoad().currentmap);
            }
            finally
            {
                Directory.SetCurrentDirectory(old);
            }
        }
    }
}
