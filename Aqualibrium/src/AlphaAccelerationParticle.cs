using System;
using Microsoft.Xna.Framework;

namespace Aqualibrium
{
    /// <summary>
    /// An accelerating particle whose alpha, 0 to 255, changes by alphaDist each update. It ends
    /// once faded out.
    /// </summary>
    public class AlphaAccelerationParticle : AccelerationParticle
    {
        Color baseColor;
        double alpha, alphaDist;

        public AlphaAccelerationParticle(GameMain game, double x, double y, Particle.Type type, Particle.Conduct conduct, Color color, double velX, double velY, double accX, double accY, double alphaDist)
            : base(game, x, y, type, conduct, color, velX, velY, accX, accY)
        {
            this.baseColor = color;
            this.alpha = color.A;
            this.alphaDist = alphaDist;
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            alpha += alphaDist;
            if (alpha <= 0)
            {
                dead = true;
                return;
            }

            // Sprites are drawn with premultiplied alpha, so the whole colour is scaled.
            color = baseColor * (float)(alpha / 255.0);
        }
    }
}
