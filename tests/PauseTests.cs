using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Aqualibrium.Tests
{
    public class PauseTests
    {
        private static string EngineState(GameMain game)
        {
            return Harness.Get<object>(game.gameEngine, "state").ToString();
        }

        [Fact]
        public void PauseResumesRestartsAndQuitsToTheMenu()
        {
            Harness.NewDataHome();
            using (GameMain game = Harness.StartToMenu())
            {
                game.gameEngine.LevelSet = game.LevelSets[0];
                game.gameEngine.Difficulty = GameMain.Difficulty.Easy;
                game.gameState.SetState(GameState.GameEngine);
                Harness.RunUntil(game, () => game.gameState.GetState() == GameState.GameEngine);
                Harness.Walk(game, Keys.Up, 16, 30);

                Harness.Tap(game, Keys.Escape);
                Assert.Equal("Paused", EngineState(game));
                Harness.Tap(game, Keys.Enter);
                Assert.Equal("Normal", EngineState(game));

                Harness.Tap(game, Keys.Escape);
                Harness.Tap(game, Keys.Down);
                Harness.Tap(game, Keys.Enter);
                Assert.Equal("Normal", EngineState(game));
                Assert.Equal(41 * 24, game.gameEngine.Player.Y);

                Harness.Tap(game, Keys.Escape);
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
                game.gameEngine.LevelSet = game.LevelSets[0];
                game.gameEngine.Difficulty = GameMain.Difficulty.Hard;
                game.gameState.SetState(GameState.GameEngine);
                Harness.RunUntil(game, () => game.gameState.GetState() == GameState.GameEngine);
                Harness.Hold(game, Keys.RightShift, () => EngineState(game) != "Normal", 60 * 60);
                Assert.Equal("TimeUp", EngineState(game));
            }
        }
    }
}
