/*
 * Tests particle and gun behaviour on a small rock level. The constructor starts a game, carves an
 * open strip into one row and places one left-firing gun, and each test then steps frames or
 * particles by hand. One test waits for a gun shot to cost the player time without killing them.
 * The other checks that particles inside rock die without costing time, while a fading spark lasts
 * a fixed number of updates.
 */
using System;
using AqualibriumLevelData;
using Microsoft.Xna.Framework;
using Xunit;

namespace Aqualibrium.Tests
{
    /// <summary>
    /// Plays a small level built here, put in place of the first Orcna level in memory: rock
    /// everywhere but the player's row, 41, open from x = 11 to 25, with one gun at x = 25 firing
    /// left along it.
    /// </summary>
    public class ParticleTests : IDisposable
    {
        /// <summary>
        /// Row is a y in pixels. With 24-pixel tiles, 41 * 24 + 10 = 994 lies ten pixels into row
        /// 41, while x values below use tile * 24.
        /// </summary>
        const int Row = 41 * 24 + 10;

        GameMain game;

        public ParticleTests()
        {
            Harness.NewDataHome();
            game = Harness.StartToPressStart();
            // With the fixed time step off, each RunOneFrame call below is one update, so frame
            // counts are exact.
            game.IsFixedTimeStep = false;

            LevelData data = Harness.RockLevel();
            for (int x = 11; x <= 25; x++)
                data.wallRows[41] &= ~(1UL << x);
            // The gun sits at 25 * 24 = 600, the strip's right end, on the player's row, so its
            // shots travel left through the open tiles.
            data.guns = new AqualibriumLevelData.Gun[] { new AqualibriumLevelData.Gun { x = 25 * 24, y = Row, maxX = 2000, maxY = 2000, type = (int)GunType.FastHGunLeft } };
            Harness.Play(game, data, GameMain.Difficulty.Easy);
        }

        public void Dispose()
        {
            game.Dispose();
        }

        long TimeElapsed()
        {
            return Harness.Get<long>(game.gameEngine, "timeElapsed");
        }

        [Fact]
        public void AGunShotReachingThePlayerCostsTimeOnEasy()
        {
            bool hit = false;
            // Runs up to 200 frames, comparing timeElapsed before and after each one. It stops at
            // the first jump of at least PlayerBulletTimePenalty, and on Easy the player must
            // still be alive afterwards.
            for (int i = 0; i < 200 && !hit; i++)
            {
                long time = TimeElapsed();
                game.RunOneFrame();
                hit = TimeElapsed() - time >= GameEngine.PlayerBulletTimePenalty;
            }
            Assert.True(hit);
            Assert.False(game.gameEngine.Player.Dying);
        }

        [Fact]
        public void ShotsEndOnRockDecorationsOnlyFade()
        {
            GameTime gameTime = new GameTime();
            long time = TimeElapsed();

            // x = 20 * 24 is inside the open strip, so this particle survives one update; x = 9 *
            // 24 is rock outside it.
            Particle good = new Particle(game, 20 * 24, Row, Particle.Type.LargeDot, Particle.Conduct.Good, Color.White, 0, 0);
            good.Update(gameTime);
            Assert.False(good.Dead);

            Particle goodInRock = new Particle(game, 9 * 24, Row, Particle.Type.LargeDot, Particle.Conduct.Good, Color.White, 0, 0);
            Particle evilInRock = new Particle(game, 9 * 24, Row, Particle.Type.LargeDot, Particle.Conduct.Evil, Color.White, 0, 0);
            goodInRock.Update(gameTime);
            evilInRock.Update(gameTime);
            Assert.True(goodInRock.Dead);
            Assert.True(evilInRock.Dead);
            // timeElapsed is unchanged, so neither the good nor the evil particle that dies in
            // rock costs the player time.
            Assert.Equal(time, TimeElapsed());

            // 255 fades to 7 in 31 updates, out on the 32nd
            Particle spark = new AlphaAccelerationParticle(game, 9 * 24, Row, Particle.Type.SmallDot, Particle.Conduct.Neutral, Color.White, 0, 0, 0, 0, -8);
            for (int i = 0; i < 31; i++)
                spark.Update(gameTime);
            Assert.False(spark.Dead);
            spark.Update(gameTime);
            Assert.True(spark.Dead);
        }
    }
}
