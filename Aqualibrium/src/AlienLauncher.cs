using System;
using Microsoft.Xna.Framework;

namespace Aqualibrium
{
    /// <summary>
    /// A launcher tile. Every few seconds it offers a new alien of its kind, on the tile beside it
    /// in its direction, to GameEngine.AddAlien, which decides whether the level has room for it.
    /// An offer waits while that tile is closed, claimed by an alien or under the player.
    /// </summary>
    public class AlienLauncher
    {
        /// <summary>
        /// Ticks between offers, 120 to 299 (2 to 5 seconds).
        /// </summary>
        private const int MinDelay = 120;
        private const int MaxDelay = 300;

        private GameMain game;
        /// <summary>
        /// The tile a new alien appears on.
        /// </summary>
        int launchX;
        int launchY;
        Direction direction;
        Alien.Type type;
        int count;

        public AlienLauncher(GameMain game, int tileX, int tileY, Direction direction, Alien.Type type)
        {
            this.game = game;
            launchX = direction == Direction.Left ? tileX - 1 : tileX + 1;
            launchY = tileY;
            this.direction = direction;
            this.type = type;
            count = game.random.Next(MinDelay, MaxDelay);
        }

        public void Update(GameTime gameTime)
        {
            if (count > 0)
            {
                count--;
                return;
            }

            if (!game.gameEngine.IsTileAlienNavigable(launchX, launchY) || game.gameEngine.AlienPassiveMap[launchX, launchY] != 0)
                return;

            BoundingBox box = new BoundingBox(new Vector3(launchX * 24, launchY * 24, 0), new Vector3(launchX * 24 + 24 - 1, launchY * 24 + 24 - 1, 0));
            if (box.Intersects(game.gameEngine.Player.BBox))
                return;

            game.gameEngine.AddAlien(new Alien(game, launchX * 24, launchY * 24, type, direction));
            count = game.random.Next(MinDelay, MaxDelay);
        }
    }
}
