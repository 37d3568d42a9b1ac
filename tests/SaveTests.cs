/*
 * Checks what the player save keeps across starts: a name typed on the console, an award missing
 * from an older Player.xml, statistics for each difficulty, and the fallback when the save folder
 * cannot be created. Name entry reads from Console.In, which ChooseName replaces with a
 * StringReader. Before a second start reads the files back, the tests wait for the storage manager
 * to finish.
 */
using System;
using System.IO;
using Xunit;

namespace Aqualibrium.Tests
{
    public class SaveTests
    {
        private static void ChooseName(GameMain game, string typed)
        {
            // The name is read from standard input, so the ChooseName state takes its line from
            // this string. The menu returns to MenuScreen once it has an answer, and the save is
            // then awaited.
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
                // With no input at all the read hits end of input and the name stays Tester. A
                // bare newline is an empty line, and it clears the name to null.
                ChooseName(game, "");
                Assert.Equal("Tester", game.playerManager.Data.name);
                ChooseName(game, "\n");
                Assert.Null(game.playerManager.Data.name);
            }
        }

        [Fact]
        public void AnAwardMissingFromAnOlderSaveKeepsItsDefault()
        {
            string dataHome = Harness.NewDataHome();
            // An empty start and dispose writes a default Player.xml for the test to edit.
            using (GameMain game = Harness.StartToPressStart())
            {
            }
            string player = Path.Combine(Harness.SaveFolder(dataHome), "Player.xml");
            string xml = File.ReadAllText(player);
            // The whole allGoldMedals element, tags included, is cut out. Loading must still fill
            // in a non-null default for it.
            int start = xml.IndexOf("<allGoldMedals>");
            int end = xml.IndexOf("</allGoldMedals>") + "</allGoldMedals>".Length;
            File.WriteAllText(player, xml.Remove(start, end - start));
            using (GameMain game = Harness.StartToPressStart())
            {
                Assert.NotNull(game.playerManager.Data.allGoldMedals);
            }
        }

        [Fact]
        public void NormalStatisticsSurviveARestart()
        {
            Harness.NewDataHome();
            using (GameMain game = Harness.StartToPressStart())
            {
                LevelSet set = game.LevelSets[0];
                // Each difficulty gets its own count, 1, 2 and 3, so a mix-up between difficulties
                // on load shows up as a wrong number.
                set.Statistics[(int)GameMain.Difficulty.Easy][0].attempts = 1;
                set.Statistics[(int)GameMain.Difficulty.Normal][0].attempts = 2;
                set.Statistics[(int)GameMain.Difficulty.Normal][0].success = 1;
                set.Statistics[(int)GameMain.Difficulty.Hard][0].attempts = 3;
                // Statistics are saved per difficulty, so all three calls are needed. The wait
                // lets the background writes finish before the game is disposed.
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
            // No folder can be created under /proc on Linux, so setting this before Start makes
            // the first load fail.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", "/proc/no-such-folder");
            using (GameMain game = Harness.Start())
            {
                Harness.RunUntil(game, () => game.menuScreen.storageLoadFailure);
                // After the failure and 60 further runs, the menu must still be on LoadData.
                Harness.Run(game, 60);
                Assert.Equal(MenuScreen.MenuState.LoadData, Harness.MenuState(game));

                // The storage box is answered and loading tries again, now with a folder that works.
                string dataHome = Harness.NewDataHome();
                Harness.RunUntil(game, () => Harness.MenuState(game) == MenuScreen.MenuState.PreLoad);
                // LevelSets must hold exactly one set after the failed load and the repeated one.
                Assert.Single(game.LevelSets);
                Assert.True(File.Exists(Path.Combine(Harness.SaveFolder(dataHome), "Player.xml")));
            }
        }
    }
}
