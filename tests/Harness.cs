// Runs the real game in the test process: under Xvfb (.ci/run and the README's test command
// provide DISPLAY), one game at a time, with its own save folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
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
