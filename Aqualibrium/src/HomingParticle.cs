/*
 * A particle that steers toward the player. Each update pushes its velocity one acceleration step
 * toward the player's position on each axis, clamps it to the maximum speeds, then hands over to
 * Particle.Update.
 */
using System;
using Microsoft.Xna.Framework;

namespace Aqualibrium
{
    public class HomingParticle : Particle
    {
        /// <summary>
        /// Velocity change per update and speed cap for each axis, all non-negative.
        /// </summary>
        double accX, accY, maxVelX, maxVelY;


        public HomingParticle(GameMain game, double x, double y, Particle.Type type, Particle.Conduct conduct, Color color, double velX, double velY, double accX, double accY, double maxVelX, double maxVelY)
            : base(game, x, y, type, conduct, color, velX, velY)
        {
            // Negative values are rejected. Zero is allowed: a zero acceleration stops steering on
            // that axis, and a zero cap holds that velocity at 0.
            if (accX < 0) { throw new Exception("accX must be positive"); }
            if (accY < 0) { throw new Exception("accY must be positive"); }
            if (maxVelX < 0) { throw new Exception("accX must be positive"); }
            if (maxVelY < 0) { throw new Exception("accY must be positive"); }

            this.accX = accX;
            this.accY = accY;

            this.maxVelX = maxVelX;
            this.maxVelY = maxVelY;
        }

        public override void Update(GameTime gameTime)
        {
            // update vel
            int playerX = game.gameEngine.Player.X;
            int playerY = game.gameEngine.Player.Y;

            // On an axis where the player's coordinate equals the particle's, the velocity is left
            // unchanged.
            if (playerX < x)
            {
                velX -= accX;
            }
            if (playerX > x)
            {
                velX += accX;
            }
            if (playerY < y)
            {
                velY -= accY;
            }
            if (playerY > y)
            {
                velY += accY;
            }

            // limit
            if (velX > maxVelX)
            {
                // For example, velX 1.8 with accX 0.5 becomes 2.3 and is cut back to a maxVelX of
                // 2.
                velX = maxVelX;
            }
            if (velY > maxVelY)
            {
                velY = maxVelY;

            }
            if (velX < -maxVelX)
            {
                velX = -maxVelX;
            }
            if (velY < -maxVelY)
            {
                velY = -maxVelY;

            }
            // Runs after the steering and clamping, so the base update sees the new velocity.
            base.Update(gameTime);
        }
    }
}
