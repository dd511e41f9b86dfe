/*
 * Plays single races through the shared fixture. Each test reaches a race with menu keys, moves
 * the clock past the fly-in and countdown with SkipToRace, then drives or forces the outcome and
 * checks level state, winner, save flags and popups. Console input is replaced with a StringReader
 * wherever a name prompt may come, because the keyboard stub reads one line from standard input.
 * Some tests put back statics they change, such as Level.random and firstGame, since every test
 * runs in the same game.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace rock_a_block.Tests
{
    [Collection("game")]
    public class RaceTests
    {
        GameFixture f;
        public RaceTests(GameFixture fixture) { f = fixture; }

        [Fact]
        public void OnePlayerRaceFliesInCountsDownRacesAndEndsAtTheBuyScreen()
        {
            // "..." presses Space on the first add-on, track and rival; the level waits in Demo,
            // the state before the countdown, until SkipToRace moves the clock.
            f.StartRace("...");
            Assert.Equal(LevelState.Demo, Level.state);
            Assert.Equal(1, Level.saveData.currentmap);
            Assert.Equal(AddOns.SKIS, Level.p1AddOn);
            Assert.Equal(AIType.LANCE, Level.opponentMode);
            Assert.False(Level.saveData.twoPlayer);
            f.SkipToRace();
            Player player = GameFixture.CurrentLevel.Player, rival = GameFixture.CurrentLevel.Player2;
            // No key is held for these 150 frames, yet both racers must have moved past X 0.
            f.Frame(150);
            Assert.True(player.Position.X > 0);
            Assert.True(rival.Position.X > 0);
            // The win may ask for a name, which the keyboard stub reads as the one line this
            // reader holds.
            Console.SetIn(new StringReader("Tester\n"));
            // F ends the race at once with the player as winner.
            f.Press(Keys.F);
            Assert.Equal(LevelState.Winner, Level.state);
            Assert.Same(player, Level.whoWon);
            Assert.True(f.Until(() => Level.state == LevelState.Menu));
            Assert.True(PlatformerGame.mainMenu.buyNow);
            // In trial mode the finished race lands on the buy screen. Space does not leave it and
            // IsTrialMode stays true, because the Guide stub buys nothing; only Back closes it.
            f.Press(Keys.Space);
            Assert.True(PlatformerGame.mainMenu.buyNow);
            Assert.True(Guide.IsTrialMode);
            f.Press(Keys.Back);
            Assert.False(PlatformerGame.mainMenu.buyNow);
        }

        [Fact]
        public void WinningWithATopTimeAsksANameForBothTables()
        {
            f.StartRace("...");
            f.SkipToRace();
            Console.SetIn(new StringReader("Tester\n"));
            f.Frame(20);
            // BestRun is forced to 20 after 20 frames, so the win also qualifies for run table 9
            // and not only time table 0.
            GameFixture.CurrentLevel.Player.BestRun = 20;
            f.Press(Keys.F);
            Assert.True(f.Until(() => Level.state == LevelState.Menu));
            // Both tables and lastName get "Tester", the only line the reader holds, so one prompt
            // serves both tables.
            Assert.Equal("Tester", Level.saveGame.lastName);
            Assert.Contains(Level.saveGame.ScoreTables[0].items, i => i.name == "Tester");
            Assert.Contains(Level.saveGame.ScoreTables[9].items, i => i.name == "Tester");
        }
    

        [Fact]
        public void TwoPlayersPickAddOnsOnTheSharedGridAndRaceOnOneKeyboard()
        {
            f.ToMainMenu();
            Menu main = PlatformerGame.mainMenu;
            // Two S presses reach the third main item, two player, and Space opens the add-on grid
            // both players share.
            f.Press(Keys.S, Keys.S, Keys.Space);
            Menu grid = main.Active;
            // D and Space give player one the second add-on. The grid stays active and pressed
            // gains "Ears@" while it waits for player two.
            f.Press(Keys.D, Keys.Space);
            Assert.Same(grid, main.Active);
            Assert.Equal("two playerEars@", main.pressed);
            // Player two moves with the arrow keys and confirms with Enter, held for one frame and
            // released for two, the same timing as Press. The choice goes into pressed2 and the
            // menu moves on to the scroller.
            f.Press(Keys.Right, Keys.Right);
            f.Down.Add(Keys.Enter);
            f.Frame();
            f.Down.Clear();
            f.Frame(2);
            Assert.Equal("Cap@", main.pressed2);
            Assert.Equal(MenuType.SCROLLER, main.Active.menuType);
            f.Press(Keys.Space);
            f.Frame();
            Assert.True(Level.saveData.twoPlayer);
            Assert.Equal(AddOns.EARS, Level.p1AddOn);
            Assert.Equal(AddOns.CAP, Level.p2AddOn);
            f.SkipToRace();
            Player p2 = GameFixture.CurrentLevel.Player2;
            // Down held for 12 frames is player two's input on the shared keyboard; p2 must then
            // have moved.
            f.Down.Add(Keys.Down);
            f.Frame(12);
            f.Down.Clear();
            f.Frame(60);
            Assert.True(p2.Position.X > 0);
            f.Press(Keys.F);
            f.Frame(100);
            Assert.Equal(LevelState.Winner, Level.state);
            // In a two-player race one Space in the Winner state goes straight back to the menu.
            f.Press(Keys.Space);
            Assert.Equal(LevelState.Menu, Level.state);
        }

        [Fact]
        public void PauseShowsTheControlsResumesAndQuitsToTheMenu()
        {
            f.StartRace("...");
            f.SkipToRace();
            // shownPause is cleared so that this pause counts as the first one and must set it
            // again.
            Level.saveGame.shownPause = false;
            // a key tap lasts some frames
            f.Down.Add(Keys.P);
            f.Frame(4);
            f.Down.Clear();
            f.Frame(2);
            Assert.True(PlatformerGame.paused);
            Assert.True(Level.saveGame.shownPause);
            // X is read once paused; the same X after 30 frames shows the race is frozen.
            float x = GameFixture.CurrentLevel.Player.Position.X;
            f.Frame(30);
            Assert.Equal(x, GameFixture.CurrentLevel.Player.Position.X);
            f.Press(Keys.Space);
            Assert.False(PlatformerGame.paused);
            f.Frame(12);
            // A second pause, then Escape from it, quits to the menu and also clears paused.
            f.Press(Keys.P, Keys.Escape);
            Assert.Equal(LevelState.Menu, Level.state);
            Assert.False(PlatformerGame.paused);
        }

        [Fact]
        public void FirstGameHintStopsTheGameUntilResumed()
        {
            f.StartRace("...");
            // StartRace has just cleared firstGame, so it is set here, with tutorial at 0, for the
            // first hint to appear.
            Level.saveGame.firstGame = true;
            Level.tutorial = 0;
            // 5100 ms takes the clock past the fly-in, where the rotate hint opens; popUpPaused
            // must follow within 100 frames.
            PlatformerGame.TotalMilliseconds += 5100;
            f.Frame();
            Assert.True(PlatformerGame.popup.active);
            Assert.Equal("to rotate your block", PlatformerGame.popup.str2);
            Assert.True(f.Until(() => PlatformerGame.popUpPaused, 100));
            Assert.True(PlatformerGame.paused);
            f.Press(Keys.Space);
            Assert.False(PlatformerGame.paused);
            Assert.False(PlatformerGame.popUpPaused);
            // firstGame is put back so the tests that follow are not stopped by hints.
            Level.saveGame.firstGame = false;
        }

        [Fact]
        public void SkisGiveAFasterBounceAfterAStalledMistake()
        {
            // Stall starts a race with the add-on the keys choose and returns the player's ticks
            // when the first mistake appears, failing after 2000 frames without one. ">..." moves
            // right once, which picks Ears.
            int Stall(string addOn)
            {
                f.StartRace(addOn);
                f.SkipToRace();
                Player player = GameFixture.CurrentLevel.Player;
                Assert.True(f.Until(() => player.mistakes > 0, 2000));
                return player.ticks;
            }
            int skis = Stall("...");
            int plain = Stall(">...");
            Assert.Equal(AddOns.EARS, Level.p1AddOn);
            Assert.True(skis < plain, skis + " ticks with Skis, " + plain + " without");
        }
    

        [Fact]
        public void FinishingFirstUnlocksTheNextTrackAndMarksTheRivalBeaten()
        {
            // Track 2 is locked and no rival is marked beaten, so both changes must come from this
            // win.
            Level.saveGame.mapsLocked[1] = true;
            Level.saveGame.beaten[0] = 0;
            f.StartRace("...");
            f.SkipToRace();
            Player player = GameFixture.CurrentLevel.Player;
            // The player is placed at X 64 * (blockCount - 1), which makes the very next frame end
            // the race with a win.
            player.Position = new Microsoft.Xna.Framework.Vector2(64f * (Level.blockCount - 1), player.Position.Y);
            f.Frame();
            Assert.Equal(LevelState.Winner, Level.state);
            Assert.Same(player, Level.whoWon);
            Assert.False(Level.saveGame.mapsLocked[1]);
            // beaten[0] is a bit mask with one bit per AIType, so beating LANCE sets bit
            // (int)AIType.LANCE.
            Assert.Equal(1 << (int)AIType.LANCE, Level.saveGame.beaten[0]);
            Assert.Equal("a new track", PlatformerGame.popup.str2);
            Assert.True(Level.forceSave);
            // ToMainMenu leaves the Winner state so the next test starts from the menu.
            f.ToMainMenu();
        }

        class CountingRandom : System.Random
        {
            public int Rolls;
            /// <summary>
            /// Only calls with maxValue 100 count as rolls. Each call returns maxValue - 1, for
            /// example 99 for Next(100).
            /// </summary>
            public override int Next(int maxValue) { if (maxValue == 100) Rolls++; return maxValue - 1; }
        }

        [Fact]
        public void RivalTakesItsStartLineChanceOnceARace()
        {
            // Track 3 is opened so that ".>>.." reaches it: Space on the add-on, right twice, then
            // Space on the track and on the rival.
            Level.saveGame.mapsLocked[1] = Level.saveGame.mapsLocked[2] = false;
            f.StartRace(".>>..");
            Assert.Equal(3, Level.saveData.currentmap);
            // Level.random is shared by all tests, so the seeded one is kept and put back in
            // finally even when a check fails.
            System.Random seeded = Level.random;
            CountingRandom counting = new CountingRandom();
            Level.random = counting;
            try
            {
                f.SkipToRace();
                Player rival = GameFixture.CurrentLevel.Player2;
                Assert.True(f.Until(() => rival.Position.X > 0, 600));
                // Exactly one 100-sided roll by the time the rival first moves means the
                // start-line chance is taken once, not once per frame.
                Assert.Equal(1, counting.Rolls);
            }
            finally
            {
                Level.random = seeded;
            }
        }

        [Fact]
        public void EachRivalHasItsOwnCharacterAndModel()
        {
            string[] names = { "lance skidmarks@", "archibald winter bottom@", "clemence crazycoots@", "bouncer@", "richard nose@" };
            AIType[] modes = { AIType.LANCE, AIType.ARCHIE, AIType.CRAZY, AIType.BOUNCER, AIType.RICHARD };
            Microsoft.Xna.Framework.Graphics.Model[] models = { Level.addOnHotRodBlue, Level.addOnTopHat, Level.addOnCrazyHat, Level.addOnArms, Level.addOnMoustache };
            for (int i = 0; i < 5; i++)
            {
                // Each name must set both the rival's AIType and the model it wears.
                Level.SetOpponent(names[i]);
                Assert.Equal(modes[i], Level.opponentMode);
                Assert.Same(models[i], Level.opponentModel);
            }
            // A name that is not in the list falls back to RICHARD.
            Level.SetOpponent("nobody");
            Assert.Equal(AIType.RICHARD, Level.opponentMode);
        }
    }
}
