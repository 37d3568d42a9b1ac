/*
 * Simulates the player sprite on a grid of 24-pixel cells: stick-driven movement, tile actions,
 * block placing, a jetpack particle trail, gun fire, controller rumble and a dying sequence.
 * PreUpdate saves the old position, reads input through CheckMovement while alive and blanks the
 * sprite at rect. PostUpdate then steps x and y by the chosen speed, redraws at the new rect and
 * fires if a fire input is held, so the two calls work as a pair. Direction changes are taken only
 * when x and y are both multiples of 24; between cells the player keeps going. Kill and Damage
 * advance deadState, which PostUpdate plays out.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using AqualibriumLevelData;

namespace Aqualibrium
{
    public class Player
    {
        #region Constants

        /// <summary>
        /// Kill moves NotDead to Dying. PostUpdate moves Dying to Dead once the death explosion
        /// finishes, then counts down before calling gameEngine.Dead().
        /// </summary>
        public enum DeadState
        {
            NotDead = 0,
            Dying = 1,
            Dead = 2
        };

        /// <summary>
        /// Selects the FireGun branch: None fires nothing, and the others differ in particle kind,
        /// spread, sound throttling and the fireCount cooldown they set.
        /// </summary>
        public enum GunType
        {
            None = 0,
            OneShot = 1,
            FastOneShot = 2,
            ShortSpray = 3,
            SlowSpray = 4,
            FastSpray = 5,
            MegaSpray = 6,
            UberSpray = 7
        };

        private const int ActionCount = 30;
        private const int PlayerStartX = 16;
        private const int PlayerStartY = 41;
        private const float DeathVibrate = 1.0f;
        private const float DamageVibrate = 0.5f;
        private const float BlockVibrate = 0.2f;
        private const int BlockTicks = 10;
        
        #endregion

        #region Game Variables

        private GameMain game;
        /// <summary>
        /// Signed pixels added to x (and playerSpeedY to y) in PostUpdate. Input only ever sets ±2
        /// or ±4, negative meaning left or up, so both divide the 24-pixel cell.
        /// </summary>
        int playerSpeedX = 4;
        int playerSpeedY = 4;
        Rectangle rect;
        int oldX;
        int oldY;
        int x;
        int y;
        /// <summary>
        /// Side of the last triggered tile action. It stops that side retriggering until
        /// actionCount runs out or the player turns.
        /// </summary>
        Direction action;
        /// <summary>
        /// Only ever Left or Right in this class. It picks the sprite, the gun muzzle and the
        /// fallback side for block placing.
        /// </summary>
        Direction faceDirection;
        Direction direction;
        /// <summary>
        /// Jetpack size passed to the sprite lookup, kept within 0 to 4: horizontal moves raise it,
        /// vertical moves lower it and idling decays it.
        /// </summary>
        int fly;
        int actionCount;
        Color[] playerExplodeColors = new Color[] { new Color(187, 255, 255), new Color(187, 187, 187) };
        Color playerGunOneShotColor = new Color(255, 255, 255);
        Color playerGunFastOneShotColor = new Color(51, 255, 187);
        Color playerGunShortSprayColor = new Color(255, 119, 187);
        Color playerGunSlowSprayColor = new Color(255, 255, 119);
        Color playerGunFastSprayColor = new Color(238, 34, 170);
        Color playerGunMegaSprayColor = new Color(51, 255, 187);
        Color playerGunUberSprayColor = new Color(255, 255, 255);
        /// <summary>
        /// Indexed by casting Direction, and refreshed for the four neighbour cells on every
        /// tile-aligned CheckMovement.
        /// </summary>
        bool[] allowedDirections = new bool[5];
        bool[] allowedActions = new bool[5];
        /// <summary>
        /// Idle decay bookkeeping for fly: stoppedMovingTime marks the start of an idle spell or
        /// the last time fly was reduced.
        /// </summary>
        bool stoppedMoving;
        double stoppedMovingTime;
        bool jetpackTick;
        /// <summary>
        /// Shared by the easy-mode damage puff and the death effect. A new one replaces any running
        /// one, and PostUpdate drops it once it is Dead.
        /// </summary>
        Explosion explosion;
        /// <summary>
        /// Latch for the place-block inputs: a press is acted on only after this has been cleared
        /// by seeing every such input released on a tile-aligned tick.
        /// </summary>
        bool placeBlockPressed;
        /// <summary>
        /// True between an accepted PlaceBlockPre and the PlaceBlockPost that runs once the player
        /// has a travel direction. placeBlockX and placeBlockY hold the player's own cell at the
        /// time of the press.
        /// </summary>
        bool placeBlockPending;
        int placeBlockX;
        int placeBlockY;
        bool vibrating;
        int vibrateTicks;

        #endregion

        #region Public Variables
        
        public Rectangle Rect
        {
            get { return rect; }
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
        
        public GunType Gun
        {
            set { gun = value; }
        }

        /// <summary>
        /// Corners are inclusive: a sprite at x=384 spans 384 to 407 and does not reach the cell
        /// that starts at 408.
        /// </summary>
        public BoundingBox BBox
        {
            get { return new BoundingBox(new Vector3(x, y, 0), new Vector3(x + 24 -1, y + 24 - 1, 0)); }
        }

        public bool Dying
        {
            get { return deadState != DeadState.NotDead; }
        }

        /// <summary>
        /// Once FireGun sets fired, nothing in this class clears it, so this reports whether a shot
        /// has cooled down since construction.
        /// </summary>
        public bool Fired
        {
            get { return fired; }
        }

        public bool PlaceBlockPressed
        {
            set { placeBlockPressed = value; }
        }
        
        #endregion

        #region Private Variables

        DeadState deadState;
        /// <summary>
        /// deadTime holds milliseconds when set by Kill, but is reused as a per-call countdown once
        /// the state reaches Dead.
        /// </summary>
        double deadTime;
        GunType gun;
        int fireCount;
        int soundCount;
        int damageSoundCount;
        bool fired;

        #endregion
		#region Public Methods

        /// <summary>
        /// 384 and 984 are cells 16 and 41 (PlayerStartX and PlayerStartY) times 24. The player
        /// therefore starts tile aligned, which CheckMovement needs before it reads any direction.
        /// </summary>
        public Player(GameMain game)
        {
            // Set player state
            this.game = game;
            x = 384;
            y = 984;

            rect = new Rectangle(x, y, 24, 24);
            faceDirection = Direction.Right;
            direction = Direction.None;
            fly = 0;
            action = Direction.None;
            stoppedMoving = true;
            jetpackTick = false;
            deadState = DeadState.NotDead;
            gun = GunType.None;
            actionCount = 0;
            fireCount = 0;
            soundCount = 0;
            fired = false;
            // Starting latched means a place-block input already held at start is ignored until it
            // is seen released.
            placeBlockPressed = true;
            placeBlockPending = false;
        }

        public void Draw()
        {
            // Draw the player sprite to the offscreen buffer
            Rectangle sourceRect;
            // The frame depends on facing, whether a gun is held, the jetpack size and whether an
            // action is counting down. The lookup fills sourceRect.
            ColorWrapper wrap = game.tileManager.GetPlayerColorWrapper(faceDirection, gun != GunType.None, fly, actionCount != 0, out sourceRect);
            game.gameEngine.MainArea.Copy(wrap, rect, sourceRect);
        }

        public void Vibrate(int ticks, float vibrate)
        {
	        // With vibration off nothing happens, so vibrating stays false and PreUpdate never
	        // sends a stop.
	        if (game.playerManager.Data.vibrate)
	        {
	            vibrating = true;
	            // A new call replaces the running rumble's length and strength. PreUpdate keeps
	            // the motors on for ticks plus one calls, so Vibrate(1, ...) lasts two.
	            vibrateTicks = ticks;
	            GamePad.SetVibration(game.PlayerIndex, vibrate, vibrate);
	        }
        }

        public void Kill(GameTime gameTime)
        {
            if (deadState != DeadState.NotDead || game.gameEngine.Invincible)
                return;
            
            // Set state to dying and vibrate the controller
            deadState = DeadState.Dying;
            // PostUpdate does not read this value while Dying, and overwrites it on entering Dead.
            deadTime = gameTime.TotalGameTime.TotalMilliseconds;
            Vibrate(60, DeathVibrate);
            game.audioManager.PlaySound(AudioManager.Sound.PlayerDeath, x, y);
            // Create an explosion effect of the player at the player position
            explosion = new Explosion(game, Explosion.Type.Fountain, 1 * 60, x, y, playerExplodeColors);
        }

        public void Damage(GameTime gameTime)
        {
            if (deadState != DeadState.NotDead || game.gameEngine.Invincible)
                return;
            
            // In easy mode, player is damaged, but not killed
            if (game.gameEngine.Difficulty == GameMain.Difficulty.Easy)
            {
                // damageSoundCount is set to 4 and counted down in PostUpdate, so the sound plays
                // at most once every four live PostUpdate calls, while the rumble and the puff
                // repeat on every call.
                if (damageSoundCount == 0)
                {
                    game.audioManager.PlaySound(AudioManager.Sound.Damage, x, y);
                    damageSoundCount = 4;
                }
                Vibrate(1, DamageVibrate);
                explosion = new Explosion(game, Explosion.Type.ExpandedFountain, 1, x, y, playerExplodeColors);
            }
            else
            {
                // In other difficulties, player is killed
                Kill(gameTime);
            }
        }
        
        public void PreUpdate(GameTime gameTime)
        {
            // Save the last position of the player for refresh
            oldX = x;
            oldY = y;
            
            // Stop vibration after the right number of ticks
            if (vibrating)
            {
                if (vibrateTicks > 0)
                    vibrateTicks--;
                else
                {
                    GamePad.SetVibration(game.PlayerIndex, 0, 0);
                    vibrating = false;
                }
            }
            
            // If the player is alive, check what the player is doing
            if (deadState == DeadState.NotDead)
                CheckMovement(gameTime);

            // Clear the player's last position in the offscreen buffer
            Rectangle sourceRect;
            // Blanks the 24 by 24 area at rect, which still holds the previous position because
            // PostUpdate moves rect only after stepping. In the Dying and Dead states PostUpdate
            // does not redraw, so the sprite stays erased while the explosion plays.
            ColorWrapper wrap = game.tileManager.GetMapColorWrapper((int)TileManager.MapItem.Blank, out sourceRect);
            game.gameEngine.MainArea.Copy(wrap, rect, sourceRect);

            // If the player is inside acid, kill it
            if (game.gameEngine.CheckSurroundingPixelsForDroplets(x, y, DropletType.Acid))
                game.gameEngine.Damage(gameTime, 10000000L);
        }
        
        public void PostUpdate(GameTime gameTime)
        {
            switch (deadState)
            {
                case DeadState.NotDead:
                    // Random flicker of the jetpack position
                    int jitter = game.random.Next(4) * 2;
                    // jitter is 0, 2, 4 or 6 pixels; velX drifts between -0.25 and 0.249.
                    double velX = (game.random.Next(500) - 250) / 1000.0;

                    // Pick a jetpack particle color
                    Color color;
                    switch (game.random.Next(6))
                    {
                        case 0: color = Color.OrangeRed; break;
                        case 1: color = Color.Yellow; break;
                        case 2: color = Color.Orange; break;
                        case 3: color = Color.Red; break;
                        case 4: color = Color.PaleVioletRed; break;
                        case 5:
                        default: color = Color.White; break;
                    }

                    // Noddy effect, move engine to front when facing right
                    int nx;
                    // When not moving sideways, the flame sits at x+20-jitter facing left or
                    // x+jitter facing right.
                    switch (faceDirection)
                    {
                        case Direction.Left:
                            nx = x + 24 - 4 - jitter;
                            break;
                        case Direction.Right:
                        default:
                            nx = x + jitter;
                            break;
                    }
                    
                    // Move player and process surrounding tiles
                    int ny;
                    // Left and Right both add playerSpeedX because its sign already encodes the
                    // direction; Up and Down work the same way with playerSpeedY.
                    switch (direction)
                    {
                        case Direction.Left:
                            x += playerSpeedX;
                            // x/24 floors to the cell the left edge now overlaps: a step from 384
                            // to 380 processes cell 15.
                            game.gameEngine.ProcessPlayerTile(x / 24, y / 24);
                            // Sideways travel moves the flame to the trailing edge and makes it
                            // drift away from the player.
                            nx = x + 24 + 2;
                            ny = y + 24 - 4 - jitter;
                            velX = 0.25;
                            break;
                        case Direction.Right:
                            x += playerSpeedX;
                            // The leading edge enters the next cell only when off the grid. From
                            // 384, 388%24 is 4, so cell 17 is processed; at 408 the sprite sits
                            // exactly in cell 17 and no call is made.
                            if( (x % 24) != 0 )
                                game.gameEngine.ProcessPlayerTile(x / 24 + 1, y / 24);
                            nx = x - 2;
                            ny = y + 24 - 4 - jitter;
                            velX = -0.25;
                            break;
                        case Direction.Up:
                            y += playerSpeedY;
                            game.gameEngine.ProcessPlayerTile(x / 24, y / 24);
                            ny = y + 24;
                            break;
                        case Direction.Down:
                            y += playerSpeedY;
                            // Same rule as Right, on y.
                            if ((y % 24) != 0)
                                game.gameEngine.ProcessPlayerTile(x / 24, y / 24 + 1);
                            ny = y + 24;
                            break;
                        default:
                            ny = y + 24;
                            break;
                    }
                    // Cooldowns tick down here, before FireGun below. A cooldown n set on one call
                    // lets the gun fire on the nth later call: OneShot's 24 fires every 24 calls,
                    // ShortSpray's 1 fires every call.
                    if (fireCount > 0)
                        fireCount--;
                    if (soundCount > 0)
                        soundCount--;
                    if (damageSoundCount > 0)
                        damageSoundCount--;
                    
                    // Create a particle every other tick
                    if (jetpackTick)
                    {
                        // The particle starts at (nx, ny) with drift velX and a vertical value of
                        // 0, 0.5, 1 or 1.5.
                        game.gameEngine.AddParticle(new AlphaAccelerationParticle(game, nx, ny, Particle.Type.SmallDot, Particle.Conduct.Neutral, color, velX, (game.random.Next(4) / 2.0), 0, 0.1, -8));
                        jetpackTick = false;
                    }
                    else
                        jetpackTick = true;

                    // Update player rectangle and redraw the sprite
                    rect.X = x;
                    // rect moves only here, after the step, so the next PreUpdate blanks exactly
                    // where this Draw paints.
                    rect.Y = y;
                    Draw();
                    
                    // Check if the player wants to fire the gun and fire it
                    if (game.inputManager.IsButtonDown(Buttons.RightTrigger) || game.inputManager.IsButtonDown(Buttons.B) || game.inputManager.IsKeyDown(Keys.Space))
                        FireGun(gameTime);
                    
                    // If the engine is exploding
                    if (explosion != null)
                    {
                        explosion.Update(gameTime);
                        if (explosion.Dead)
                            explosion = null;
                    }
                    break;
                
                // Kill, the only place that enters Dying, always creates explosion, so it is set
                // here.
                case DeadState.Dying:
                    // If the engine is exploding, wait till it stops
                    explosion.Update(gameTime);
                    if (explosion.Dead)
                    {
                        // Start 1 second timer to laugh at dead player
                        deadState = DeadState.Dead;
                        // From here deadTime counts calls, not milliseconds. After 60 decrementing
                        // calls the next call invokes gameEngine.Dead(), and so does every later
                        // call while the state stays Dead.
                        deadTime = 1 * 60;
                        explosion = null;
                    }
                    break;
                
                case DeadState.Dead:
                    // Wait till timer is up to restart level
                    if (deadTime > 0)
                        deadTime--;
                    else
                        game.gameEngine.Dead();
                    break;
            }
        }

        #endregion

        #region Private Methods
       
        /// <summary>
        /// Called only on a tile-aligned tick with nonzero dx. The speed is taken as given, so
        /// reversing direction happens only on the grid.
        /// </summary>
        private void DoPlayerDirectionX(GameTime gameTime, int dx, int dy)
        {
            // Set the direction left or right
            if (dx < 0)
                direction = Direction.Left;
            else if (dx > 0)
                direction = Direction.Right;
            else
                throw new Exception("Should never happen");
            
            // Set the horizontal speed
            playerSpeedX = dx;

            // Increase jetpack size
            if (fly < 4)
                fly++;
        }

        private void DoPlayerDirectionY(GameTime gameTime, int dx, int dy)
        {
            // Set the direction up or down
            if (dy < 0)
                direction = Direction.Up;
            else if (dy > 0)
                direction = Direction.Down;
            else
                throw new Exception("Should never happen");
            
            playerSpeedY = dy;

            // Decrease jetpack size
            if (fly > 0)
                fly--;
        }

        /// <summary>
        /// The throw is not reached from this class, since faceDirection is only Left or Right. The
        /// muzzle is 6 pixels left of the sprite or at its right edge, 10 pixels below its top, and
        /// multiplier flips the bullet's horizontal speed.
        /// </summary>
        private void GetBulletPosition(out int fireX, out int fireY, out int multiplier)
        {
            // Figure out the position to fire the gun from depending on the face direction
            switch (faceDirection)
            {
                case Direction.Left:
                    fireX = x - 6;
                    fireY = y + 12 - 2;
                    multiplier = -1;
                    break;

                case Direction.Right:
                    fireX = x + 24;
                    fireY = y + 12 - 2;
                    multiplier = 1;
                    break;
                
                case Direction.Up:
                default:
                    throw new Exception("Should never happen");
            }
        }

        /// <summary>
        /// The muzzle is computed even during cooldown. Each gun case plays a sound, adds one
        /// particle with horizontal speed 6 (8 for UberSpray) times multiplier, and sets fireCount.
        /// </summary>
        private void FireGun(GameTime gameTime)
        {
            // Get the position and multipler of the gun
            int fireX;
            int fireY;
            int multiplier;
            GetBulletPosition(out fireX, out fireY, out multiplier);
            
            // If the gun is ready to fire
            if (fireCount == 0)
            {
                // Depending on gun type fire the bullet
                switch (gun)
                {
                    case GunType.None:
                        break;
                    
                    case GunType.OneShot:
                        game.audioManager.PlaySound(AudioManager.Sound.PlayerGunOneShot, fireX, fireY);
                        game.gameEngine.AddParticle(new Particle(game, fireX, fireY, Particle.Type.LargeDot, Particle.Conduct.Good, playerGunOneShotColor, 6 * multiplier, 0));
                        fireCount = 4 * 6;
                        break;
                    
                    case GunType.FastOneShot:
                        game.audioManager.PlaySound(AudioManager.Sound.PlayerGunFastOneShot, fireX, fireY);
                        game.gameEngine.AddParticle(new Particle(game, fireX, fireY, Particle.Type.LargeDot, Particle.Conduct.Good, playerGunFastOneShotColor, 6 * multiplier, 0));
                        fireCount = 16;
                        break;

                    case GunType.ShortSpray:
                        // soundCount is shared with UberSpray. ShortSpray fires every call but
                        // sets it to 2, so its sound plays on every second shot.
                        if (soundCount == 0)
                        {
                            game.audioManager.PlaySound(AudioManager.Sound.PlayerGunShortSpray, fireX, fireY);
                            soundCount = 2;
                        }
                        // Next's upper bound is exclusive and the divisor is negative, so the
                        // vertical value runs from -1.999 to 2.0.
                        game.gameEngine.AddParticle(new AlphaAccelerationParticle(game, fireX, fireY, Particle.Type.LargeDot, Particle.Conduct.Good, playerGunShortSprayColor, 6 * multiplier, game.random.Next(-2000, 2000)/-1000.0, 0, 0, -10));
                        fireCount = 1;
                        break;

                    case GunType.SlowSpray:
                        game.audioManager.PlaySound(AudioManager.Sound.PlayerGunSlowSpray, fireX, fireY);
                        game.gameEngine.AddParticle(new Particle(game, fireX, fireY, Particle.Type.LargeDot, Particle.Conduct.Good, playerGunSlowSprayColor, 6 * multiplier, game.random.Next(-1000, 1000)/-1000.0));
                        fireCount = 2 * 6;
                        break;
                    
                    case GunType.FastSpray:
                        game.audioManager.PlaySound(AudioManager.Sound.PlayerGunFastSpray, fireX, fireY);
                        game.gameEngine.AddParticle(new Particle(game, fireX, fireY, Particle.Type.LargeDot, Particle.Conduct.Good, playerGunFastSprayColor, 6 * multiplier, game.random.Next(-2750, 2750)/-1000.0));
                        fireCount = 7;
                        break;
                    
                    case GunType.MegaSpray:
                        game.audioManager.PlaySound(AudioManager.Sound.PlayerGunMegaSpray, fireX, fireY);
                        game.gameEngine.AddParticle(new AccelerationParticle(game, fireX, fireY, Particle.Type.LargeDot, Particle.Conduct.Good, playerGunMegaSprayColor, 6 * multiplier, game.random.Next(-2000, 2000)/-1000.0, game.random.Next(-500, 500)/10000.0, game.random.Next(-500, 500)/10000.0));
                        fireCount = 3;
                        break;
                    
                    case GunType.UberSpray:
                        Particle.Type particleType;
                        // Next(0, 3) yields 0, 1 or 2, so the three particle kinds are equally
                        // likely.
                        switch (game.random.Next(0, 3))
                        {
                            case 0: particleType = Particle.Type.LargeDot; break;
                            case 1: particleType = Particle.Type.SmallDot; break;
                            default: particleType = Particle.Type.Star; break;
                        }
                        if (soundCount == 0)
                        {
                            game.audioManager.PlaySound(AudioManager.Sound.PlayerGunUberSpray, fireX, fireY);
                            // A cooldown of 2 with soundCount 4 fires every second call and sounds
                            // on every second shot.
                            soundCount = 4;
                        }
                        game.gameEngine.AddParticle(new Particle(game, fireX, fireY, particleType, Particle.Conduct.Good, playerGunUberSprayColor, 8 * multiplier, game.random.Next(-4000, 4000)/-1000.0));
                        fireCount = 2;
                        break;
                }
            }
            
            // If the gun counter is set, mark as fired
            if (fireCount > 0)
                fired = true;
        }
        
        /// <summary>
        /// Off the grid only speed, facing and action cancelling change. A new speed is taken
        /// mid-cell only if it has the same sign and the position divides by it. Moving right at 2
        /// from x=386, a request for 4 waits because 386%4 is 2, switches at 388, and reaches 408 =
        /// 17*24. Switching at 386 would give 390, 394 and so on, and skip every multiple of 24.
        /// </summary>
        private void CheckMovement(GameTime gameTime)
        {
            int dx = 0;
            int dy = 0;
            float px = game.inputManager.CheckX(gameTime);
            float py = game.inputManager.CheckY(gameTime);

            // Decide speed from vector input
            if (game.playerManager.Data.movement == PlayerManager.PlayerMovement.New)
            {
                // New mode gives two speeds per axis: px of -0.5 gives dx -2, -0.9 gives -4, and
                // 0.1 gives 0.
                if (px < -0.8f)
                    dx = -4;
                else if (px < -0.2f)
                    dx = -2;
                else if (px > 0.8f)
                    dx = 4;
                else if (px > 0.2f)
                    dx = 2;

                if (py < -0.8f)
                    dy = -4;
                else if (py < -0.2f)
                    dy = -2;
                else if (py > 0.8f)
                    dy = 4;
                else if (py > 0.2f)
                    dy = 2;
            }
            else
            {
                if (px <= -0.5f)
                    dx = -4;
                else if (px >= 0.5f)
                    dx = 4;

                if (py <= -0.5f)
                    dy = -4;
                else if (py >= 0.5f)
                    dy = 4;
            }

            // Allow speed setting only when at a grid aligned X
            if (dx < 0 && playerSpeedX < 0 && ( x % dx) == 0)
                playerSpeedX = dx;
            else if (dx > 0 && playerSpeedX > 0 && ( x % dx) == 0)
                playerSpeedX = dx;
            
            // Allow speed setting only when at a grid aligned Y
            if (dy < 0 && playerSpeedY < 0 && (y % dy) == 0)
                playerSpeedY = dy;
            else if (dy > 0 && playerSpeedY > 0 && (y % dy) == 0)
                playerSpeedY = dy;

            // Set or reset the face direction
            if (dx < 0)
            {
                // Turning away from a running action's side, or pressing vertically, cancels the
                // action at once, which ends the action pose and lets that side trigger again.
                faceDirection = Direction.Left;
                if (action == Direction.Right)
                {
                    action = Direction.None;
                    actionCount = 0;
                }
            }
            else if (dx > 0)
            {
                faceDirection = Direction.Right;
                if (action == Direction.Left)
                {
                    action = Direction.None;
                    actionCount = 0;
                }
            }
            else if (dy != 0)
            {
                action = Direction.None;
                actionCount = 0;
            }
            
            // Only process player movement and actions if tile aligned (x,y)
            if (x % 24 == 0 && y % 24 == 0)
            {
                // Get the tile player is currently in
                int tileX = x / 24;
                int tileY = y / 24;
                // Release and press are both sampled only on aligned ticks, so a tap that starts
                // and ends between grid positions is not seen.
                if (game.inputManager.IsButtonUp(Buttons.A) && game.inputManager.IsKeyUp(Keys.Enter) && game.inputManager.IsKeyUp(Keys.RightControl))
                    placeBlockPressed = false;
                // The target is the neighbour in the travel direction, or in the facing direction
                // when idle. Nothing here sets placeBlockPressed back to true, so while no block
                // is pending and an input is held, PlaceBlockPre is retried on each aligned tick.
                if (!placeBlockPressed && !placeBlockPending && (game.inputManager.IsButtonDown(Buttons.A) || game.inputManager.IsKeyDown(Keys.Enter) || game.inputManager.IsKeyDown(Keys.RightControl)))
                {
                    // Use helper depending on previous and next direction
                    if (direction == Direction.Left)
                        placeBlockPending = game.gameEngine.PlaceBlockPre(tileX - 1, tileY);
                    else if (direction == Direction.Right)
                        placeBlockPending = game.gameEngine.PlaceBlockPre(tileX + 1, tileY);
                    else if (direction == Direction.Up)
                        placeBlockPending = game.gameEngine.PlaceBlockPre(tileX, tileY - 1);
                    else if (direction == Direction.Down)
                        placeBlockPending = game.gameEngine.PlaceBlockPre(tileX, tileY + 1);
                    else if (faceDirection == Direction.Left)
                        placeBlockPending = game.gameEngine.PlaceBlockPre(tileX - 1, tileY);
                    else if (faceDirection == Direction.Right)
                        placeBlockPending = game.gameEngine.PlaceBlockPre(tileX + 1, tileY);
                    // The remembered cell is the player's own, not the neighbour checked above.
                    if (placeBlockPending)
                    {
                        Vibrate(BlockTicks, BlockVibrate);
                        placeBlockX = tileX;
                        placeBlockY = tileY;
                    }
                }
                
                // Find out which directions can be traveled in
                allowedDirections[(int)Direction.Left] = game.gameEngine.IsTilePlayerNavigable(tileX - 1, tileY);
                allowedDirections[(int)Direction.Right] = game.gameEngine.IsTilePlayerNavigable(tileX + 1, tileY);
                allowedDirections[(int)Direction.Up] = game.gameEngine.IsTilePlayerNavigable(tileX, tileY - 1);
                allowedDirections[(int)Direction.Down] = game.gameEngine.IsTilePlayerNavigable(tileX, tileY + 1);
                
                // Find out which ways an action can be performed
                allowedActions[(int)Direction.Left] = game.gameEngine.IsTilePlayerActionable(tileX - 1, tileY);
                allowedActions[(int)Direction.Right] = game.gameEngine.IsTilePlayerActionable(tileX + 1, tileY);
                allowedActions[(int)Direction.Up] = game.gameEngine.IsTilePlayerActionable(tileX, tileY - 1);
                allowedActions[(int)Direction.Down] = game.gameEngine.IsTilePlayerActionable(tileX, tileY + 1);

                // The countdown runs only on aligned ticks, and reaching 0 clears action before
                // the trigger below. Holding toward an actionable cell therefore calls
                // ProcessPlayerAction again every 30 aligned ticks.
                if (actionCount > 0)
                {
                    actionCount--;
                    if (actionCount == 0)
                        action = Direction.None;
                }

                // Actions need pure horizontal input and are checked before the navigability
                // filter, so pushing into a cell that is actionable but not navigable still
                // triggers them.
                if (dy == 0)
                {
                    // Check which direction was pressed
                    if (dx < 0 && allowedActions[(int)Direction.Left] && action != Direction.Left)
                    {
                        game.gameEngine.ProcessPlayerAction(tileX - 1, tileY);
                        action = Direction.Left;
                        actionCount = ActionCount;
                    }
                    if (dx > 0 && allowedActions[(int)Direction.Right] && action != Direction.Right)
                    {
                        game.gameEngine.ProcessPlayerAction(tileX + 1, tileY);
                        action = Direction.Right;
                        actionCount = ActionCount;
                    }
                }

                // Clear direction if its not allowed
                if (dx < 0 && !allowedDirections[(int)Direction.Left])
                    dx = 0;
                if (dx > 0 && !allowedDirections[(int)Direction.Right])
                    dx = 0;
                if (dy < 0 && !allowedDirections[(int)Direction.Up])
                    dy = 0;
                if (dy > 0 && !allowedDirections[(int)Direction.Down])
                    dy = 0;

                // With both axes pressed and allowed, the player turns onto the axis other than
                // its current one. When direction is None, neither branch runs and the player does
                // not start moving this tick.
                if (dx != 0 && dy != 0)
                {
                    // Prefer switch to where it was going
                    switch (direction)
                    {
                        case Direction.Left:
                        case Direction.Right:
                            DoPlayerDirectionY(gameTime, dx, dy);
                            break;
                        case Direction.Down:
                        case Direction.Up:
                            DoPlayerDirectionX(gameTime, dx, dy);
                            break;
                    }
                }
                else if (dx != 0)
                    DoPlayerDirectionX(gameTime, dx, dy);
                else if (dy != 0)
                    DoPlayerDirectionY(gameTime, dx, dy);
                else
                {
                    // fly drops by one each time more than 100 ms have passed since
                    // stoppedMovingTime. stoppedMoving is cleared only once fly is 0, so a fresh
                    // start time is recorded only after a full decay; otherwise the stored time is
                    // compared as it stands.
                    direction = Direction.None;
                    if (fly > 0)
                    {
                        if (!stoppedMoving)
                        {
                            stoppedMoving = true;
                            stoppedMovingTime = gameTime.TotalGameTime.TotalMilliseconds;
                        }
                        if (gameTime.TotalGameTime.TotalMilliseconds > (stoppedMovingTime + 100))
                        {
                            fly--;
                            stoppedMovingTime = gameTime.TotalGameTime.TotalMilliseconds;
                        }
                    }
                    else
                        stoppedMoving = false;
                }
                
                // Clear the alien active map, incase player moving where alien is
                switch (direction)
                {
                    case Direction.Left:
                        game.gameEngine.AlienActiveMap[tileX - 1, tileY] = 0;
                        break;
                    case Direction.Right:
                        game.gameEngine.AlienActiveMap[tileX + 1, tileY] = 0;
                        break;
                    case Direction.Up:
                        game.gameEngine.AlienActiveMap[tileX, tileY - 1] = 0;
                        break;
                    case Direction.Down:
                        game.gameEngine.AlienActiveMap[tileX, tileY + 1] = 0;
                        break;
                }

                // This runs after direction is decided, so a block accepted while already
                // travelling is placed on the same tick. If the player stays idle it waits, and
                // meanwhile no new PlaceBlockPre is tried.
                if (placeBlockPending && direction != Direction.None)
                {
                    game.gameEngine.PlaceBlockPost(placeBlockX, placeBlockY);
                    placeBlockPending = false;
                }
            }
        }
        
        #endregion
    }
}
