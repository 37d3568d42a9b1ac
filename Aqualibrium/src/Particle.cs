using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Aqualibrium
{
    /// <summary>
    /// A dot that moves by its velocity each update. Good and Evil particles are shots: they end
    /// on what they hit. Neutral ones only decorate. Every particle ends when it leaves the play
    /// area. x and y are the top left of the dot, in map pixels.
    /// </summary>
    public class Particle
    {
        public enum Type
        {
            SmallDot,
            LargeDot,
            RotatingLargeDot,
            Star
        }

        public enum Conduct
        {
            Neutral,
            Good,
            Evil
        }

        protected GameMain game;
        protected double x, y, velX, velY;
        protected Color color;
        protected bool dead;
        Type type;
        Conduct conduct;
        float rotation;

        public bool Dead { get { return dead; } }

        public Particle(GameMain game, double x, double y, Particle.Type type, Particle.Conduct conduct, Color color, double velX, double velY)
        {
            this.game = game;
            this.x = x;
            this.y = y;
            this.type = type;
            this.conduct = conduct;
            this.color = color;
            this.velX = velX;
            this.velY = velY;
            dead = false;
            rotation = 0;
        }

        /// <summary>
        /// Width and height in pixels. A Star is a 6 px cross, the dots are squares.
        /// </summary>
        private int Size
        {
            get
            {
                switch (type)
                {
                    case Type.SmallDot: return 2;
                    case Type.Star: return 6;
                    default: return 4;
                }
            }
        }

        public virtual void Update(GameTime gameTime)
        {
            x += velX;
            y += velY;

            if (type == Type.RotatingLargeDot)
            {
                rotation += (float)(Math.PI / 16.0);
            }

            GameEngine engine = game.gameEngine;
            int size = Size;

            if (x < 0 || y < 0 || x + size > engine.MainArea.Width || y + size > engine.MainArea.Height)
            {
                dead = true;
                return;
            }

            int px = (int)x;
            int py = (int)y;
            BoundingBox box = new BoundingBox(new Vector3(px, py, 0), new Vector3(px + size - 1, py + size - 1, 0));

            switch (conduct)
            {
                case Conduct.Neutral:
                    return;

                case Conduct.Evil:
                    // Tested before the pixels, since the player's sprite is in the pixel buffer too.
                    if (engine.Player.BBox.Intersects(box))
                    {
                        engine.Damage(gameTime, GameEngine.PlayerBulletTimePenalty);
                        dead = true;
                        return;
                    }
                    break;

                case Conduct.Good:
                    foreach (Alien alien in engine.Aliens)
                    {
                        if (alien.BBox.Intersects(box))
                        {
                            alien.Kill(gameTime);
                            dead = true;
                            return;
                        }
                    }
                    break;
            }

            // Shots disperse on anything that is not empty (exactly black): rock, blocks and fluid.
            if (!engine.CheckClearState(px, py, size, size))
            {
                dead = true;
            }
        }

        public void Draw(GameTime gameTime, SpriteBatch spriteBatch, int offsetX, int offsetY)
        {
            Texture2D texture;
            Rectangle source;
            int size = Size;
            int drawX = (int)x + offsetX;
            int drawY = (int)y + offsetY;

            switch (type)
            {
                case Type.RotatingLargeDot:
                    texture = game.tileManager.GetParticleTexture(size, size, out source);
                    spriteBatch.Draw(texture, new Vector2(drawX + size / 2.0f, drawY + size / 2.0f), source, color, rotation, new Vector2(size / 2.0f, size / 2.0f), 1.0f, SpriteEffects.None, 0);
                    break;

                case Type.Star:
                    // One bar across and one down, crossing in the middle.
                    texture = game.tileManager.GetParticleTexture(size, 2, out source);
                    spriteBatch.Draw(texture, new Vector2(drawX, drawY + 2), source, color);
                    texture = game.tileManager.GetParticleTexture(2, size, out source);
                    spriteBatch.Draw(texture, new Vector2(drawX + 2, drawY), source, color);
                    break;

                default:
                    texture = game.tileManager.GetParticleTexture(size, size, out source);
                    spriteBatch.Draw(texture, new Vector2(drawX, drawY), source, color);
                    break;
            }
        }
    }
}
