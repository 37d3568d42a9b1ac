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
        const int Row = 41 * 24 + 10;

        GameMain game;

        public ParticleTests()
        {
            Harness.NewDataHome();
            game = Harness.StartToPressStart();
            game.IsFixedTimeStep = false;

            LevelData data = new LevelData();
            data.width = 43;
            data.height = 44;
            data.wallRows = new ulong[44];
            data.scrnInfoData = new byte[43 * 44];
            for (int y = 0; y < 44; y++)
                data.wallRows[y] = (1UL << 43) - 1;
            for (int x = 11; x <= 25; x++)
                data.wallRows[41] &= ~(1UL << x);
            data.time = 300;
            data.dropletsRequired = 80;
            data.wallColours = new WallColour[12];
            for (int i = 0; i < 12; i++)
                data.wallColours[i] = new WallColour { r = 90, g = 60, b = 30 };
            data.liquidType = (int)DropletType.Water;
            data.guns = new AqualibriumLevelData.Gun[] { new AqualibriumLevelData.Gun { x = 25 * 24, y = Row, maxX = 2000, maxY = 2000, type = (int)GunType.FastHGunLeft } };
            data.doors = new AqualibriumLevelData.Door[0];
            data.maxDroplets = 100;
            data.awards = new LevelAwards[3];
            for (int i = 0; i < 3; i++)
                data.awards[i] = new LevelAwards { scores = new int[] { 0, 10, 20, 30 }, times = new double[] { 0, 90, 60, 45 } };

            LevelSet set = game.LevelSets[0];
            set.Levels[0] = new Level(data);
            game.gameEngine.LevelSet = set;
            game.gameEngine.Level = 0;
            game.gameEngine.Difficulty = GameMain.Difficulty.Easy;
            game.gameState.SetState(GameState.GameEngine);
            Harness.RunUntil(game, () => game.gameState.GetState() == GameState.GameEngine);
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

            Particle good = new Particle(game, 20 * 24, Row, Particle.Type.LargeDot, Particle.Conduct.Good, Color.White, 0, 0);
            good.Update(gameTime);
            Assert.False(good.Dead);

            Particle goodInRock = new Particle(game, 9 * 24, Row, Particle.Type.LargeDot, Particle.Conduct.Good, Color.White, 0, 0);
            Particle evilInRock = new Particle(game, 9 * 24, Row, Particle.Type.LargeDot, Particle.Conduct.Evil, Color.White, 0, 0);
            goodInRock.Update(gameTime);
            evilInRock.Update(gameTime);
            Assert.True(goodInRock.Dead);
            Assert.True(evilInRock.Dead);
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
