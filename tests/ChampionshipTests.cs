/*
 * Plays championships through the real menus with the shared game fixture. Each test sets the
 * league and add-on locks it needs, picks a league with key presses, then wins rounds at once with
 * F. It checks the round counter, the order of tracks, the points, and the unlocks and popups that
 * follow the last round.
 */
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace rock_a_block.Tests
{
    /// <summary>
    /// Joining the "game" collection gives every test class the same GameFixture, so all tests
    /// share one running game and its static state, and run one after another.
    /// </summary>
    [Collection("game")]
    public class ChampionshipTests
    {
        GameFixture f;
        public ChampionshipTests(GameFixture fixture) { f = fixture; }

        /// <summary>
        /// Each round is won at once with F, then the points table is left with Space.
        /// </summary>
        void WinRound()
        {
            f.SkipToRace();
            f.Press(Keys.F);
            // Until gives up after 3000 frames, so a round that never reaches the league table
            // fails here instead of hanging.
            Assert.True(f.Until(() => Level.state == LevelState.ShowLeague));
            f.Press(Keys.Space);
        }

        [Fact]
        public void BronzeChampionshipRunsNineRoundsOverThreeTracksAndUnlocksSilver()
        {
            // With silver locked, StartRace(".v.", 1) goes down to the second main item and
            // presses Space, Space on the first add-on, down to the second league, then Space. The
            // locked league leaves a NORMAL menu with pressed ending at the add-on's text.
            Level.saveGame.leaguesLocked[1] = true;
            // silver is locked: it cannot be chosen
            f.StartRace(".v.", 1);
            Assert.Equal(MenuType.NORMAL, PlatformerGame.mainMenu.Active.menuType);
            Assert.Equal("one player championshipSkis*", PlatformerGame.mainMenu.pressed);
            // The second attempt presses Space on the first add-on and on the first league, which
            // starts a bronze championship.
            f.StartRace("..", 1);
            Assert.True(Level.saveData.championship);
            Assert.Equal("bronze", PlatformerGame.champType);
            int[] maps = new int[9];
            // The track is read before each win, so maps holds the tracks of rounds 0 to 8; the
            // expected 1, 2, 3 repeated three times means three tracks taken in turn.
            for (int round = 0; round < 9; round++)
            {
                maps[round] = Level.saveData.currentmap;
                Assert.Equal(round, Level.saveData.champRound);
                WinRound();
            }
            Assert.Equal(new[] { 1, 2, 3, 1, 2, 3, 1, 2, 3 }, maps);
            // 45 is nine won rounds at five points each.
            Assert.Equal(45, PlatformerGame.champs[3].total);
            Assert.False(Level.saveGame.leaguesLocked[1]);
            Assert.Equal("silver championship", PlatformerGame.popup.str2);
            Assert.Same(PlatformerGame.mainMenu, PlatformerGame.mainMenu.Active);
        }

        [Fact]
        public void GoldLeagueWonFirstUnlocksTheLastAddOn()
        {
            // Both leagues are opened so that ".vv.", Space on the add-on then down twice and
            // Space, reaches gold.
            Level.saveGame.leaguesLocked[1] = false;
            Level.saveGame.leaguesLocked[2] = false;
            Level.saveGame.addOnsLocked[8] = true;
            f.StartRace(".vv.", 1);
            Assert.Equal("gold", PlatformerGame.champType);
            // the eight earlier rounds count as played
            Level.saveData.champRound = 8;
            // With champRound at 8, this win is the ninth and last round, which ends the gold
            // league.
            WinRound();
            Assert.False(Level.saveGame.addOnsLocked[8]);
            Assert.Equal("a new add on", PlatformerGame.popup.str2);
            // the final table stays over the menu's bring-on, and the round with it
            Assert.True(PlatformerGame.drawLeagueExtra > 0);
            Assert.Equal(8, Level.saveData.champRound);
            // champRound returns to 0 only one frame after drawLeagueExtra reaches 0, so the extra
            // Frame is needed before the last check.
            Assert.True(f.Until(() => PlatformerGame.drawLeagueExtra == 0));
            f.Frame();
            Assert.Equal(0, Level.saveData.champRound);
        }
    }
}
