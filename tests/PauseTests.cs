/*
 * Starts the first level of the first set straight from the menu by setting the engine's set and
 * difficulty and switching state. It then checks the pause menu's resume, restart and quit, and
 * the Hard time limit. The pause entries are reached with Up and Down after Escape and confirmed
 * with Enter.
 */
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Aqualibrium.Tests
{
    public class PauseTests
    {
        private static void PlayFirstLevel(GameMain game, GameMain.Difficulty difficulty)
        {
            game.gameEngine.LevelSet = game.LevelSets[0];
            game.gameEngine.Difficulty = difficulty;
            game.gameState.SetState(GameState.GameEngine);
            Harness.RunUntil(game, () => game.gameState.GetState() == GameState.GameEngine);
        }

        [Fact]
        public void PauseResumesRestartsAndQuitsToTheMenu()
        {
            Harness.NewDataHome();
            using (GameMain game = Harness.StartToMenu())
            {
                PlayFirstLevel(game, GameMain.Difficulty.Easy);
                // The player moves first so that the restart has a position to undo.
                Harness.Walk(game, Keys.Up, 16, 30);

                Harness.Tap(game, Keys.Escape);
                Assert.Equal("Paused", Harness.EngineState(game));
                Harness.Tap(game, Keys.Enter);
                Assert.Equal("Normal", Harness.EngineState(game));

                Harness.Tap(game, Keys.Escape);
                // Down then Enter restarts: the state returns to Normal and Y is back at 41 * 24 =
                // 984.
                Harness.Tap(game, Keys.Down);
                Harness.Tap(game, Keys.Enter);
                Assert.Equal("Normal", Harness.EngineState(game));
                Assert.Equal(41 * 24, game.gameEngine.Player.Y);

                Harness.Tap(game, Keys.Escape);
                // Up then Enter from the pause menu quits, and the game reaches the main menu.
                Harness.Tap(game, Keys.Up);
                Harness.Tap(game, Keys.Enter);
                Harness.RunUntil(game, () => game.gameState.GetState() == GameState.MainMenu);
            }
        }

        [Fact]
        public void RunningOutOfTimeEndsTheLevel()
        {
            Harness.NewDataHome();
            using (GameMain game = Harness.StartToMenu())
            {
                PlayFirstLevel(game, GameMain.Difficulty.Hard);
                // With only RightShift held, the Hard level must end in TimeUp within the 60 * 60
                // cap.
                Harness.Hold(game, Keys.RightShift, () => Harness.EngineState(game) != "Normal", 60 * 60);
                Assert.Equal("TimeUp", Harness.EngineState(game));
            }
        }
    }
}
