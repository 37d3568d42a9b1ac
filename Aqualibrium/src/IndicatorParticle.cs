/*
 * A particle that circles a fixed point. Its position is recomputed from the orbit centre, the
 * distance and an angle that drops by π/30 each update, so one full turn takes 60 updates.
 */
using System;
using Microsoft.Xna.Framework;

namespace Aqualibrium
{
    public class IndicatorParticle : Particle
    {
        /// <summary>
        /// The centre is the position passed to the constructor; x and y are derived from it.
        /// </summary>
        double orbitX, orbitY, distance, angle;

        private void CalculateXY()
        {
            // At angle 0 the particle sits at the centre's x and distance units along y.
            this.x = orbitX + Math.Sin(angle) * distance;
            this.y = orbitY + Math.Cos(angle) * distance;
        }

        public double OrbitX
        {
            get
            {
                return orbitX;
            }
        }

        public double OrbitY
        {
            get
            {
                return orbitY;
            }
        }

        public IndicatorParticle(GameMain game, double x, double y, double angle, double distance, Particle.Type type, Color color)
            : base(game, x, y, type, Particle.Conduct.Neutral, color, 0, 0)
        {
            this.distance = distance;
            this.orbitX = x;
            this.orbitY = y;
            this.angle = angle;

            // Sets the position before the first update.
            CalculateXY();

        }

        public override void Update(GameTime gameTime)
        {
            // The position is computed before the angle step, so each update shows the angle left
            // by the previous call. base.Update is not called here.
            CalculateXY();
            angle -= Math.PI / 30.0d;
        }
    }
}
