/*
 * Drives the game through the harness to check level progress. One test marks every level of each
 * difficulty complete in turn and checks when the all-difficulties award unlocks. The other plays
 * the first Hard level with key input, then checks the saved record, which levels unlock, and that
 * choosing the sixth level starts a purchase the unpaid store leaves unfinished. Both start from a
 * fresh data home, so no earlier save changes the outcome.
 */
using System.IO;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Aqualibrium.Tests
{
    public class LevelTests
    {
        [Fact]
        public void TheAllDifficultiesAwardNeedsEveryLevelOfAllThree()
        {
            Harness.NewDataHome();
            using (GameMain game = Harness.StartToPressStart())
            {
                // The array is indexed by the difficulty cast to int, as the Hard lookup in the
                // other test does; the loop below walks indices 0, 1 and 2.
                PlayerManager.PlayerDifficulty[] difficulties = game.playerManager.GetPlayerSetFromLevelSet(game.LevelSets[0]).difficulties;
                for (int k = 0; k < 3; k++)
                {
                    foreach (PlayerManager.PlayerLevel level in difficulties[k].levels)
                        level.state = PlayerManager.PlayerLevelState.Complete;
                    // Medals are recomputed only on this call, so the award flag is read after it.
                    // Earlier difficulties stay complete across iterations, so the flag must stay
                    // locked for k = 0 and 1 and unlock only at k = 2, when all three are done.
                    game.gameEngine.RecalculateMedals();
                    Assert.Equal(k == 2, game.playerManager.Data.completeGameAllDifficulties.unlocked);
                }
            }
        }

        /// <summary>From the main menu, through the set chooser, to the level chooser of a difficulty.</summary>
        private static void ChooseDifficulty(GameMain game, GameMain.Difficulty difficulty)
        {
            Harness.Choose(game, MenuScreen.MenuState.PlayGameChooseSet);
            // Down is tapped one time more than the difficulty's int value, because the top entry
            // of the set chooser opens the training set, as TutorialTests shows. For example,
            // Normal at index 1 takes two taps, as MenuTests does.
            for (int i = 0; i <= (int)difficulty; i++)
                Harness.Tap(game, Keys.Down);
            Harness.Choose(game, MenuScreen.MenuState.PlayGameChooseLevel);
        }

        [Fact]
        public void FinishingTheFirstLevelOnHardRecordsItUnlocksLevelsAndTheTrialStopsAtTheSixth()
        {
            string dataHome = Harness.NewDataHome();
            using (GameMain game = Harness.StartToMenu())
            {
                ChooseDifficulty(game, GameMain.Difficulty.Hard);
                // Enter on the level chooser starts the first level, the one checked as levels[0]
                // below.
                Harness.Tap(game, Keys.Enter);
                Harness.RunUntil(game, () => game.gameState.GetState() == GameState.GameEngine);

                // Up the shaft and across to the stopper that holds the tap's pool, and pull it.
                Harness.Walk(game, Keys.Up, 16, 15);
                Harness.Walk(game, Keys.Right, 21, 15);
                Harness.Hold(game, Keys.Up, () => game.gameEngine.GetMapSquare(21, 14) == TileManager.MapItem.Blank);
                Harness.Walk(game, Keys.Down, 21, 15);
                Harness.Walk(game, Keys.Left, 16, 15);

                // The wait is capped at 60 * 120, and the state reached when it ends must be
                // LevelComplete rather than another end state.
                Harness.Hold(game, Keys.RightShift, () => Harness.EngineState(game) != "Normal", 60 * 120);
                Assert.Equal("LevelComplete", Harness.EngineState(game));
                // The save runs in the background, so waiting for the storage manager keeps the
                // file read below from seeing an unfinished write.
                Harness.RunUntil(game, () => !game.storageManager.IsBusy);

                PlayerManager.PlayerLevel[] levels = game.playerManager.GetPlayerSetFromLevelSet(game.LevelSets[0]).difficulties[(int)GameMain.Difficulty.Hard].levels;
                Assert.Equal(PlayerManager.PlayerLevelState.Complete, levels[0].state);
                Assert.True(levels[0].score > 0);
                // Finishing index 0 on Hard must open the levels up to index 5, the sixth, while
                // index 6 stays Locked. That is the trial cut-off named in the test.
                Assert.NotEqual(PlayerManager.PlayerLevelState.Locked, levels[5].state);
                Assert.Equal(PlayerManager.PlayerLevelState.Locked, levels[6].state);
                Assert.True(game.playerManager.Data.completeFirstLevel.unlocked);
                Assert.Contains("<state>Complete</state>", File.ReadAllText(Path.Combine(Harness.SaveFolder(dataHome), "Player.xml")));

                // Back in the chooser, the sixth level asks to buy the game and the unpaid store keeps it locked.
                game.gameState.SetState(GameState.MainMenu);
                // Setting the state directly skips the end-of-level screens; the test waits for a
                // settled main menu before jumping to the chooser.
                Harness.RunUntil(game, () => game.gameState.GetState() == GameState.MainMenu && Harness.Settled(game));
                game.menuScreen.SetMenuState(MenuScreen.MenuState.PlayGameChooseLevel);
                // Selecting index 5 puts the cursor on the sixth level without walking the menus.
                game.menuScreen.SetLevel(5);
                Harness.Tap(game, Keys.Enter);
                // Right after the tap a purchase is already under way, so Enter on that level
                // starts a purchase instead of a game. After the purchase ends and a short further
                // run, the game must still be on the level chooser.
                Assert.True(game.purchaseManager.InProgress);
                Harness.RunUntil(game, () => !game.purchaseManager.InProgress);
                Harness.Run(game, 10);
                Assert.Equal(GameState.MainMenu, game.gameState.GetState());
                Assert.Equal(MenuScreen.MenuState.PlayGameChooseLevel, Harness.MenuState(game));
            }
        }
    }
}
