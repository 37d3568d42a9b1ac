/*
 * Runs the screens as a state machine keyed by integer constants. SetState records the requested
 * state and asks the current screen to shut down. ShutdownComplete, which a screen's shutdown
 * calls (GameIntro's does so immediately), starts the requested screen and makes it current. Until
 * that call the old state stays current. Update and Draw go to whichever screen is current, and
 * None does nothing.
 */
using System;
using Microsoft.Xna.Framework;

namespace Aqualibrium
{
    public class GameState
    {
        public const int None = 0;
        public const int GameIntro = 1;
        public const int MainMenu = 2;
        public const int GameEngine = 3;
        public const int GameComplete = 4;
        public const int Exit = 5;

        private GameMain game;
        private int state;
        private int nextState;
        /// <summary>
        /// Indexed by the state constants, so its order must match their values 0 to 5.
        /// </summary>
        private string[] stateNames = {
            "None",
            "GameIntro",
            "MainMenu",
            "GameEngine",
            "GameComplete",
            "Exit",
        };

        public GameState(GameMain game)
        {
            this.game = game;
            state = None;
            nextState = None;
        }

        public int GetState()
        {
            return state;
        }

        public void SetState(int newState)
        {
            // A request for the current state is ignored, so a screen is never shut down and
            // restarted into itself.
            if (state == newState)
                return;

            nextState = newState;

            System.Console.WriteLine("GameState: Next state is " + stateNames[newState]);
            System.Console.WriteLine("GameState: Requesting shutdown of " + stateNames[state]);

            switch (state)
            {
                // From None there is nothing to close, so startup of the next state follows
                // immediately.
                case None: ShutdownComplete(); break;
                case GameIntro: game.gameIntro.Shutdown(); break;
                case MainMenu: game.menuScreen.Shutdown(); break;
                case GameEngine: game.gameEngine.Shutdown(); break;
                case GameComplete: game.gameComplete.Shutdown(); break;
                case Exit: throw new Exception("Should never happen");
                default: throw new Exception("No shutdown handler was called");
            }
        }

        public void ShutdownComplete()
        {
            System.Console.WriteLine("GameState: Shutdown of " + stateNames[state] + " complete");
            System.Console.WriteLine("GameState: Starting up state " + stateNames[nextState]);

            // The state reads None while the next screen's Startup runs.
            state = None;

            switch (nextState)
            {
                case GameIntro: game.gameIntro.Startup(); break;
                case MainMenu: game.menuScreen.Startup(); break;
                case GameEngine: game.gameEngine.Startup(); break;
                case GameComplete: game.gameComplete.Startup(); break;
                // Exit closes the game and still becomes the current state below.
                case Exit: game.Exit(); break;
                default: throw new Exception("No startup handler was called");
            }

            state = nextState;

            System.Console.WriteLine("GameState: Startup of " + stateNames[state] + " complete");

            // After each switch a full garbage collection runs and the game's elapsed time is
            // reset, so the time spent on the transition is not handed to the next Update as one
            // long frame.
            System.GC.Collect();

            game.ResetElapsedTime();
        }

        public void Update(GameTime gameTime)
        {
            switch(state)
            {
                case None: break;
                case GameIntro: game.gameIntro.Update(gameTime); break;
                case MainMenu: game.menuScreen.Update(gameTime); break;
                case GameEngine: game.gameEngine.Update(gameTime); break;
                case GameComplete: game.gameComplete.Update(gameTime); break;
                case Exit: throw new Exception("Should never happen");
                default: throw new Exception("No update handler was called");
            }
        }

        public void Draw(GameTime gameTime)
        {
            switch(state)
            {
                case None: break;
                case GameIntro: game.gameIntro.Draw(gameTime); break;
                case MainMenu: game.menuScreen.Draw(gameTime); break;
                case GameEngine: game.gameEngine.Draw(gameTime); break;
                case GameComplete: game.gameComplete.Draw(gameTime); break;
                case Exit: throw new Exception("Should never happen");
                default: throw new Exception("No draw handler was called");
            }
        }
    }
}
