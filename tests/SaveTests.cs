using System;
using System.IO;
using Xunit;

namespace Aqualibrium.Tests
{
    public class SaveTests
    {
        private static void ChooseName(GameMain game, string typed)
        {
            Console.SetIn(new StringReader(typed));
            game.menuScreen.SetMenuState(MenuScreen.MenuState.ChooseName);
            Harness.RunUntil(game, () => Harness.MenuState(game) == MenuScreen.MenuState.MenuScreen);
            Harness.RunUntil(game, () => !game.storageManager.IsBusy);
        }

        [Fact]
        public void TypedNameIsSavedAndReadBackOnTheNextStart()
        {
            Harness.NewDataHome();
            using (GameMain game = Harness.StartToPressStart())
            {
                ChooseName(game, "Tester\n");
                Assert.Equal("Tester", game.playerManager.Data.name);
            }
            using (GameMain game = Harness.StartToPressStart())
            {
                Assert.Equal("Tester", game.playerManager.Data.name);
            }
        }

        [Fact]
        public void EmptyNameStoresNoNameAndEndOfInputKeepsTheOldOne()
        {
            Harness.NewDataHome();
            using (GameMain game = Harness.StartToPressStart())
            {
                ChooseName(game, "Tester\n");
                ChooseName(game, "");
                Assert.Equal("Tester", game.playerManager.Data.name);
                ChooseName(game, "\n");
                Assert.Null(game.playerManager.Data.name);
            }
        }

        [Fact]
        public void NormalStatisticsSurviveARestart()
        {
            Harness.NewDataHome();
            using (GameMain game = Harness.StartToPressStart())
            {
                LevelSet set = game.LevelSets[0];
                set.Statistics[(int)GameMain.Difficulty.Easy][0].attempts = 1;
                set.Statistics[(int)GameMain.Difficulty.Normal][0].attempts = 2;
                set.Statistics[(int)GameMain.Difficulty.Normal][0].success = 1;
                set.Statistics[(int)GameMain.Difficulty.Hard][0].attempts = 3;
                set.SaveLevelStatistics(GameMain.Difficulty.Easy);
                set.SaveLevelStatistics(GameMain.Difficulty.Normal);
                set.SaveLevelStatistics(GameMain.Difficulty.Hard);
                Harness.RunUntil(game, () => !game.storageManager.IsBusy);
            }
            using (GameMain game = Harness.StartToPressStart())
            {
                LevelSet set = game.LevelSets[0];
                Assert.Equal(1, set.Statistics[(int)GameMain.Difficulty.Easy][0].attempts);
                Assert.Equal(2, set.Statistics[(int)GameMain.Difficulty.Normal][0].attempts);
                Assert.Equal(1, set.Statistics[(int)GameMain.Difficulty.Normal][0].success);
                Assert.Equal(3, set.Statistics[(int)GameMain.Difficulty.Hard][0].attempts);
            }
        }

        [Fact]
        public void SaveFolderThatCannotBeCreatedTakesTheNoStoragePath()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", "/proc/no-such-folder");
            using (GameMain game = Harness.Start())
            {
                Harness.RunUntil(game, () => game.menuScreen.storageLoadFailure);
                Harness.Run(game, 60);
                Assert.Equal(MenuScreen.MenuState.LoadData, Harness.MenuState(game));
            }
        }
    }
}
