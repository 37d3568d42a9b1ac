/*
 * Runs one enemy gun that fires hostile particles from a fixed point while the player stands
 * inside its rectangular trigger area. Each Update checks the player's position, and when the
 * reload counter is zero it dispatches on the gun type to a firing routine. That routine plays a
 * sound, adds one or two particles to the game engine and sets a new reload count. The count and a
 * separate sound cooldown tick down by one on every Update, whether or not the player is in range.
 * Easy and Normal use gentler speeds or accelerations for most types and double every reload
 * count.
 */
using System;
using Microsoft.Xna.Framework;

namespace Aqualibrium
{
    public class Gun
    {
        private GameMain game;

        /// <summary>
        /// Firing origin; particles start here or at a small offset from it.
        /// </summary>
        int x, y;
        /// <summary>
        /// Inclusive bounds of the area the player must be inside for the gun to fire.
        /// </summary>
        int maxX, maxY;
        int minX, minY;
        GunType type;

        /// <summary>
        /// Updates left before the gun may fire again; zero means ready.
        /// </summary>
        int count;
        /// <summary>
        /// Cooldown for the whiney and fast homing guns, whose sound plays less often than they
        /// fire.
        /// </summary>
        int soundCount;

        private Color popcornGunColor = new Color(238, 34, 170, 255); // magenta
        private Color wateryHGunColor = new Color(187, 51, 255, 255); // mauve
        private Color parabolicGunColor = new Color(255, 119, 51, 255); // orange
        private Color gravityGunColor = new Color(51, 255, 119, 255); // cyan
        private Color wateryVGunColor = new Color(255, 51, 51, 255); // red
        private Color fastHGunColor = new Color(51, 255, 119, 255); // cyan
        private Color downWhineyGunColor1 = new Color(51, 255, 187, 255); // obnoxious
        private Color downWhineyGunColor2 = new Color(51, 255, 119, 255); // obnoxious
        private Color upWhineyGunColor1 = new Color(187, 51, 255, 255); // mauve
        private Color upWhineyGunColor2 = new Color(255, 51, 51, 255); // red
        private Color blueGunColor = new Color(255, 255, 119, 255); // yellow
        private Color homingWhineyGunColor = new Color(255, 51, 51, 255); // red
        private Color fastHomingGunColor = new Color(51, 255, 119, 255); // cyan

        public Gun(GameMain game, int x, int y, int maxX, int maxY, int minX, int minY, int type)
        {
            this.game = game;
            this.x = x;
            this.y = y;
            this.maxX = maxX;
            this.maxY = maxY;
            this.minX = minX;
            this.minY = minY;
            // The int is cast to GunType without a check; a value with no case in Update throws
            // only when the gun first fires.
            this.type = (GunType)type;
            count = 0;
            soundCount = 0;

        }

        private int GenerateFastCount()
        {
            // Random.Next excludes its upper bound, so this gives 16 to 47 updates;
            // GenerateSlowCount gives 32 to 63.
            return game.random.Next(16, 32 + 16);
        }

        private int GenerateSlowCount()
        {
            return game.random.Next(32, 32 + 32);
        }

        private void ParabolicGun(float velX)
        {
            // The upward launch speed is random between -3.0 and -0.001. On Easy and Normal the
            // launch speed, the sideways speed and the downward acceleration of 0.1 are all
            // halved, so velX 4 becomes 2 and gravity becomes 0.05.
            double velY = game.random.Next(-3000, 0) / 1000.0;
            double accelY = 0.1;
            if (game.gameEngine.Difficulty == GameMain.Difficulty.Easy ||
                game.gameEngine.Difficulty == GameMain.Difficulty.Normal)
            {
                velX /= 2.0f;
                velY /= 2.0;
                accelY /= 2.0;
            }
            game.audioManager.PlaySound(AudioManager.Sound.ParabolicGun, x, y);
            game.gameEngine.AddParticle(new AccelerationParticle(game, x, y, Particle.Type.LargeDot, Particle.Conduct.Evil, parabolicGunColor, velX, velY, 0.0, accelY));
            count = GenerateSlowCount();
        }

        private void HomingGun(float velX)
        {
            game.audioManager.PlaySound(AudioManager.Sound.HomingGun, x, y);
            // Easy and Normal halve the sideways speed and use an upward speed in [-2, 0), homing
            // acceleration 0.04 and a speed cap of 2. Otherwise the upward speed is in [-3, 0),
            // the acceleration is 0.08 and the cap is 4.
            if (game.gameEngine.Difficulty == GameMain.Difficulty.Easy ||
                game.gameEngine.Difficulty == GameMain.Difficulty.Normal)
            {
                velX /= 2.0f;
                double velY = game.random.Next(-2000, 0) / 1000.0;
                double accel = 0.04;
                double maxVel = 2.0;
                game.gameEngine.AddParticle(new HomingParticle(game, x, y, Particle.Type.LargeDot, Particle.Conduct.Evil, parabolicGunColor, velX, velY, accel, accel, maxVel, maxVel));
            }
            else
            {
                double velY = game.random.Next(-3000, 0) / 1000.0;
                double accel = 0.08;
                double maxVel = 4.0;
                game.gameEngine.AddParticle(new HomingParticle(game, x, y, Particle.Type.LargeDot, Particle.Conduct.Evil, parabolicGunColor, velX, velY, accel, accel, maxVel, maxVel));
            }

            count = GenerateSlowCount();
        }

        private void WateryGun(float velX)
        {
            if (game.gameEngine.Difficulty == GameMain.Difficulty.Easy ||
                game.gameEngine.Difficulty == GameMain.Difficulty.Normal)
            {
                velX /= 2.0f;
            }
            game.audioManager.PlaySound(AudioManager.Sound.WateryGun, x, y);
            game.gameEngine.AddParticle(new Particle(game, x, y, Particle.Type.LargeDot, Particle.Conduct.Evil, wateryHGunColor, velX, 0));
            // A second particle starts one velX step ahead on the same path with the same
            // velocity, so each shot is a pair of dots.
            game.gameEngine.AddParticle(new Particle(game, x + velX, y, Particle.Type.LargeDot, Particle.Conduct.Evil, wateryHGunColor, velX, 0));
            count = GenerateFastCount();
        }

        private void FastHGun(float velX)
        {
            if (game.gameEngine.Difficulty == GameMain.Difficulty.Easy ||
                game.gameEngine.Difficulty == GameMain.Difficulty.Normal)
            {
                // A speed of 8 becomes 4 on Easy and Normal; the gun reloads on the fast count.
                velX /= 2.0f;
            }
            game.audioManager.PlaySound(AudioManager.Sound.FastHGun, x, y);
            game.gameEngine.AddParticle(new Particle(game, x, y, Particle.Type.LargeDot, Particle.Conduct.Evil, fastHGunColor, velX, 0));
            count = GenerateFastCount();
        }

        private void WhineyGun(double velY, Color col1, Color col2, bool homing)
        {
            // Sideways drift is random in [-1.0, 0.999], and the colour and the shape (large dot
            // or star) are each picked by a coin flip.
            double velX = game.random.Next(-1000, 1000) / 1000.0;

            // The sound plays at most once every 32 updates while the gun itself fires every 8 (16
            // on Easy and Normal).
            if (soundCount == 0)
            {
                game.audioManager.PlaySound(AudioManager.Sound.WhineyGun, x, y);
                soundCount = 32;
            }

            Color col;
            switch (game.random.Next(0, 2))
            {
                case 0: col = col1; break;
                case 1: col = col2; break;
                default: throw new Exception("Should never happen");
            }

            Particle.Type particleType;
            switch (game.random.Next(0, 2))
            {
                case 0: particleType = Particle.Type.LargeDot; break;
                case 1: particleType = Particle.Type.Star; break;
                default: throw new Exception("Should never happen");
            }

            if (homing)
            {
                double accel;
                double maxVel;
                if (game.gameEngine.Difficulty == GameMain.Difficulty.Easy ||
                    game.gameEngine.Difficulty == GameMain.Difficulty.Normal)
                {
                    accel = 0.04;
                    maxVel = 1.0;
                }
                else
                {
                    accel = 0.08;
                    maxVel = 2.0;
                }
                game.gameEngine.AddParticle(new HomingParticle(game, x, y, particleType, Particle.Conduct.Evil, col, velX, velY, accel, accel, maxVel, maxVel));
            }
            else
            {
                // Non-homing particles accelerate by 0.01 in the direction of velY, so an upward
                // shot keeps speeding upward.
                game.gameEngine.AddParticle(new AccelerationParticle(game, x, y, particleType, Particle.Conduct.Evil, col, velX, velY, 0.0, (velY < 0) ? -0.01 : 0.01));
            }

            count = 8;
        }

        private void FastHomingGun()
        {
            double velX = game.random.Next(-4000, 4000) / 1000.0;
            double velY = game.random.Next(-4000, -4000) / 1000.0;

            if (soundCount == 0)
            {
                game.audioManager.PlaySound(AudioManager.Sound.FastHomingGun, x, y);
                // Next(1, 3) is 1 or 2, so the sound waits 8 or 16 updates.
                soundCount = game.random.Next(1, 3) * 8;
            }

            double accelX = 0.16;
            double accelY = 0.16;
            double maxVelX = 8.0;
            double maxVelY = 8.0;

            game.gameEngine.AddParticle(new HomingParticle(game, x, y, Particle.Type.LargeDot, Particle.Conduct.Evil, fastHomingGunColor, velX, velY, accelX, accelY, maxVelX, maxVelY));

            // A count of 3 fires every 3 updates, or every 6 on Easy and Normal after the doubling
            // in Update.
            count = 3;
        }

        private void BlueGun(float velX)
        {
            double accelX;
            double accelY;
            if (game.gameEngine.Difficulty == GameMain.Difficulty.Easy ||
                game.gameEngine.Difficulty == GameMain.Difficulty.Normal)
            {
                // Random accelerations lie in [-0.025, 0.02495] on Easy and Normal and in twice
                // that range otherwise; the particle always starts with a vertical speed of -2.0.
                accelX = game.random.Next(-500, 500) / 20000.0;
                accelY = game.random.Next(-500, 500) / 20000.0;
            }
            else
            {
                accelX = game.random.Next(-500, 500) / 10000.0;
                accelY = game.random.Next(-500, 500) / 10000.0;
            }
            game.audioManager.PlaySound(AudioManager.Sound.BlueGun, x, y);
            game.gameEngine.AddParticle(new AccelerationParticle(game, x, y, Particle.Type.LargeDot, Particle.Conduct.Evil, blueGunColor, velX, -2.0, accelX, accelY));

            count = GenerateFastCount();
        }

        private void PopcornGun(bool homing)
        {
            double velX = game.random.Next(-4000, 4000) / 1000.0;
            // Launch speeds are random: sideways in [-4, 4) and upward in [-6, -2).
            double velY = game.random.Next(-6000, -2000) / 1000.0;
            double accelY;

            if (homing)
            {
                double maxVel;
                if (game.gameEngine.Difficulty == GameMain.Difficulty.Easy ||
                    game.gameEngine.Difficulty == GameMain.Difficulty.Normal)
                {
                    accelY = 0.08;
                    maxVel = 2.0;
                }
                else
                {
                    accelY = 0.16;
                    maxVel = 4.0;
                }
                game.audioManager.PlaySound(AudioManager.Sound.HomingPopcornGun, x, y);
                game.gameEngine.AddParticle(new HomingParticle(game, x, y, Particle.Type.LargeDot, Particle.Conduct.Evil, popcornGunColor, velX, velY, accelY, accelY, maxVel, maxVel));
                // Next(1, 3) gives 1 or 2, so the homing kind reloads after 10 or 20 updates and
                // the plain kind after 12 or 24, before the Easy and Normal doubling.
                count = game.random.Next(1, 3) * 10;
            }
            else
            {
                accelY = 0.1;
                if (game.gameEngine.Difficulty == GameMain.Difficulty.Easy ||
                    game.gameEngine.Difficulty == GameMain.Difficulty.Normal)
                {
                    velX /= 2.0;
                    velY /= 2.0;
                    accelY /= 2.0;
                }
                game.audioManager.PlaySound(AudioManager.Sound.PopcornGun, x, y);
                game.gameEngine.AddParticle(new AccelerationParticle(game, x, y, Particle.Type.LargeDot, Particle.Conduct.Evil, popcornGunColor, velX, velY, 0.0, accelY));
                count = game.random.Next(1, 3) * 12;
            }
        }

        public void Update(GameTime gameTime)
        {
            int playerX = game.gameEngine.Player.X;
            int playerY = game.gameEngine.Player.Y;
 
            // The player must be inside all four inclusive bounds; outside them the gun holds
            // fire, but its counters still run down.
            if (playerX >= minX && playerX <= maxX && playerY >= minY && playerY <= maxY)
            {
                if (count == 0)
                {
                    switch (type)
                    {
                        // Left and right variants pass sideways speeds of equal size and opposite
                        // sign into a shared routine.
                        case GunType.ParabolicGunRight: ParabolicGun(4); break;
                        case GunType.ParabolicGunLeft: ParabolicGun(-4); break;
                        case GunType.WateryHGunRight: WateryGun(4); break;
                        case GunType.WateryHGunLeft: WateryGun(-4); break;
                        case GunType.PopcornGun: PopcornGun(false); break;
                        case GunType.WateryVGunUp:
                            {
                                // Two rotating dots go straight up, the second starting 4 units
                                // above the first, at a speed of -4 that is halved to -2 on Easy
                                // and Normal.
                                double velY = -4;
                                if (game.gameEngine.Difficulty == GameMain.Difficulty.Easy ||
                                    game.gameEngine.Difficulty == GameMain.Difficulty.Normal)
                                {
                                    velY /= 2.0;
                                }
                                game.audioManager.PlaySound(AudioManager.Sound.WateryGun, x, y);
                                game.gameEngine.AddParticle(new Particle(game, x, y, Particle.Type.RotatingLargeDot, Particle.Conduct.Evil, wateryVGunColor, 0, velY));
                                game.gameEngine.AddParticle(new Particle(game, x, y - 4, Particle.Type.RotatingLargeDot, Particle.Conduct.Evil, wateryVGunColor, 0, velY));
                                count = GenerateFastCount();
                            }
                            break;
                        case GunType.GravityVGunDown:
                            {
                                // Shots drop with a start speed of 2 and gravity of 0.1, both
                                // halved on Easy and Normal, and the gun reloads on the slow
                                // count.
                                double velY = 2;
                                double accelY = 0.1;
                                if (game.gameEngine.Difficulty == GameMain.Difficulty.Easy ||
                                    game.gameEngine.Difficulty == GameMain.Difficulty.Normal)
                                {
                                    velY /= 2.0;
                                    accelY /= 2.0;
                                }
                                game.audioManager.PlaySound(AudioManager.Sound.GravityGun, x, y);
                                game.gameEngine.AddParticle(new AccelerationParticle(game, x, y, Particle.Type.LargeDot, Particle.Conduct.Evil, gravityGunColor, 0, velY, 0.0, accelY));
                                count = GenerateSlowCount();
                            }
                            break;
                        case GunType.FastHGunRight: FastHGun(8); break;
                        case GunType.FastHGunLeft: FastHGun(-8); break;
                        case GunType.PopcornGunMulti:
                            {
                                // Each shot picks one of two spawn points at random: the gun
                                // position or 14 units to its right.
                                int offsetX = game.random.Next(0, 2) * 14;
                                double velX = game.random.Next(-4000, 4000) / 1000.0;
                                double velY = game.random.Next(-8000, -4000) / 1000.0;
                                double accelY = 0.1;
                                if (game.gameEngine.Difficulty == GameMain.Difficulty.Easy ||
                                    game.gameEngine.Difficulty == GameMain.Difficulty.Normal)
                                {
                                    velX /= 2.0;
                                    velY /= 2.0;
                                    accelY /= 2.0;
                                }
                                game.audioManager.PlaySound(AudioManager.Sound.PopcornMultiGun, x, y);
                                game.gameEngine.AddParticle(new AccelerationParticle(game, x + offsetX, y, Particle.Type.LargeDot, Particle.Conduct.Evil, popcornGunColor, velX, velY, 0.0, accelY));
                                count = 16;
                            }
                            break;
                        case GunType.UpRightBlueGun: BlueGun(2); break;
                        case GunType.UpLeftBlueGun: BlueGun(-2); break;
                        // The homing variant passes one colour twice, so its colour flip always
                        // yields the same colour.
                        case GunType.UpWhineyGun: WhineyGun(-1, upWhineyGunColor1, upWhineyGunColor2, false); break;
                        case GunType.DownWhineyGun: WhineyGun(1, downWhineyGunColor1, downWhineyGunColor2, false); break;
                        case GunType.UpWhineyHomingGun: WhineyGun(-1, homingWhineyGunColor, homingWhineyGunColor, true); break;
                        case GunType.PopcornHomingGun: PopcornGun(true); break;
                        case GunType.LeftHomingGun: HomingGun(-4); break;
                        case GunType.RightHomingGun: HomingGun(4); break;
                        case GunType.UpFastHomingGun: FastHomingGun(); break;
                        // Reached only for a type cast from an int that has no case here.
                        default: throw new Exception("Unsupported gun " + type + " firing");
                    }
                    // Doubling applies to whatever count the firing routine set; for example, a
                    // slow count of 40 becomes 80.
                    if (game.gameEngine.Difficulty == GameMain.Difficulty.Easy ||
                        game.gameEngine.Difficulty == GameMain.Difficulty.Normal)
                    {
                        count *= 2;
                    }
                }
            }
            // The count drops in the same Update that set it, so a count of N fires again exactly
            // N updates later; a WhineyGun count of 8 gives shots at updates 0, 8 and 16.
            if (count > 0)
            {
                count--;
            }

            if (soundCount > 0)
            {
                soundCount--;
            }
        }
    }
}
