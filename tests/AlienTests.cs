using System;
using System.IO;
using Aqualibrium;
using AqualibriumLevelData;
using Microsoft.Xna.Framework;
using Xunit;

namespace Aqualibrium.Tests
{
    /// <summary>
    /// Plays a small level built here, put in place of the first Orcna level in memory: rock
    /// everywhere, a corridor on row 30 and the player's start tile open. Aliens are added to
    /// the engine directly.
    /// </summary>
    public class AlienTests : IDisposable
    {
        const int Row = 30;
        GameMain game;

        public AlienTests()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Path.GetTempPath(), "alientests-" + Guid.NewGuid()));
            game = new GameMain();
            game.IsFixedTimeStep = false;
            game.RunOneFrame();
            // Wait for the menu's loader to finish with the level sets and the player's data
            for (int i = 0; i < 600 && !(game.LevelSets.Count > 0 && game.playerManager.Data != null && !game.storageManager.IsBusy); i++)
                game.RunOneFrame();
            Steps(10);
        }

        public void Dispose()
        {
            game.Dispose();
        }

        void Steps(int n)
        {
            for (int i = 0; i < n; i++)
                game.RunOneFrame();
        }

        /// <summary>
        /// corridor: one character per tile from x = 10 on row 30: '#' rock, '.' open, 'p' player
        /// mesh, 'a' alien mesh.
        /// </summary>
        void StartLevel(string corridor, GameMain.Difficulty difficulty)
        {
            LevelData data = new LevelData();
            data.width = 43;
            data.height = 44;
            data.wallRows = new ulong[44];
            data.scrnInfoData = new byte[43 * 44];
            for (int y = 0; y < 44; y++)
                data.wallRows[y] = (1UL << 43) - 1;
            data.wallRows[41] &= ~(1UL << 16);
            for (int i = 0; i < corridor.Length; i++)
            {
                int x = 10 + i;
                if (corridor[i] != '#')
                    data.wallRows[Row] &= ~(1UL << x);
                if (corridor[i] == 'p')
                    data.scrnInfoData[Row * 43 + x] = (byte)TileManager.MapItem.PlayerMesh;
                if (corridor[i] == 'a')
                    data.scrnInfoData[Row * 43 + x] = (byte)TileManager.MapItem.AlienMesh;
            }
            data.time = 300;
            data.dropletsRequired = 80;
            data.totalAlienCount = 10;
            data.wallColours = new WallColour[12];
            for (int i = 0; i < 12; i++)
                data.wallColours[i] = new WallColour();
            data.liquidType = (int)DropletType.Water;
            data.guns = new AqualibriumLevelData.Gun[0];
            data.doors = new AqualibriumLevelData.Door[0];
            data.maxDroplets = 100;
            data.awards = new LevelAwards[3];
            for (int i = 0; i < 3; i++)
                data.awards[i] = new LevelAwards { scores = new int[] { 0, 10, 20, 30 }, times = new double[] { 0, 90, 60, 45 } };

            LevelSet set = game.LevelSets[0];
            set.Levels[0] = new Level(data);
            game.gameEngine.LevelSet = set;
            game.gameEngine.Level = 0;
            game.gameEngine.Difficulty = difficulty;
            game.gameState.SetState(GameState.GameEngine);
            for (int i = 0; i < 300 && game.gameState.GetState() != GameState.GameEngine; i++)
                game.RunOneFrame();
            Assert.Equal(GameState.GameEngine, game.gameState.GetState());
            Steps(3);
        }

        Alien Add(int tileX, Alien.Type type)
        {
            Alien alien = new Alien(game, tileX * 24, Row * 24, type, Direction.Right);
            game.gameEngine.AddAlien(alien);
            Assert.Contains(alien, game.gameEngine.Aliens);
            return alien;
        }

        int Claims()
        {
            int claims = 0;
            foreach (byte b in game.gameEngine.AlienPassiveMap)
                claims += b;
            return claims;
        }

        [Fact]
        public void AliensCrossAlienMeshButNotRockOrPlayerMesh()
        {
            StartLevel("#p..a...p#", GameMain.Difficulty.Hard);
            Alien alien = Add(12, Alien.Type.SpeedyAlien);
            bool crossed = false;
            for (int i = 0; i < 600; i++)
            {
                game.RunOneFrame();
                Assert.Equal(Row * 24, alien.Y);
                Assert.InRange(alien.X, 12 * 24, 17 * 24);
                Assert.InRange(Claims(), 1, 2);
                crossed |= alien.X == 16 * 24;
            }
            Assert.True(crossed);
            Assert.False(game.gameEngine.Player.Dying);
        }

        [Fact]
        public void AShotAlienScoresAndCountsOnceAndTheAwardmentOnce()
        {
            StartLevel("#........#", GameMain.Difficulty.Hard);
            PlayerManager.PlayerAwardment kills = game.playerManager.Data.killLotsAliens;
            Alien alien = Add(12, Alien.Type.OneShotAlien);
            Steps(2);
            int score = game.gameEngine.Score;
            int number = kills.number;

            alien.Kill(new GameTime());
            alien.Kill(new GameTime());
            Assert.Equal(score + GameEngine.AlienDeathScore, game.gameEngine.Score);
            Assert.Equal(number + 1, kills.number);
            Assert.Equal(0, Claims());
            Steps(GameEngine.AlienDyingTicks + 1);
            Assert.DoesNotContain(alien, game.gameEngine.Aliens);

            kills.number = GameMain.NumberOfAliensToKill;
            kills.unlocked = false;
            Add(12, Alien.Type.SleepyAlien).Kill(new GameTime());
            Assert.True(kills.unlocked);
            Assert.Equal(GameMain.NumberOfAliensToKill, kills.number);
        }

        [Fact]
        public void TouchingTheAlienKillsThePlayerOnHard()
        {
            StartLevel("#........#", GameMain.Difficulty.Hard);
            Player player = game.gameEngine.Player;
            Alien alien = new Alien(game, player.X, player.Y, Alien.Type.SleepyAlien, Direction.Left);
            game.gameEngine.AddAlien(alien);
            Steps(2);
            Assert.True(player.Dying);
        }
    }
}
