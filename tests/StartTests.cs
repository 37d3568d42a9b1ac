/*
 * Checks a first start on an empty data home. The back buffer is 960 by 544, the game reaches the
 * main menu with 40 levels in the first set and one training level, and music plays. After
 * disposal, the player save and a Normal file for the set exist. A second test sends the menu to
 * SignedOut and expects it back at PreLoad.
 */
using System.IO;
using Microsoft.Xna.Framework.Media;
using Xunit;

namespace Aqualibrium.Tests
{
    public class StartTests
    {
        [Fact]
        public void FirstStartCreatesSavesAndReachesPressStart()
        {
            string dataHome = Harness.NewDataHome();
            using (GameMain game = Harness.StartToPressStart())
            {
                Assert.Equal(960, game.GraphicsDevice.PresentationParameters.BackBufferWidth);
                Assert.Equal(544, game.GraphicsDevice.PresentationParameters.BackBufferHeight);
                Assert.Equal(GameState.MainMenu, game.gameState.GetState());
                Assert.Equal(40, game.LevelSets[0].Length);
                Assert.Equal(1, game.trainingLevelSet.Length);

                game.audioManager.PlayTune(AudioManager.Tune.IntroMusic);
                Assert.NotNull(MediaPlayer.Queue.ActiveSong);
            }
            string saves = Harness.SaveFolder(dataHome);
            Assert.True(File.Exists(Path.Combine(saves, "Player.xml")));
            Assert.True(File.Exists(Path.Combine(saves, "_Velnolio-Orcna-Normal.xml")));
        }

        [Fact]
        public void SignedOutBoxReturnsToThePressStartScreen()
        {
            Harness.NewDataHome();
            using (GameMain game = Harness.StartToMenu())
            {
                game.menuScreen.SetMenuState(MenuScreen.MenuState.SignedOut);
                // The 60 caps the wait, so the box must return the menu to PreLoad within it.
                Harness.RunUntil(game, () => Harness.MenuState(game) == MenuScreen.MenuState.PreLoad, 60);
            }
        }
    }
}
