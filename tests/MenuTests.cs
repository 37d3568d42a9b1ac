/*
 * Exercises the menus through key taps and through fields of the menu screen that the harness
 * reads and writes by name. The tests cover wrap-around of the main list and the trial-only buy
 * entry, the level chooser's difficulty and its rotating stats page, and each submenu opening and
 * closing. They also cover the jump to the online table after a finished game, and a settings
 * toggle that must persist to a second start. Each test starts from a fresh data home.
 */
using System.IO;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Aqualibrium.Tests
{
    public class MenuTests
    {
        /// <summary>
        /// The field is named by a string, so renaming menuPosition in MenuScreen breaks these
        /// tests at run time, not at compile time.
        /// </summary>
        private static MenuScreen.MenuPosition Position(GameMain game)
        {
            return Harness.Get<MenuScreen.MenuPosition>(game.menuScreen, "menuPosition");
        }

        /// <summary>
        /// Waiting for both the MenuScreen state and Settled lets the next Set and Choose act on an
        /// idle main menu.
        /// </summary>
        private static void Back(GameMain game)
        {
            Harness.Tap(game, Keys.Escape);
            Harness.RunUntil(game, () => Harness.MenuState(game) == MenuScreen.MenuState.MenuScreen && Harness.Settled(game));
        }

        [Fact]
        public void MainMenuWrapsAndOffersTheFullGameOnlyInTrial()
        {
            Harness.NewDataHome();
            using (GameMain game = Harness.StartToMenu())
            {
                // Up and then Down must land on Credits and then PlayGame, so the list wraps
                // between its last and first entries.
                Harness.Tap(game, Keys.Up);
                Assert.Equal(MenuScreen.MenuPosition.Credits, Position(game));
                Harness.Tap(game, Keys.Down);
                Assert.Equal(MenuScreen.MenuPosition.PlayGame, Position(game));

                // In trial, Down from HintsAndTips reaches BuyFullGame.
                Harness.Set(game.menuScreen, "menuPosition", MenuScreen.MenuPosition.HintsAndTips);
                Harness.Tap(game, Keys.Down);
                Assert.Equal(MenuScreen.MenuPosition.BuyFullGame, Position(game));

                // Changing the player data alone is enough for the menu to skip the buy entry, so
                // the same step now lands on Credits, with no store round trip.
                game.playerManager.Data.purchased = PurchasedState.Yes;
                Harness.Set(game.menuScreen, "menuPosition", MenuScreen.MenuPosition.HintsAndTips);
                Harness.Tap(game, Keys.Down);
                Assert.Equal(MenuScreen.MenuPosition.Credits, Position(game));
            }
        }

        [Fact]
        public void LevelChooserOpensPerDifficultyAndShowsRecords()
        {
            Harness.NewDataHome();
            using (GameMain game = Harness.StartToMenu())
            {
                // Two Down taps from the top of the set chooser select Normal. Choosing the level
                // chooser must set both the engine's difficulty and its level set.
                Harness.Choose(game, MenuScreen.MenuState.PlayGameChooseSet);
                Harness.Tap(game, Keys.Down);
                Harness.Tap(game, Keys.Down);
                Harness.Choose(game, MenuScreen.MenuState.PlayGameChooseLevel);
                Assert.Equal(GameMain.Difficulty.Normal, game.gameEngine.Difficulty);
                Assert.Same(game.LevelSets[0], game.gameEngine.LevelSet);

                // statsDisplay cycles through 1, 2 and 3. After 301 runs it must have moved
                // exactly one page on, so page 3 becomes 3 % 3 + 1 = 1 and page 1 becomes 2.
                int page = Harness.Get<int>(game.menuScreen, "statsDisplay");
                Harness.Run(game, 301);
                Assert.Equal(page % 3 + 1, Harness.Get<int>(game.menuScreen, "statsDisplay"));
                // Tab on the level chooser opens the highscores screen for the level.
                Harness.Tap(game, Keys.Tab);
                Harness.RunUntil(game, () => Harness.MenuState(game) == MenuScreen.MenuState.LevelHighscores && Harness.Settled(game));
            }
        }

        [Fact]
        public void EveryMenuScreenOpensAndDraws()
        {
            Harness.NewDataHome();
            using (GameMain game = Harness.StartToMenu())
            {
                // Each submenu is reached by placing menuPosition and choosing. Back then restores
                // the main menu before the next one.
                Harness.Set(game.menuScreen, "menuPosition", MenuScreen.MenuPosition.Awardments);
                Harness.Choose(game, MenuScreen.MenuState.Awardments);
                Back(game);

                Harness.Set(game.menuScreen, "menuPosition", MenuScreen.MenuPosition.HighScores);
                Harness.Choose(game, MenuScreen.MenuState.Highscores);
                Harness.Tap(game, Keys.Right);
                Back(game);

                Harness.Set(game.menuScreen, "menuPosition", MenuScreen.MenuPosition.HintsAndTips);
                Harness.Choose(game, MenuScreen.MenuState.HintsAndTips);
                // hintScreen counts up and wraps at ten. Taps 1 through 9 give pages 1 through 9,
                // and the tenth tap gives 10 % 10 = 0.
                for (int page = 1; page <= 10; page++)
                {
                    Harness.Tap(game, Keys.Enter);
                    Assert.Equal(page % 10, Harness.Get<int>(game.menuScreen, "hintScreen"));
                }
                Back(game);

                Harness.Set(game.menuScreen, "menuPosition", MenuScreen.MenuPosition.Credits);
                Harness.Choose(game, MenuScreen.MenuState.Credits);
                // The credits scroll upward, so gamecompleteY must be smaller after 30 runs than
                // it was when the screen opened.
                int top = Harness.Get<int>(game.menuScreen, "gamecompleteY");
                Harness.Run(game, 30);
                Assert.True(Harness.Get<int>(game.menuScreen, "gamecompleteY") < top);
                Back(game);
            }
        }

        [Fact]
        public void AfterAGameTheOnlineTableOpensOnThePageOfTheNewScore()
        {
            Harness.NewDataHome();
            // The gamertag is set before the game starts and cleared in finally, so later tests in
            // the process start without it.
            System.Environment.SetEnvironmentVariable("SIGNED_IN_GAMERTAG", "Tester");
            try
            {
                using (GameMain game = Harness.StartToMenu())
                {
                    int highlight;
                    // Seven Easy scores of 1000 to 1006 go in first, so the new score of 10 falls
                    // below all of them. The table must then open at a later start index rather
                    // than 0.
                    for (int i = 0; i < 7; i++)
                        game.highscoreManager.AddScore(null, null, GameMain.Difficulty.Easy, null, "Other" + i, 0, 1000 + i, System.DateTime.UtcNow, 0, true, out highlight, out highlight, out highlight, out highlight);

                    Harness.Play(game, Harness.RockLevel(), GameMain.Difficulty.Easy);
                    // The score is set after the level starts and just before leaving, so this is
                    // the value the return to the menu records.
                    game.gameEngine.Score = 10;
                    game.gameState.SetState(GameState.MainMenu);
                    Harness.RunUntil(game, () => game.gameState.GetState() == GameState.MainMenu);

                    // Leaving the game must land on page 2 of the highscores with the display
                    // starting at entry 5, where the new score is shown.
                    Assert.Equal(MenuScreen.MenuState.Highscores, Harness.MenuState(game));
                    Assert.Equal(2, Harness.Get<int>(game.menuScreen, "statsDisplay"));
                    Assert.Equal(5, Harness.Get<int>(game.menuScreen, "highscoreDisplayStart"));
                }
            }
            finally
            {
                System.Environment.SetEnvironmentVariable("SIGNED_IN_GAMERTAG", null);
            }
        }

        [Fact]
        public void SettingsToggleIsSavedOnLeaving()
        {
            string dataHome = Harness.NewDataHome();
            bool before;
            using (GameMain game = Harness.StartToMenu())
            {
                // The current value is read first, so the test holds whatever the default is.
                before = game.playerManager.Data.gameoverHighscores;
                Harness.Set(game.menuScreen, "menuPosition", MenuScreen.MenuPosition.Settings);
                Harness.Choose(game, MenuScreen.MenuState.Settings);
                // Enter flips gameoverHighscores. Back leaves the screen, and the second start
                // must read the flipped value from disk.
                Harness.Tap(game, Keys.Enter);
                Back(game);
            }
            using (GameMain game = Harness.StartToPressStart())
            {
                Assert.Equal(!before, game.playerManager.Data.gameoverHighscores);
            }
        }
    }
}
