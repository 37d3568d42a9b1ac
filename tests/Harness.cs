// Runs the real game in the test process: under Xvfb (.ci/run and the README's test command
// provide DISPLAY), one game at a time, with its own save folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using AqualibriumLevelData;
using Microsoft.Xna.Framework.Input;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Aqualibrium.Tests
{
    public static class Harness
    {
        public static string SaveFolder(string dataHome)
        {
            return Path.Combine(dataHome, "SavedGames", "Aqualibrium");
        }

        /// <summary>A fresh data home (so a fresh save folder) for the next game.</summary>
        public static string NewDataHome()
        {
            string dataHome = Path.Combine(Path.GetTempPath(), "aq-test-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
            return dataHome;
        }

        public static GameMain Start()
        {
            GameMain game = new GameMain();
            game.RunOneFrame();
            Keys().Clear();
            return game;
        }

        /// <summary>Starts a game and runs it to the press-start screen.</summary>
        public static GameMain StartToPressStart()
        {
            GameMain game = Start();
            RunUntil(game, () => MenuState(game) == MenuScreen.MenuState.PreLoad);
            return game;
        }

        /// <summary>Presses Enter on the press-start screen and waits for the main menu to fade in.</summary>
        public static GameMain StartToMenu()
        {
            GameMain game = StartToPressStart();
            Tap(game, Microsoft.Xna.Framework.Input.Keys.Enter);
            RunUntil(game, () => MenuState(game) == MenuScreen.MenuState.MenuScreen && Settled(game));
            return game;
        }

        public static bool Settled(GameMain game)
        {
            return Get<object>(game.menuScreen, "stateTransition").ToString() == "None" && !game.purchaseManager.InProgress;
        }

        public static void Set(object target, string field, object value)
        {
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
        }

        public static void RunUntil(GameMain game, Func<bool> done, int maxFrames = 2000)
        {
            for (int i = 0; i < maxFrames && !done(); i++)
                game.RunOneFrame();
            Assert.True(done(), "condition not met in " + maxFrames + " frames");
        }

        public static void Run(GameMain game, int frames)
        {
            for (int i = 0; i < frames; i++)
                game.RunOneFrame();
        }

        /// <summary>Holds a key down for a few frames, then lets it go for a few.</summary>
        public static void Tap(GameMain game, Keys key, int frames = 3)
        {
            Keys().Add(key);
            Run(game, frames);
            Keys().Remove(key);
            Run(game, frames);
        }

        /// <summary>Holds a key down until done, then lets it go.</summary>
        public static void Hold(GameMain game, Keys key, Func<bool> done, int maxFrames = 600)
        {
            Keys().Add(key);
            try
            {
                RunUntil(game, done, maxFrames);
            }
            finally
            {
                Keys().Remove(key);
            }
        }

        /// <summary>Holds a direction until the player stands square on the tile.</summary>
        public static void Walk(GameMain game, Keys key, int tileX, int tileY)
        {
            Player player = game.gameEngine.Player;
            Hold(game, key, () => player.X == tileX * 24 && player.Y == tileY * 24);
        }

        /// <summary>Presses Enter and waits for the menu to settle in the expected state.</summary>
        public static void Choose(GameMain game, MenuScreen.MenuState expected)
        {
            Tap(game, Microsoft.Xna.Framework.Input.Keys.Enter);
            RunUntil(game, () => MenuState(game) == expected && Settled(game));
        }

        /// <summary>Rock everywhere (brown, so not empty in the pixel buffer); tests open what they need.</summary>
        public static LevelData RockLevel()
        {
            LevelData data = new LevelData();
            data.width = 43;
            data.height = 44;
            data.wallRows = new ulong[44];
            data.scrnInfoData = new byte[43 * 44];
            for (int y = 0; y < 44; y++)
                data.wallRows[y] = (1UL << 43) - 1;
            data.time = 300;
            data.dropletsRequired = 80;
            data.totalAlienCount = 10;
            data.wallColours = new WallColour[12];
            for (int i = 0; i < 12; i++)
                data.wallColours[i] = new WallColour { r = 90, g = 60, b = 30 };
            data.liquidType = (int)DropletType.Water;
            data.guns = new AqualibriumLevelData.Gun[0];
            data.doors = new AqualibriumLevelData.Door[0];
            data.maxDroplets = 100;
            data.awards = new LevelAwards[3];
            for (int i = 0; i < 3; i++)
                data.awards[i] = new LevelAwards { scores = new int[] { 0, 10, 20, 30 }, times = new double[] { 0, 90, 60, 45 } };
            return data;
        }

        /// <summary>Plays the level in place of the first Orcna level, in memory.</summary>
        public static void Play(GameMain game, LevelData data, GameMain.Difficulty difficulty)
        {
            LevelSet set = game.LevelSets[0];
            set.Levels[0] = new Level(data);
            game.gameEngine.LevelSet = set;
            game.gameEngine.Level = 0;
            game.gameEngine.Difficulty = difficulty;
            game.gameState.SetState(GameState.GameEngine);
            RunUntil(game, () => game.gameState.GetState() == GameState.GameEngine);
        }

        public static string EngineState(GameMain game)
        {
            return Get<object>(game.gameEngine, "state").ToString();
        }

        public static MenuScreen.MenuState MenuState(GameMain game)
        {
            return Get<MenuScreen.MenuState>(game.menuScreen, "menuState");
        }

        public static T Get<T>(object target, string field)
        {
            return (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
        }

        // MonoGame's keyboard state is the list of keys its window has seen pressed.
        private static List<Keys> Keys()
        {
            return (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
        }
    }
}
