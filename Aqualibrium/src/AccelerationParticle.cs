/*
 * Adds a fixed acceleration to the velocity each tick, then lets Particle.Update move the dot and
 * check edges and hits.
 */
using System;
using Microsoft.Xna.Framework;

namespace Aqualibrium
{
    /// <summary>
    /// A particle whose velocity changes by a fixed acceleration each update.
    /// </summary>
    public class AccelerationParticle : Particle
    {
        double accX, accY;

        public AccelerationParticle(GameMain game, double x, double y, Particle.Type type, Particle.Conduct conduct, Color color, double velX, double velY, double accX, double accY)
            : base(game, x, y, type, conduct, color, velX, velY)
        {
            this.accX = accX;
            this.accY = accY;
        }

        public override void Update(GameTime gameTime)
        {
            // Velocity changes before base.Update, so each move already uses it: with accY 0.1
            // from rest, the first tick moves 0.1 px.
            velX += accX;
            velY += accY;

            base.Update(gameTime);
        }
    }
}
