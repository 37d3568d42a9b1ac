using System;
using AqualibriumLevelData;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Aqualibrium.Tests
{
    /// <summary>
    /// Plays a small level built here, put in place of the first Orcna level in memory: rock
    /// everywhere but a corridor on row 30 and one on the player's row, 41. Aliens are added to
    /// the engine directly.
    /// </summary>
    public class AlienTests : IDisposable
    {
        GameMain game;

        public AlienTests()
        {
            Harness.NewDataHome();
            game = Harness.StartToPressStart();
            game.IsFixedTimeStep = false;
        }

        public void Dispose()
        {
            game.Dispose();
        }

        /// <summary>
        /// One character per tile from x = 10: '#' rock, '.' open, 'p' player mesh, 'a' alien
        /// mesh. The player starts at x = 16 on row 41.
        /// </summary>
        void StartLevel(string row30, string row41)
        {
            LevelData data = Harness.RockLevel();
            Corridor(data, 30, row30);
            Corridor(data, 41, row41);
            Harness.Play(game, data, GameMain.Difficulty.Hard);
            Harness.Run(game, 3);
        }

        static void Corridor(LevelData data, int y, string tiles)
        {
            for (int i = 0; i < tiles.Length; i++)
            {
                int x = 10 + i;
                if (tiles[i] != '#')
                    data.wallRows[y] &= ~(1UL << x);
                if (tiles[i] == 'p')
                    data.scrnInfoData[y * 43 + x] = (byte)TileManager.MapItem.PlayerMesh;
                if (tiles[i] == 'a')
                    data.scrnInfoData[y * 43 + x] = (byte)TileManager.MapItem.AlienMesh;
            }
        }

        Alien Add(int tileX, int tileY, Alien.Type type)
        {
            Alien alien = new Alien(game, tileX * 24, tileY * 24, type, Direction.Right);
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
            StartLevel("#p..a...p#", "#......#");
            Alien alien = Add(12, 30, Alien.Type.SpeedyAlien);
            bool crossed = false;
            for (int i = 0; i < 600; i++)
            {
                game.RunOneFrame();
                Assert.Equal(30 * 24, alien.Y);
                Assert.InRange(alien.X, 12 * 24, 17 * 24);
                Assert.InRange(Claims(), 1, 2);
                crossed |= alien.X == 16 * 24;
            }
            Assert.True(crossed);
            Assert.False(game.gameEngine.Player.Dying);
        }

        [Fact]
        public void TheGunKillsAnAlienWhichScoresAndCountsOnceAndTheAwardmentOnce()
        {
            // A sleepy alien five tiles right of the player stays asleep
            StartLevel("#", "#..........#");
            game.gameEngine.Player.Gun = Player.GunType.OneShot;
            PlayerManager.PlayerAwardment kills = game.playerManager.Data.killLotsAliens;
            Alien alien = Add(21, 41, Alien.Type.SleepyAlien);
            Harness.Run(game, 2);
            int score = game.gameEngine.Score;
            int number = kills.number;

            Harness.Tap(game, Keys.Space);
            Harness.RunUntil(game, () => game.gameEngine.Score != score, 60);
            alien.Kill(new GameTime());
            Assert.Equal(score + GameEngine.AlienDeathScore, game.gameEngine.Score);
            Assert.Equal(number + 1, kills.number);
            Assert.Equal(0, Claims());
            Harness.RunUntil(game, () => !game.gameEngine.Aliens.Contains(alien), GameEngine.AlienDyingTicks + 1);

            kills.number = GameMain.NumberOfAliensToKill;
            kills.unlocked = false;
            Add(21, 41, Alien.Type.SleepyAlien);
            Harness.Run(game, 30);
            Harness.Tap(game, Keys.Space);
            Harness.RunUntil(game, () => kills.unlocked, 60);
            Assert.Equal(GameMain.NumberOfAliensToKill, kills.number);
        }

        [Fact]
        public void TouchingTheAlienKillsThePlayerOnHard()
        {
            StartLevel("#", "#......#");
            Player player = game.gameEngine.Player;
            Alien alien = new Alien(game, player.X, player.Y, Alien.Type.SleepyAlien, Direction.Left);
            game.gameEngine.AddAlien(alien);
            Harness.Run(game, 2);
            Assert.True(player.Dying);
        }
    }
}
