/*
 * Runs the title screen as one state of the game's state machine. Startup starts the intro tune,
 * and Update polls the keyboard and all four gamepads each frame. Any accepted press asks the
 * state machine for the main menu, and the shutdown step that follows stops the tune. Draw paints
 * the intro picture at the top left with two text lines over it, all inside one sprite batch.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Aqualibrium
{
    public class GameIntro
    {
        private GameMain game;

        public GameIntro(GameMain game)
        {
            this.game = game;
        }

        public void Startup()
        {
            game.audioManager.PlayTune(AudioManager.Tune.IntroMusic);
        }

        public void Shutdown()
        {
            game.audioManager.StopTune();
            // The state machine starts the next screen only from ShutdownComplete, so this
            // screen's shutdown ends by calling it at once.
            game.gameState.ShutdownComplete();
        }

        public void Update(GameTime gameTime)
        {
            bool inputSeen = false;

            GamePadState[] pads = new GamePadState[4];
            pads[0] = GamePad.GetState(PlayerIndex.One);
            pads[1] = GamePad.GetState(PlayerIndex.Two);
            pads[2] = GamePad.GetState(PlayerIndex.Three);
            pads[3] = GamePad.GetState(PlayerIndex.Four);

            if (Keyboard.GetState().IsKeyDown(Keys.Enter))
            {
                // Enter only switches the game to keyboard input; the player index keeps whatever
                // value it already had.
                game.UseKeyboard = true;
                inputSeen = true;
            }

            // Every pad is checked, so if several pads press A or Start in the same frame the
            // highest index wins, since each match overwrites the player index.
            for (int padIndex = 0; padIndex < 4; padIndex++)
            {
                if (pads[padIndex].IsButtonDown(Buttons.A) ||
                    pads[padIndex].IsButtonDown(Buttons.Start))
                {
                    inputSeen = true;
                    PlayerIndex playerIndex;
                    switch (padIndex)
                    {
                        case 0: playerIndex = PlayerIndex.One; break;
                        case 1: playerIndex = PlayerIndex.Two; break;
                        case 2: playerIndex = PlayerIndex.Three; break;
                        case 3: playerIndex = PlayerIndex.Four; break;
                        default: throw new Exception("Unknown player index");
                    }
                    game.PlayerIndex = playerIndex;
                }
            }

            if (inputSeen)
            {
                game.gameState.SetState(GameState.MainMenu);
            }
        }

        public void Draw(GameTime gameTime)
        {
            GraphicsDeviceManager graphics = game.graphics;
            SpriteBatch spriteBatch = game.spriteBatch;

            spriteBatch.Begin();

            Texture2D introScreenTexture = game.tileManager.GetIntroScreenTexture();
            spriteBatch.Draw(introScreenTexture, new Vector2(0, 0), Color.White);

            game.textRenderer.DrawText(Color.Red, 320, 400, "(IMAGE UNLICENSED)");

            game.textRenderer.DrawText(Color.Cyan, 320, 280, "PRESS ENTER TO START");

            spriteBatch.End();
        }
    }
}
