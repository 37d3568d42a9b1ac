/*
 * Shows a queue of award messages one at a time as a fading, framed banner. Add appends a message.
 * Each Update call moves the state machine from None, taking the oldest message, through Opening
 * with alpha rising, Displaying for a fixed time, and Closing with alpha falling. Draw renders the
 * current message at that alpha with the shared box and text renderers.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace Aqualibrium
{
    public class AwardmentManager
    {
        /// <summary>
        /// Milliseconds of game time counted from the moment the banner becomes fully opaque.
        /// </summary>
        const double DisplayTime = 3000;
        /// <summary>
        /// Alpha step per Update: from 0, 32 updates reach 256, which is clamped to 255; closing
        /// from 255 also takes 32 updates to reach -1 and stop.
        /// </summary>
        const int alphaSpeed = 8;

        enum DisplayState { None, Opening, Displaying, Closing }

        GameMain game;
        List<string> awardments;

        string currentAwardment;
        int alpha;
        double time;
        DisplayState state;

        public AwardmentManager(GameMain game)
        {
            this.game = game;
            awardments = new List<string>();
            state = DisplayState.None;
            alpha = 0;
        }

        public void Add(string awardment)
        {
            awardments.Add(awardment);
        }

        public void Update(GameTime gameTime)
        {
            switch (state)
            {
                case DisplayState.None:
                    if (awardments.Count > 0)
                    {
                        // Takes the oldest message first; messages added while one is showing wait
                        // in the list.
                        currentAwardment = awardments[0];
                        awardments.RemoveAt(0);
                        alpha = 0;
                        state = DisplayState.Opening;
                    }
                    break;
                case DisplayState.Opening:
                    alpha += alphaSpeed;
                    if (alpha >= 255)
                    {
                        state = DisplayState.Displaying;
                        time = gameTime.TotalGameTime.TotalMilliseconds;
                        alpha = 255;
                    }
                    break;
                case DisplayState.Displaying:
                    if (gameTime.TotalGameTime.TotalMilliseconds > time + DisplayTime)
                    {
                        state = DisplayState.Closing;
                    }
                    break;
                case DisplayState.Closing:
                    alpha -= alphaSpeed;
                    if (alpha <= 0)
                    {
                        state = DisplayState.None;
                        alpha = 0;
                    }
                    break;
            }
        }

        public void Draw(GameTime gameTime)
        {
            game.spriteBatch.Begin();
            if (state != DisplayState.None)
            {
                int textWidth = game.textRenderer.MeasureText(currentAwardment);
                int prefixWidth = game.textRenderer.MeasureText("Awarded  ");
                // The 28 * 2 padding matches GetBoxTextOffset's 28-pixel inset on each side. The
                // prefix is measured with two trailing spaces while "Awarded" is drawn without
                // them, which leaves a gap before the message.
                int width = textWidth + prefixWidth + 28 * 2;
                int height = 28 * 3;
                int x = (GameMain.BackBufferWidth - width) / 2;
                // Places the box so its bottom edge sits at y = 512, centred horizontally on the
                // back buffer.
                int y = 512 - height;
                game.boxRenderer.DrawBox(new Color(85,85,85), x, y, width, height, alpha/255.0f);
                int textX, textY;
                game.boxRenderer.GetBoxTextOffset(x, y, width, height, out textX, out textY);
                game.textRenderer.DrawText(Color.LightGreen, textX, textY, "Awarded", alpha / 255.0f);
                game.textRenderer.DrawText(Color.White, textX + prefixWidth, textY, currentAwardment, alpha / 255.0f);
            }
            game.spriteBatch.End();
        }
    }
}
