/*
 * Draws framed panels from pipe-shaped pieces supplied by the game's tile manager, in a thick
 * (14-pixel) variant and a thin (10-pixel) variant. Each panel is drawn in the same order: a
 * stretched background fill, four corners, horizontal and vertical edges, and a join piece that
 * covers a gap left in the top edge at its centre. Both methods draw into game.spriteBatch without
 * calling Begin or End, so the caller must have a batch open.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace Aqualibrium
{
    public class BoxRenderer
    {
        GameMain game;

        public BoxRenderer(GameMain game)
        {
            this.game = game;
        }

        public void GetBoxTextOffset(int x, int y, int width, int height, out int textX, out int textY)
        {
            // The 28-pixel inset is the margin AwardmentManager also adds on each side when it
            // sizes a box around its text.
            textX = x + 28;
            textY = y + 28;
        }

        public void DrawBox(Color bgColor, int x, int y, int width, int height, float alpha)
        {
            SpriteBatch sb = game.spriteBatch;
            Texture2D texture;
            Rectangle sourceRectangle;

            // Corners and edges are 14 pixels thick, so rightX and bottomY are where the right and
            // bottom pieces start.
            int rightX = x + width - 14;
            int bottomY = y + height - 14;
            // Splits the space left after a 48-pixel gap in half, so the join is centred. For
            // width 200: (200 - 48) / 2 = 76, the join spans x + 76 to x + 124, and the two top
            // segments are each 62 pixels long.
            int textWidth = ((width - 48) / 2);
            int midX = x + textWidth;


            texture = game.tileManager.GetParticleTexture(24, 24, out sourceRectangle);
            // The fill starts 2 pixels inside the frame's inner edge on every side, so it tucks
            // under the pipes with no visible seam, and it fades with the same alpha as the frame.
            sb.Draw(texture, new Rectangle(x + 14 - 2, y + 14 - 2, width - 28 + 4, height - 28 + 4), sourceRectangle, bgColor * alpha);


            texture = game.tileManager.GetPipeTexture(TileManager.PipeItem.TopLeft, out sourceRectangle);
            sb.Draw(texture, new Vector2(x, y), sourceRectangle, Color.White * alpha);
            texture = game.tileManager.GetPipeTexture(TileManager.PipeItem.TopRight, out sourceRectangle);
            sb.Draw(texture, new Vector2(rightX, y), sourceRectangle, Color.White * alpha);
            texture = game.tileManager.GetPipeTexture(TileManager.PipeItem.BottomLeft, out sourceRectangle);
            sb.Draw(texture, new Vector2(x, bottomY), sourceRectangle, Color.White * alpha);
            texture = game.tileManager.GetPipeTexture(TileManager.PipeItem.BottomRight, out sourceRectangle);
            sb.Draw(texture, new Vector2(rightX, bottomY), sourceRectangle, Color.White * alpha);

            texture = game.tileManager.GetPipeTexture(TileManager.PipeItem.Horizontal, out sourceRectangle);
            sb.Draw(texture, new Rectangle(x + 14, y, textWidth - 14 , 14), sourceRectangle, Color.White * alpha);
            sb.Draw(texture, new Rectangle(midX + 48, y, rightX - midX - 48, 14), sourceRectangle, Color.White * alpha);
            // Unlike the top edge, the bottom edge runs unbroken between the two bottom corners.
            sb.Draw(texture, new Rectangle(x + 14, bottomY, rightX - 14 - x, 14), sourceRectangle, Color.White * alpha);


            texture = game.tileManager.GetPipeTexture(TileManager.PipeItem.Vertical, out sourceRectangle);
            sb.Draw(texture, new Rectangle(x, y + 14, 14, height - 28), sourceRectangle, Color.White * alpha);
            sb.Draw(texture, new Rectangle(rightX, y + 14, 14, height - 28), sourceRectangle, Color.White * alpha);

            texture = game.tileManager.GetPipeTexture(TileManager.PipeItem.Join, out sourceRectangle);
            sb.Draw(texture, new Vector2(midX, y), sourceRectangle, Color.White * alpha);
        }




        /// <summary>
        /// Same layout as DrawBox with 10-pixel pieces and a 50-pixel gap at the top for the join.
        /// </summary>
        public void DrawThinBox(Color bgColor, int x, int y, int width, int height, float alpha)
        {
            SpriteBatch sb = game.spriteBatch;
            Texture2D texture;
            Rectangle sourceRectangle;

            int rightX = x + width - 10;
            int bottomY = y + height - 10;
            // For width 200: (200 - 50) / 2 = 75, so the join spans x + 75 to x + 125, and each
            // top segment is 65 pixels long, running up to rightX = x + 190.
            int textWidth = ((width - 10 * 5) / 2);
            int midX = x + textWidth;

            texture = game.tileManager.GetParticleTexture(24, 24, out sourceRectangle);
            sb.Draw(texture, new Rectangle(x + 10 - 2, y + 10 - 2, width - 20 + 4, height - 20 + 4), sourceRectangle, bgColor);

            texture = game.tileManager.GetPipeThinTexture(TileManager.PipeItem.TopLeft, out sourceRectangle);
            sb.Draw(texture, new Vector2(x, y), sourceRectangle, Color.White * alpha);
            texture = game.tileManager.GetPipeThinTexture(TileManager.PipeItem.TopRight, out sourceRectangle);
            sb.Draw(texture, new Vector2(rightX, y), sourceRectangle, Color.White * alpha);
            texture = game.tileManager.GetPipeThinTexture(TileManager.PipeItem.BottomLeft, out sourceRectangle);
            sb.Draw(texture, new Vector2(x, bottomY), sourceRectangle, Color.White * alpha);
            texture = game.tileManager.GetPipeThinTexture(TileManager.PipeItem.BottomRight, out sourceRectangle);
            sb.Draw(texture, new Vector2(rightX, bottomY), sourceRectangle, Color.White * alpha);

            texture = game.tileManager.GetPipeThinTexture(TileManager.PipeItem.Horizontal, out sourceRectangle);
            sb.Draw(texture, new Rectangle(x + 10, y, textWidth - 10, 10), sourceRectangle, Color.White * alpha);
            sb.Draw(texture, new Rectangle(midX + 50, y, rightX - midX - 50, 10), sourceRectangle, Color.White * alpha);
            sb.Draw(texture, new Rectangle(x + 10, bottomY, rightX - 10 - x, 10), sourceRectangle, Color.White * alpha);

            texture = game.tileManager.GetPipeThinTexture(TileManager.PipeItem.Vertical, out sourceRectangle);
            sb.Draw(texture, new Rectangle(x, y + 10, 10, height - 20), sourceRectangle, Color.White * alpha);
            sb.Draw(texture, new Rectangle(rightX, y + 10, 10, height - 20), sourceRectangle, Color.White * alpha);

            texture = game.tileManager.GetPipeThinTexture(TileManager.PipeItem.Join, out sourceRectangle);
            sb.Draw(texture, new Vector2(midX, y), sourceRectangle, Color.White * alpha);
        }
    }
}
