/*
 * Plays the training set, which the top entry of the set chooser opens, and checks that tutorial
 * boxes appear in order. The door hint appears and stays up, and the next hint waits until the
 * switch at (10, 40) is pressed and the tile at (21, 34) has dissolved.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Aqualibrium.Tests
{
    public class TutorialTests
    {
        /// <summary>
        /// Compares only the first line of the queued texts, and returns false when none are
        /// queued.
        /// </summary>
        private static bool Showing(GameMain game, string firstLine)
        {
            List<string> texts = Harness.Get<List<string>>(game.gameEngine, "tutorialTexts");
            return texts.Count > 0 && texts[0] == firstLine;
        }

        [Fact]
        public void TutorialBoxesWaitForTheFirstSwitchAndTheDissolvedTiles()
        {
            Harness.NewDataHome();
            using (GameMain game = Harness.StartToMenu())
            {
                Harness.Tap(game, Keys.Enter);
                Harness.RunUntil(game, () => Harness.MenuState(game) == MenuScreen.MenuState.PlayGameChooseSet && Harness.Settled(game));
                Harness.Tap(game, Keys.Enter);
                Harness.RunUntil(game, () => game.gameState.GetState() == GameState.GameEngine);
                Assert.Same(game.trainingLevelSet, game.gameEngine.LevelSet);

                Harness.RunUntil(game, () => Showing(game, "Doors can be"), 60 * 60);
                // Running 120 more and checking again shows the box stays up with no player
                // action.
                Harness.Run(game, 120);
                Assert.True(Showing(game, "Doors can be"));

                // The switch at (10,40) opens the door that lets the reservoir onto the dissolving tiles.
                Harness.Walk(game, Keys.Left, 11, 41);
                Harness.Walk(game, Keys.Up, 11, 40);
                // Left is held against the switch until its tile becomes ButtonRightOpen. After
                // the next hint appears, the tile at (21, 34) must be Blank.
                Harness.Hold(game, Keys.Left, () => game.gameEngine.GetMapSquare(10, 40) == TileManager.MapItem.ButtonRightOpen);
                Harness.RunUntil(game, () => Showing(game, "Only you can"), 60 * 60);
                Assert.Equal(TileManager.MapItem.Blank, game.gameEngine.GetMapSquare(21, 34));
            }
        }
    }
}
