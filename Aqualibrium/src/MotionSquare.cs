/*
 * Slides one 24×24 tile image 2 pixels per Update from its start position toward (endX, endY),
 * drawing it each frame through game.gameEngine.PlotTileRaw and, with clearBehind set, blanking
 * its previous spot first. When an end of the path is walled, the two helper methods clip the
 * drawn rectangle so the tile seems to grow out of, or sink into, that wall. With checkForContent
 * set, a move is skipped on any frame where the 2-pixel strip ahead of the leading edge isn't
 * clear, so the square waits in place. Dead turns true once x and y both equal the end point.
 */
using Microsoft.Xna.Framework;
using System;

namespace Aqualibrium
{
    public class MotionSquare
    {
        GameMain game;

        /// <summary>
        /// Pixel coordinates of the path; the constructor derives dx and dy only from the sign of
        /// end minus start on each axis.
        /// </summary>
        int startX, startY, endX, endY;
        bool startIsWalled;
        bool endIsWalled;
        bool checkForContent;
        bool clearBehind;

        TileManager.MapItem tile;

        int x, y;
        int dx, dy;
        bool dead;
        public bool Dead
        {
            get { return dead; }
        }
        public int X
        {
            get { return x; }
        }
        public int Y
        {
            get { return y; }
        }

        /// <summary>
        /// For a walled start the tile emerges: moving left, width = 24 - (x - endX), so with x 10
        /// past endX only the left 14 columns are drawn. Moving right, width = x - startX and offX
        /// = 24 - width, so 6 pixels past startX draws the rightmost 6 columns. The vertical cases
        /// do the same with height and offY; outside those windows the full 24 is kept.
        /// </summary>
        void GetStartIsWalledWidthHeight(out int offX, out int offY, out int width, out int height)
        {
            offX = 0;
            offY = 0;
            width = 24;
            height = 24;
            if (dx < 0)
            {
                if (!((x - endX) > 24))
                {
                    width = 24 - (x - endX);
                }
            }
            if (dx > 0)
            {
                if ((x - startX) < 24)
                {
                    width = x - startX;
                    offX = 24 - width;
                }
            }
            if (dy < 0)
            {
                if (!((y - endY) > 24))
                {
                    height = 24 - (y - endY);
                }
            }
            if (dy > 0)
            {
                if ((y - startY) < 24)
                {
                    height = y - startY;
                    offY = 24 - height;
                }
            }
        }

        /// <summary>
        /// Mirror of the start case, so the tile vanishes into the end wall: moving right, width =
        /// endX - x shrinks to 0 at the end and the left part is kept. Moving left, width = x -
        /// endX with offX = 24 - width keeps the right part, e.g. 4 pixels before endX draws the
        /// rightmost 4 columns.
        /// </summary>
        void GetEndIsWalledWidthHeight(out int offX, out int offY, out int width, out int height)
        {
            offX = 0;
            offY = 0;
            width = 24;
            height = 24;
            if (dx > 0)
            {
                if ((endX - x) < 24)
                {
                    width = endX - x;
                }
            }
            if (dx < 0)
            {
                if ((x - endX) < 24)
                {
                    width = x - endX;
                    offX = 24 - width;
                }
            }
            if (dy > 0)
            {
                if ((endY - y) < 24)
                {
                    height = endY - y;
                }
            }
            if (dy < 0)
            {
                if ((y - endY) < 24)
                {
                    height = y - endY;
                    offY = 24 - height;
                }
            }
        }

        public MotionSquare(GameMain game, int x, int y, int startX, int startY, int endX, int endY, bool startIsWalled, bool endIsWalled, bool checkForContent, bool clearBehind, TileManager.MapItem tile)
        {
            this.game = game;
            this.x = x;
            this.y = y;

            this.startX = startX;
            this.startY = startY;
            this.endX = endX;
            this.endY = endY;

            this.startIsWalled = startIsWalled;
            this.endIsWalled = endIsWalled;

            this.checkForContent = checkForContent;
            this.clearBehind = clearBehind;

            this.tile = tile;

            // Each axis steps exactly 2 pixels per Update toward the end, or not at all when start
            // and end share that coordinate.
            if (endX < startX)
                dx = -2;
            else if (endX > startX)
                dx = 2;
            else
                dx = 0;

            if (endY < startY)
                dy = -2;
            else if (endY > startY)
                dy = 2;
            else
                dy = 0;

            // A square whose start equals its end on both axes would have no direction, so it is
            // rejected here.
            if (dx == 0 && dy == 0)
                throw (new Exception("Non-motion motion square!"));

            dead = false;
        }

        public void Update(GameTime gameTime)
        {
            int width = 24;
            int height = 24;
            int offsetX = 0;
            int offsetY = 0;

            // The clip is computed from the position before this frame's move, which is where the
            // previous Update drew, so the blank covers exactly that rectangle.
            if (clearBehind)
            {
                if (startIsWalled)
                {
                    GetStartIsWalledWidthHeight(out offsetX, out offsetY, out width, out height);
                }
                // When both ends are walled this second call overwrites the start-walled result,
                // so the end clipping wins.
                if (endIsWalled)
                {
                    GetEndIsWalledWidthHeight(out offsetX, out offsetY, out width, out height);
                }

                game.gameEngine.PlotTileRaw(TileManager.MapItem.Blank, x + offsetX, y + offsetY, offsetX, offsetY, width, height);
            }

            if (x != endX || y != endY)
            {
                bool motionSquareMove = true;

                // Each test covers the strip the tile would enter: for dx = -2 the 2×24 region at
                // x-2, for dx = 2 the region starting at x+24 just past the right edge; the
                // vertical tests use the matching 24×2 regions.
                if (checkForContent)
                {
                    // Check whether to move
                    if (dx < 0)
                    {
                        if (!game.gameEngine.CheckClearState(x + dx, y, -dx, 24))
                            motionSquareMove = false;
                    }

                    if (dx > 0)
                    {
                        if (!game.gameEngine.CheckClearState(x + 24, y, dx, 24))
                            motionSquareMove = false;
                    }

                    if (dy < 0)
                    {
                        if (!game.gameEngine.CheckClearState(x, y + dy, 24, -dy))
                            motionSquareMove = false;
                    }

                    if (dy > 0)
                    {
                        if (!game.gameEngine.CheckClearState(x, y + 24, 24, dy))
                            motionSquareMove = false;
                    }
                }

                // A blocked square keeps its position and is still redrawn below; the same test
                // runs again next frame.
                if (motionSquareMove)
                {
                    x += dx;
                    y += dy;
                }
            }

            // Dead is set in the same Update that arrives, and the tile is still drawn at the end
            // position below.
            if (x == endX && y == endY)
                dead = true;

            width = 24;
            height = 24;

            offsetX = 0;
            offsetY = 0;

            if (startIsWalled)
            {
                GetStartIsWalledWidthHeight(out offsetX, out offsetY, out width, out height);
            }
            if (endIsWalled)
            {
                GetEndIsWalledWidthHeight(out offsetX, out offsetY, out width, out height);
            }

            // PlotTileRaw receives the position shifted by the clip offset together with that
            // offset and the clipped size, so only the visible part of the tile is drawn.
            game.gameEngine.PlotTileRaw(tile, x + offsetX, y + offsetY, offsetX, offsetY, width, height);

        }
    }
}
