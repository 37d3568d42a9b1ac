using System;
using Microsoft.Xna.Framework;

namespace Aqualibrium
{
    /// <summary>
    /// An alien walking tile by tile through open space and alien mesh. As with Player, PreUpdate
    /// erases the old sprite and, on tile-aligned ticks, picks the next tile; PostUpdate moves,
    /// redraws, hurts the player on contact and fires.
    /// AlienPassiveMap holds 1 on the tile an alien stands on and the tile it is entering, so two
    /// aliens never share one. AlienActiveMap holds 0 where the player has moved since an alien
    /// last entered (Player clears it, an alien entering sets it back to Wall); aliens take such
    /// tiles first, so they follow the player's trail.
    /// </summary>
    public class Alien
    {
        #region Constants

        public enum Type
        {
            SleepyAlien,
            ExplodingAlien,
            SpeedyAlien,
            OneShotAlien,
            OneShotFasterAlien,
            SprayAlien,
            HomingAlien
        };

        private enum DeadState
        {
            NotDead,
            Dying,
            Dead
        };

        // Player distances, in pixels on each axis
        private const int WakeDistance = 4 * 24;
        private const int FuseDistance = 2 * 24;
        private const int BlastDistance = 3 * 24;
        private const int SightDistance = 12 * 24;
        /// <summary>
        /// Ticks per fuse stage. The three stages show exploding frames 1 to 3, then it blows up.
        /// </summary>
        private const int FuseTicks = 15;
        private const int WakeTicks = 30;
        private const int FiringTicks = 8;

        /// <summary>
        /// Tile steps indexed by (int)Direction: Down, Left, Up, Right, None.
        /// </summary>
        private static readonly int[] stepX = { 0, -1, 0, 1, 0 };
        private static readonly int[] stepY = { 1, 0, -1, 0, 0 };

        #endregion

        #region Game Variables

        private GameMain game;
        Type type;
        int x;
        int y;
        int oldX;
        int oldY;
        Rectangle rect;
        /// <summary>
        /// Pixels per tick; it must divide 24 so every move ends tile-aligned.
        /// </summary>
        int speed;
        Direction direction;
        Direction faceDirection;
        /// <summary>
        /// Tile this alien has claimed in AlienPassiveMap, and the one it is moving into.
        /// </summary>
        int tileX = -1;
        int tileY = -1;
        int destX;
        int destY;
        bool[] allowedDirections = new bool[4];
        bool drawn;
        bool touching;
        int animCount;
        bool asleep;
        int wakeTicks;
        int fuse;
        int fuseTicks;
        int fireCount;
        int firingTicks;
        DeadState deadState;
        int dyingTicks;
        Explosion explosion;

        Color[] alienExplodeColors = new Color[] { new Color(119, 255, 119), new Color(187, 255, 187) };
        Color oneShotColor = new Color(255, 119, 51); // orange
        Color oneShotFasterColor = new Color(255, 51, 51); // red
        Color sprayColor = new Color(187, 51, 255); // mauve
        Color homingColor = new Color(51, 255, 187);

        #endregion

        #region Public Variables

        public Type AlienType
        {
            get { return type; }
        }

        public int X
        {
            get { return x; }
        }

        public int Y
        {
            get { return y; }
        }

        public int OldX
        {
            get { return oldX; }
        }

        public int OldY
        {
            get { return oldY; }
        }

        public BoundingBox BBox
        {
            // Inclusive bounds, as Player's
            get { return new BoundingBox(new Vector3(x, y, 0), new Vector3(x + 24 - 1, y + 24 - 1, 0)); }
        }

        public bool Dead
        {
            get { return deadState == DeadState.Dead; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// x and y are tile-aligned pixels. The maps are not touched here, because the engine may
        /// turn the alien away; it claims its tile on its first PreUpdate.
        /// </summary>
        public Alien(GameMain game, int x, int y, Type type, Direction direction)
        {
            this.game = game;
            this.type = type;
            this.x = x;
            this.y = y;
            oldX = x;
            oldY = y;
            rect = new Rectangle(x, y, 24, 24);
            // The first move carries on out of the launcher
            this.direction = direction;
            faceDirection = direction;
            asleep = type == Type.SleepyAlien;
            deadState = DeadState.NotDead;

            switch (type)
            {
                case Type.SleepyAlien:
                    speed = 1;
                    break;
                case Type.SpeedyAlien:
                    speed = 4;
                    break;
                default:
                    speed = 2;
                    break;
            }
        }

        /// <summary>
        /// A player's shot. The alien dies over AlienDyingTicks, scores and counts towards the
        /// kill awardment; a dying alien ignores further shots.
        /// </summary>
        public void Kill(GameTime gameTime)
        {
            if (deadState != DeadState.NotDead)
                return;

            StartDying(Explosion.Type.Fountain);
            game.gameEngine.Score += GameEngine.AlienDeathScore;

            // The counter stops at NumberOfAliensToKill. The award is granted on the first kill
            // after that, and only once, as for droplets.
            if (game.playerManager.Data.killLotsAliens.number < GameMain.NumberOfAliensToKill)
            {
                game.playerManager.Data.killLotsAliens.number++;
            }
            else
            {
                if (!game.playerManager.Data.killLotsAliens.unlocked)
                {
                    game.playerManager.Data.killLotsAliens.unlocked = true;
                    game.awardmentManager.Add("Killed " + GameMain.NumberOfAliensToKill + " Aliens");
                }
            }
        }

        public void PreUpdate(GameTime gameTime)
        {
            // Save the last position for refresh
            oldX = x;
            oldY = y;

            // Clear the last sprite in the offscreen buffer, putting back any alien mesh under it
            if (drawn)
            {
                Rectangle sourceRect;
                ColorWrapper wrap = game.tileManager.GetMapColorWrapper((int)TileManager.MapItem.Blank, out sourceRect);
                game.gameEngine.MainArea.Copy(wrap, rect, sourceRect);
                for (int q = rect.Y / 24; q <= (rect.Y + 24 - 1) / 24; q++)
                {
                    for (int p = rect.X / 24; p <= (rect.X + 24 - 1) / 24; p++)
                    {
                        if (game.gameEngine.GetMapSquare(p, q) == TileManager.MapItem.AlienMesh)
                            game.gameEngine.PlotTile(TileManager.MapItem.AlienMesh, p, q);
                    }
                }
                drawn = false;
            }

            if (deadState == DeadState.NotDead && x % 24 == 0 && y % 24 == 0)
                CheckMovement();
        }

        public void PostUpdate(GameTime gameTime)
        {
            switch (deadState)
            {
                case DeadState.NotDead:
                    x += stepX[(int)direction] * speed;
                    y += stepY[(int)direction] * speed;
                    rect.X = x;
                    rect.Y = y;
                    animCount++;

                    Player player = game.gameEngine.Player;

                    if (asleep)
                    {
                        if (!player.Dying && IsPlayerNear(WakeDistance))
                        {
                            asleep = false;
                            wakeTicks = WakeTicks;
                            game.audioManager.PlaySound(AudioManager.Sound.SleepyAlien, x, y);
                        }
                    }
                    else if (wakeTicks > 0)
                        wakeTicks--;

                    if (type == Type.ExplodingAlien)
                    {
                        if (fuse == 0)
                        {
                            if (!player.Dying && IsPlayerNear(FuseDistance))
                            {
                                fuse = 1;
                                fuseTicks = FuseTicks;
                                game.audioManager.PlaySound(AudioManager.Sound.ExplodingAlien, x, y);
                            }
                        }
                        else if (--fuseTicks == 0)
                        {
                            if (fuse < 3)
                            {
                                fuse++;
                                fuseTicks = FuseTicks;
                            }
                            else
                            {
                                Explode(gameTime);
                                break;
                            }
                        }
                    }

                    Draw();

                    // Contact costs time once each time it starts, so on Easy an alien sitting on
                    // the player is not charged every tick.
                    bool touch = !player.Dying && BBox.Intersects(player.BBox);
                    if (touch && !touching)
                        game.gameEngine.Damage(gameTime, GameEngine.PlayerAlienTimePenalty);
                    touching = touch;

                    if (!asleep && wakeTicks == 0)
                        FireGun(player);
                    break;

                case DeadState.Dying:
                    explosion.Update(gameTime);
                    if (--dyingTicks == 0)
                    {
                        deadState = DeadState.Dead;
                        explosion = null;
                    }
                    break;
            }
        }

        #endregion

        #region Private Methods

        private void Draw()
        {
            Rectangle sourceRect;
            ColorWrapper wrap;
            bool firing = firingTicks > 0;

            switch (type)
            {
                case Type.SleepyAlien:
                    // Frames 5 and 6 are the sleeping pair and 7 is waking; 0 picks a pose from
                    // the movement direction.
                    int animFrame = 0;
                    if (asleep)
                        animFrame = 5 + (animCount / 30) % 2;
                    else if (wakeTicks > 0)
                        animFrame = 7;
                    wrap = game.tileManager.GetSleepyAlienColorWrapper(direction, faceDirection, animFrame, out sourceRect);
                    break;
                case Type.ExplodingAlien:
                    wrap = game.tileManager.GetExplodingAlienColorWrapper(faceDirection, fuse, out sourceRect);
                    break;
                case Type.SpeedyAlien:
                    wrap = game.tileManager.GetSpeedyAlienColorWrapper(faceDirection, (animCount / 2) % 12, out sourceRect);
                    break;
                case Type.OneShotAlien:
                    wrap = game.tileManager.GetOneShotAlienColorWrapper(direction, faceDirection, firing, out sourceRect);
                    break;
                case Type.OneShotFasterAlien:
                    wrap = game.tileManager.GetOneShotFasterAlienColorWrapper(direction, faceDirection, firing, out sourceRect);
                    break;
                case Type.SprayAlien:
                    wrap = game.tileManager.GetSprayAlienColorWrapper(direction, faceDirection, firing, out sourceRect);
                    break;
                case Type.HomingAlien:
                default:
                    wrap = game.tileManager.GetHomingAlienColorWrapper(direction, faceDirection, firing, out sourceRect);
                    break;
            }

            game.gameEngine.MainArea.Copy(wrap, rect, sourceRect);
            drawn = true;
        }

        /// <summary>
        /// Runs on tile-aligned ticks only. Releases the tile left behind, then picks the next
        /// tile: one on the player's trail, else straight on (three times in four), else any
        /// other way, turning back only when nothing else is open.
        /// </summary>
        private void CheckMovement()
        {
            int p = x / 24;
            int q = y / 24;
            byte[,] passiveMap = game.gameEngine.AlienPassiveMap;
            byte[,] activeMap = game.gameEngine.AlienActiveMap;

            if (tileX >= 0 && (tileX != p || tileY != q))
                passiveMap[tileX, tileY] = 0;
            tileX = p;
            tileY = q;
            passiveMap[p, q] = 1;

            // Asleep, waking or with the fuse lit, it stays put
            if (asleep || wakeTicks > 0 || fuse > 0)
            {
                direction = Direction.None;
                return;
            }

            for (int i = 0; i < 4; i++)
            {
                int nx = p + stepX[i];
                int ny = q + stepY[i];
                allowedDirections[i] = game.gameEngine.IsTileAlienNavigable(nx, ny) && passiveMap[nx, ny] == 0;
            }

            Direction back = direction == Direction.None ? Direction.None : (Direction)(((int)direction + 2) % 4);
            Direction next = Direction.None;
            int start = game.random.Next(4);

            for (int i = 0; i < 4 && next == Direction.None; i++)
            {
                int d = (start + i) % 4;
                if ((Direction)d != back && allowedDirections[d] && activeMap[p + stepX[d], q + stepY[d]] == 0)
                    next = (Direction)d;
            }
            if (next == Direction.None && direction != Direction.None && allowedDirections[(int)direction] && game.random.Next(4) != 0)
                next = direction;
            for (int i = 0; i < 4 && next == Direction.None; i++)
            {
                int d = (start + i) % 4;
                if ((Direction)d != back && allowedDirections[d])
                    next = (Direction)d;
            }
            if (next == Direction.None && back != Direction.None && allowedDirections[(int)back])
                next = back;

            direction = next;
            if (direction != Direction.None)
            {
                destX = p + stepX[(int)direction];
                destY = q + stepY[(int)direction];
                passiveMap[destX, destY] = 1;
                activeMap[destX, destY] = (byte)TileManager.MapItem.Wall;
                if (direction == Direction.Left || direction == Direction.Right)
                    faceDirection = direction;
            }
        }

        private bool IsPlayerNear(int distance)
        {
            Player player = game.gameEngine.Player;
            return Math.Abs(player.X - x) < distance && Math.Abs(player.Y - y) < distance;
        }

        /// <summary>
        /// Frees the claimed tiles and starts the explosion; the alien is removed by the engine
        /// once Dead is set, AlienDyingTicks later.
        /// </summary>
        private void StartDying(Explosion.Type explosionType)
        {
            deadState = DeadState.Dying;
            dyingTicks = GameEngine.AlienDyingTicks;
            if (tileX >= 0)
            {
                game.gameEngine.AlienPassiveMap[tileX, tileY] = 0;
                if (direction != Direction.None)
                    game.gameEngine.AlienPassiveMap[destX, destY] = 0;
            }
            game.audioManager.PlaySound(AudioManager.Sound.AlienDeath, x, y);
            explosion = new Explosion(game, explosionType, GameEngine.AlienDyingTicks, x, y, alienExplodeColors);
        }

        /// <summary>
        /// The exploding alien's end: it dies without score, and costs the player time if close.
        /// </summary>
        private void Explode(GameTime gameTime)
        {
            StartDying(Explosion.Type.Spray);
            if (!game.gameEngine.Player.Dying && IsPlayerNear(BlastDistance))
                game.gameEngine.Damage(gameTime, GameEngine.PlayerAlienTimePenalty);
        }

        /// <summary>
        /// Shots leave from the side faced, as the player's do. Easy and Normal halve shot speeds
        /// and double the delays, as enemy guns do.
        /// </summary>
        private void FireGun(Player player)
        {
            if (firingTicks > 0)
                firingTicks--;
            if (fireCount > 0)
            {
                fireCount--;
                return;
            }
            if (player.Dying)
                return;

            bool inRow = Math.Abs(player.Y - y) < 24 && Math.Abs(player.X - x) < SightDistance;
            bool slower = game.gameEngine.Difficulty == GameMain.Difficulty.Easy ||
                game.gameEngine.Difficulty == GameMain.Difficulty.Normal;
            double multiplier = slower ? 0.5 : 1.0;

            switch (type)
            {
                case Type.OneShotAlien:
                case Type.OneShotFasterAlien:
                case Type.SprayAlien:
                    if (!inRow)
                        return;
                    break;
                case Type.HomingAlien:
                    if (!IsPlayerNear(SightDistance))
                        return;
                    break;
                default:
                    return;
            }

            // Turn to the player before firing
            faceDirection = player.X < x ? Direction.Left : Direction.Right;
            int fireX = faceDirection == Direction.Left ? x - 6 : x + 24;
            int fireY = y + 12 - 2;
            if (faceDirection == Direction.Left)
                multiplier = -multiplier;

            game.audioManager.PlaySound(AudioManager.Sound.AlienBullet, fireX, fireY);
            switch (type)
            {
                case Type.OneShotAlien:
                    game.gameEngine.AddParticle(new Particle(game, fireX, fireY, Particle.Type.LargeDot, Particle.Conduct.Evil, oneShotColor, 4 * multiplier, 0));
                    fireCount = 120;
                    break;

                case Type.OneShotFasterAlien:
                    game.gameEngine.AddParticle(new Particle(game, fireX, fireY, Particle.Type.LargeDot, Particle.Conduct.Evil, oneShotFasterColor, 4 * multiplier, 0));
                    fireCount = 50;
                    break;

                case Type.SprayAlien:
                    // Five at once, spread up to 1.5 px per tick up or down
                    for (int i = 0; i < 5; i++)
                        game.gameEngine.AddParticle(new Particle(game, fireX, fireY, Particle.Type.SmallDot, Particle.Conduct.Evil, sprayColor, 4 * multiplier, game.random.Next(-1500, 1500) / 1000.0 * Math.Abs(multiplier)));
                    fireCount = 90;
                    break;

                case Type.HomingAlien:
                    double accel = 0.08 * Math.Abs(multiplier);
                    double maxVel = 4.0 * Math.Abs(multiplier);
                    game.gameEngine.AddParticle(new HomingParticle(game, fireX, fireY, Particle.Type.LargeDot, Particle.Conduct.Evil, homingColor, 4 * multiplier, game.random.Next(-3000, 0) / 1000.0 * Math.Abs(multiplier), accel, accel, maxVel, maxVel));
                    fireCount = 120;
                    break;
            }
            if (slower)
                fireCount *= 2;
            firingTicks = FiringTicks;
        }

        #endregion
    }
}
