/*
 * Tests drive one shared running game through the fixture: start-up state, device settings, menu
 * navigation, locked items, a trial purchase and quitting. Each test except the device check
 * begins with f.ToMainMenu, because earlier tests may leave the shared menu elsewhere. f.Press
 * feeds key presses, and f.Until polls a condition up to a limit. The quit test resets the menu
 * afterwards so later tests still start from it.
 */
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Xunit;

namespace rock_a_block.Tests
{
    /// <summary>
    /// The "game" collection makes xUnit share the fixture across these classes and run them one
    /// after another, so global statics such as Level.state are not raced.
    /// </summary>
    [Collection("game")]
    public class StartAndMenuTests
    {
        GameFixture f;
        public StartAndMenuTests(GameFixture fixture) { f = fixture; }

        [Fact]
        public void StartPlaysTheSkippableVideosAndBringsInTheMenuWithAlternatingMusic()
        {
            Assert.True(f.VideoSeen);
            Assert.True(f.SkippedVideo);
            Assert.Equal("save game not loaded in trial game", f.StartPopup);
            Assert.NotNull(PlatformerGame.mainMenu);
            Assert.Equal(MenuType.MAIN, PlatformerGame.mainMenu.Active.menuType);
            int index = Level.musicIndex;
            // Waits for the track counter to advance once, then uses the old index's parity to
            // pick the song: old index 4 (even) expects Level.music, old index 5 (odd) expects
            // music2.
            Assert.True(f.Until(() => Level.musicIndex == index + 1, 20000));
            Assert.Same((index & 1) == 0 ? Level.music : Level.music2, MediaPlayer.Queue.ActiveSong);
        }

        [Fact]
        public void DeviceIsCreatedWithTheHandlersFourSamples()
        {
            Assert.Equal(4, f.Game.GraphicsDevice.PresentationParameters.MultiSampleCount);
        }

        [Fact]
        public void MenuMovesSelectsAndGoesBack()
        {
            f.ToMainMenu();
            Menu main = PlatformerGame.mainMenu;
            // Space on the first main item opens a scroller bound to the add-on lock array and
            // records the chosen label in pressed.
            f.Press(Keys.Space);
            Assert.Equal(MenuType.SCROLLER, main.Active.menuType);
            Assert.Same(Level.saveGame.addOnsLocked, main.Active.locked);
            Assert.Equal("one player race", main.pressed);
            // Back returns to the main menu and clears the recorded path.
            f.Press(Keys.Back);
            Assert.Same(main, main.Active);
            Assert.Equal("", main.pressed);
            // S moves the cursor down one item, so the second item is chosen.
            f.Press(Keys.S, Keys.Space);
            Assert.Equal(MenuType.SCROLLER, main.Active.menuType);
            Assert.Equal("one player championship", main.pressed);
            f.Press(Keys.Space);
            Assert.Equal(MenuType.NORMAL, main.Active.menuType);
            Assert.Same(Level.saveGame.leaguesLocked, main.Active.locked);
            f.ToMainMenu();
            // The third item opens the SCROLLER2 menu.
            f.Press(Keys.S, Keys.S, Keys.Space);
            Assert.Equal(MenuType.SCROLLER2, main.Active.menuType);
        }

        [Fact]
        public void LockedItemsCannotBeChosen()
        {
            f.ToMainMenu();
            Menu main = PlatformerGame.mainMenu;
            // Locks add-on 4 so the cursor can reach it while a choice there is ignored.
            Level.saveGame.addOnsLocked[4] = true;
            f.Press(Keys.Space);
            Menu addOns = main.Active;
            // Add-on 4 is the first locked one: the cursor reaches it, the choice is swallowed.
            f.Press(Keys.D, Keys.D, Keys.D, Keys.D, Keys.Space);
            Assert.Same(addOns, main.Active);
            Assert.Equal("one player race", main.pressed);
            // A steps back to add-on 3, whose choice appends its label to the path.
            f.Press(Keys.A, Keys.Space);
            Assert.Equal("one player raceSunglasses*", main.pressed);
        }

        [Fact]
        public void BuyItemInTrialReachesTheMarketplaceAndStaysUnpaid()
        {
            f.ToMainMenu();
            Assert.True(Guide.IsTrialMode);
            // The fifth item is the buy option; after two frames trial mode is unchanged and the
            // game is back on the main menu.
            f.Press(Keys.S, Keys.S, Keys.S, Keys.S, Keys.Space);
            f.Frame(2);
            Assert.True(Guide.IsTrialMode);
            Assert.Same(PlatformerGame.mainMenu, PlatformerGame.mainMenu.Active);
            Assert.Equal(LevelState.Menu, Level.state);
        }

        [Fact]
        public void QuitShowsTheQuitScreenForAboutFiveSecondsThenExits()
        {
            f.ToMainMenu();
            // Clears the flag so only an exit requested by this quit counts.
            f.ExitRequested = false;
            f.Press(Keys.S, Keys.S, Keys.S, Keys.S, Keys.S, Keys.Space);
            // The quit item starts quitTimer at 300, and a few frames may tick during the press,
            // hence the 290–300 range; it then counts down to 0 and requests exit.
            Assert.InRange(f.Game.quitTimer, 290, 300);
            Assert.True(f.Until(() => f.ExitRequested, 400));
            Assert.Equal(0, f.Game.quitTimer);
            // The exit was cancelled: leave the quit item so the other tests find a menu.
            PlatformerGame.mainMenu.Active = PlatformerGame.mainMenu;
            PlatformerGame.mainMenu.pressed = "";
        }
    }
}
