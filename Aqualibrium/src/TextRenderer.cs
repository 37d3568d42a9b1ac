/*
 * Draws strings one glyph at a time, small or large, from textures supplied by tileManager.
 * DrawTextHelper first calls MeasureTextHelper, which totals the width and also stores each
 * character's texture and source rectangle in the shared arrays by position. The draw passes then
 * read those arrays, so measuring and drawing must use the same text and size, and text may not
 * exceed 128 characters. Glyphs are placed leftwards from a right edge, and small text gets a
 * black shadow pass underneath.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Aqualibrium
{
    public class TextRenderer
    {
        public enum Size
        {
            Small,
            Large
        }

        public enum Alignment
        {
            Left,
            Centre,
            Right
        }

        private GameMain game;

        /// <summary>
        /// Indexed by position in the string, not by character code, and overwritten by every
        /// measure.
        /// </summary>
        private Texture2D[] textures = new Texture2D[128];
        private Rectangle[] srcs = new Rectangle[128];

        public TextRenderer(GameMain game)
        {
            this.game = game;
        }

        /// <summary>
        /// Sums glyph widths, taking 2 off each small character so neighbours overlap, plus a
        /// further 2 (small) or 4 (large) off each 'q'. Example: small "ab" with widths 10 and 12
        /// gives 8 + 10 = 18. Null text measures 0 and leaves the arrays untouched.
        /// </summary>
        public int MeasureTextHelper(string text, Size size, Texture2D[] textures, Rectangle[] srcs)
        {
            if (text == null)
            {
                return 0;
            }
			
            int w = 0;
            for (int i = text.Length - 1; i >= 0; --i)
            {
                if (size == Size.Small)
                {
                    textures[i] = game.tileManager.GetTextTexture(text[i], out srcs[i]);

                    if (text[i] == 'q')
                    {
                        w -= 2;
                    }
                }
                else
                {
                    textures[i] = game.tileManager.GetBigTextTexture(text[i], out srcs[i]);

                    if (text[i] == 'q')
                    {
                        w -= 4;
                    }
                }
                w += srcs[i].Width;

                if (size == Size.Small)
                {
                    w -= 2;
                }
            }
            return w;
        }

        /// <summary>
        /// x is the right edge. For each character, last to first, the pen moves left by the
        /// glyph's width and draws it there; small text then moves back 2, matching the overlap
        /// taken off when measuring. A null texture draws nothing but still moves the pen.
        /// </summary>
        private void DrawTextHelperHelper(int x, int y, string text, Size size, Rectangle[] srcs, Texture2D[] textures, Color color, float alpha, bool background)
        {
            SpriteBatch sb = game.spriteBatch;
            Vector2 p = new Vector2(x, y);

            Color c = color * alpha;
            Color white = Color.White * alpha;
            for (int i = text.Length - 1; i >= 0; --i)
            {
                p.X -= srcs[i].Width;

                if (textures[i] != null)
                {
                    Color col = c;
                    if (!background)
                    {
                        // In the foreground pass these three characters are drawn white, scaled by
                        // alpha, instead of in the given color.
                        if (text[i] == '[' || text[i] == ']' || text[i] == '{')
                        {
                            col = white;
                        }
                    }
                    if (text[i] == 'q')
                    {
                        if (size == Size.Small)
                        {
                            p.X += 2;
                        }
                        else
                        {
                            p.X += 4;
                        }
                    }
                    sb.Draw(textures[i], p, srcs[i], col);
                }
                if (size == Size.Small)
                {
                    p.X += 2;
                }
            }
        }

		public void DrawTextHelper(Color color, int x, int y, string text, Size size, Alignment align, float alpha)
        {
            if (text == null)
            {
                return;
            }

            int w = 0;
            w = MeasureTextHelper(text, size, textures, srcs);

            // Turns x into the right edge DrawTextHelperHelper expects. With x=100 and width 40,
            // Left spans 100 to 140, Centre spans 80 to 120, and Right ends at 100.
            switch (align)
            {
                case Alignment.Left:
                    x += w;
                    break;
                case Alignment.Centre:
                    x += w / 2;
                    break;
                case Alignment.Right:
                    break;
            }

            // The shadow is drawn first, 2 left and 2 down, so the colored text lands on top of
            // it.
            if (size == Size.Small)
            {
                DrawTextHelperHelper(x - 2, y + 2, text, size, srcs, textures, Color.Black, alpha, true);
            }
            DrawTextHelperHelper(x, y, text, size, srcs, textures, color, alpha, false);
        }

        /// <summary>
        /// These overloads default to Left alignment and alpha 1.
        /// </summary>
        public void DrawText(Color color, int x, int y, string text)
        {
            DrawText(color, x, y, text, Alignment.Left);
        }
        public void DrawText(Color color, int x, int y, string text, float alpha)
        {
            DrawText(color, x, y, text, Alignment.Left, alpha);
        }
        public void DrawText(Color color, int x, int y, string text, Alignment align)
        {
            DrawTextHelper(color, x, y, text, Size.Small, align, 1.0f);
        }
        public void DrawText(Color color, int x, int y, string text, Alignment align, float alpha)
        {
            DrawTextHelper(color, x, y, text, Size.Small, align, alpha);
        }

        public void DrawBigText(Color color, int x, int y, string text)
        {
            DrawBigText(color, x, y, text, Alignment.Left);
        }
        public void DrawBigText(Color color, int x, int y, string text, float alpha)
        {
            DrawBigText(color, x, y, text, Alignment.Left, alpha);
        }
        public void DrawBigText(Color color, int x, int y, string text, Alignment align)
        {
            DrawTextHelper(color, x, y, text, Size.Large, align, 1.0f);
        }
        public void DrawBigText(Color color, int x, int y, string text, Alignment align, float alpha)
        {
            DrawTextHelper(color, x, y, text, Size.Large, align, alpha);
        }

        public int MeasureBigText(string text)
        {
            return MeasureTextHelper(text, Size.Large, textures, srcs);
        }

        public int MeasureText(string text)
        {
            return MeasureTextHelper(text, Size.Small, textures, srcs);
        }
    }
}
