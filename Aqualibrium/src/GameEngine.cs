/*
 * Runs one level of a falling-liquid puzzle game. Startup makes a working copy of the level's tile
 * map and paints the whole map into a pixel buffer (mainArea). It also builds taps, doors, guns,
 * plungers, pink tiles and alien launchers from the tiles. Each Update call works from a state:
 * normal play moves the player, aliens, droplets and other objects in a fixed order, and the pixel
 * buffer also acts as the physics surface, because liquid and droplets are found by reading pixel
 * colours. Draw copies a 544-row window of that buffer, chosen by plotY, into one of two textures,
 * then draws the gauges, score, tutorial box and state screens on top. Elapsed time is counted in
 * 100-nanosecond ticks, and penalties are added to it; finishing, running out of time and dying
 * all start asynchronous saves that the non-normal states wait on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Aqualibrium
{
	public class GameEngine
	{
		// Key presses
		private const int KeyFirstTicks = 30;
		/// <summary>
		/// Menu key repeat, counted in calls to Move: a fresh press moves the selection at once, a
		/// held key moves it again after 30 calls, and after that every 8 calls.
		/// </summary>
		private const int KeyRepeatTicks = 8;

		// Gameplay
		public const double DefaultGravity = 0.1;
		public const int PlayerDyingTicks = 60;
		public const int PlayerDamageTicks = 1;
		public const int AlienDyingTicks = 30;
		// 1.0 seconds
		public const long PlayerAcidTimePenalty = 10000000;
		// 8.0 seconds
		public const long PlayerBulletTimePenalty = 80000000;
		// 1.0 seconds
		public const long PlayerAlienTimePenalty = 10000000;

		// Status screen
		private const int StatusBoxWidth = 460;
		/// <summary>
		/// Height of a status box before any text lines; each state adds a multiple of 38, the text
		/// line height used throughout. For example, time up uses 50 + 5 × 38 = 240 and the
		/// missing-storage message uses 50 + 8 × 38 = 354.
		/// </summary>
		private const int StatusBoxInitialHeight = 50;

		// Pause screen
		private const int PauseBoxWidth = 252;
		private const int PauseBoxHeight = 240;

		// Scoring
		public const int PinkTileScore = 3;
		/// <summary>
		/// ProcessPlayerTile adds these when the player collects a stopper (MetalScore), a gun
		/// (GunPickupScore) or a player-placed NewBlock tile (NewBlockScore); collecting a level
		/// Block tile adds nothing.
		/// </summary>
		public const int MetalScore = 2;
		public const int PlungerScore = 2;
		public const int GunPickupScore = 5;
		public const int AlienDeathScore = 2;
		public const int NewBlockScore = 2;

		// Droplet collection
		private const int DropletCollectionX = 512;
		// 0.1 seconds
		private const long BadDropletTimePenalty = 1000000;

		// Tap indicator pattern
		// 5.0 seconds
		private const long TapChooseTime = 50000000;
		/// <summary>
		/// Height of each of the two horizontal strips that Draw uploads separately: 544 / 2 = 272
		/// rows. The static divisions field is set before any instance field is initialised, so it
		/// does not matter that it is declared further down.
		/// </summary>
		private readonly int divisionHeight = 544 / divisions;

		// Positions of certain components of the status bar
		private const int StatusLiquidBarX = 162;
		private const int StatusLiquidBarY = 32;
		private const int StatusLiquidX = 168;
		private const int StatusLiquidY = 192;
		/// <summary>
		/// Full pixel height of the collected-liquid gauge. ProcessDroplet uses it to decide when
		/// to award a point, and Draw scales dropletsCollected against it.
		/// </summary>
		private const int StatusLiquidHeight = 160;
		private const int StatusTimeBarX = 162;
		private const int StatusTimeBarY = 212;
		private const int StatusEnergyX = 206;
		private const int StatusEnergyY = 540;
		private const int StatusTimeX = 170;
		private const int StatusTimeY = 374;
		/// <summary>
		/// Full pixel height of the time gauge; Draw scales timeElapsed and the award times against
		/// timeAllowed to get bar and marker heights inside this span.
		/// </summary>
		private const int StatusTimeHeight = 162;
		private const int MiniBlockX = 162;
		private const int MiniBlockY = 508;
		private const int ScoreX = 738;
		private const int ScoreY = 502;

		// Position of game area relative to screen
		private const int GameAreaOffsetX = 192;
		private const int GameAreaOffsetY = 24;

		// Positions of the game area relative to the map
		public const int MapOffsetX = 0;
		/// <summary>
		/// Upper clamp for plotY in CalculatePlotPosition, so the view never scrolls above the top
		/// of the map.
		/// </summary>
		public const int MapOffsetY = 0;
		private const int DefaultPlotX = 0;

		// States
		private enum State
		{
			/// <summary>
			/// Only Normal runs gameplay; every other state freezes the map and draws a box over
			/// it. GameOver and TimeUp share UpdateLevelFailure, and Update also drives pending
			/// saves for every state except Normal.
			/// </summary>
			Normal,
			Paused,
			LevelComplete,
			Purchase,
			GameOver,
			TimeUp
		}

		private GameMain game;

		// Colours
		private Color DefaultColor = Color.LightGreen;
		private Color SelectedColor = Color.White;

		// Painter's algorithm textures
		private Texture2D[] mainTextures;
		private Rectangle[] mainTexRectangles;
		/// <summary>
		/// Update flips these between 0 and 1 on each call, so Draw fills
		/// mainTextures[drawTexture], a different texture from the one filled on the previous
		/// frame.
		/// </summary>
		private int updateTexture;
		private int drawTexture;

		// Differing maps for different types of characters
		byte[,] map;
		/// <summary>
		/// Per-tile byte grids the same size as map; UpdateStartupLevelLoad fills every cell of the
		/// active map with the Wall value and every cell of the passive map with 0.
		/// </summary>
		byte[,] alienActiveMap;
		byte[,] alienPassiveMap;

		// General level information
		private DropletType liquidType;
		/// <summary>
		/// Blocks the player is carrying. It starts at the level's Blocks value, goes up on Block
		/// and NewBlock pickups and down in PlaceBlockPost; Draw shows one mini block per unit.
		/// </summary>
		private int blockCount;
		private int maxDroplets;
		public int MaxDroplets { get { return maxDroplets; } }
		private long timeAllowed;
		/// <summary>
		/// Droplets needed to finish the level; collection stops counting at this number, and
		/// UpdateNormal treats reaching it as completion.
		/// </summary>
		private int dropletsToComplete;

		// Alien population limits
		private int alienCount;
		/// <summary>
		/// Number of aliens of each kind that AddAlien has accepted. OneShot, OneShotFaster, Spray
		/// and Homing aliens all share otherAliens and maxOtherAliens. A maximum of 0 means that
		/// kind has no limit.
		/// </summary>
		private int sleepyAliens;
		private int explodingAliens;
		private int speedyAliens;
		private int otherAliens;
		private int maxSleepyAliens;
		private int maxExplodingAliens;
		private int maxSpeedyAliens;
		private int maxOtherAliens;

		/// <summary>
		/// Pause menu selection: 0 resumes, 1 restarts the level and 2 quits to the main menu. Move
		/// wraps it within 0 to 2, and DrawPaused lists the items in the same order.
		/// </summary>
		private int menuPosition;

		private Direction keyHeld;
		/// <summary>
		/// Calls left before a held direction moves the selection again; set to KeyFirstTicks on a
		/// new press and to KeyRepeatTicks after each repeat.
		/// </summary>
		private int downTicks;

		private int tutorialStep;
		private int tutorialBoxX;
		private int tutorialBoxY;
		private int tutorialBoxWidth;
		private int tutorialBoxHeight;
		private List<string> tutorialTexts;
		private int tutorialFrameCount;
		/// <summary>
		/// Fast-forward handshake for the tutorial: 0 is idle, 1 means a WaitForFastForward step is
		/// waiting, and 2 means UpdateNormal saw the shoulder button while it was 1, which lets the
		/// step finish.
		/// </summary>
		private int tutorialFastForward;

		StorageManagerRequest levelSetRequest;
		StorageManagerRequest playerSaveRequest;

		// Action and back strings
		private string actionText;
		private string backText;
		private string recordsText;

		/// <summary>
		/// Current screen; Update and Draw both switch on it, and Startup resets it to Normal.
		/// </summary>
		private State state;

		private Level levelData;

		private ColorWrapper mainArea;

		/// <summary>
		/// Offset of the map within the view. plotX stays at DefaultPlotX, and plotY is 0 or
		/// negative, so -plotY is the first map row Draw copies.
		/// </summary>
		private int plotX;
		private int plotY;

		/// <summary>
		/// Pixel row that marks the bottom of the droplets' fall, two tiles above the map's last
		/// row: for a map 45 rows tall it is 43 × 24 = 1032. ProcessDroplet acts on a droplet whose
		/// Y + 2 equals this row.
		/// </summary>
		private int dropletDestructionY;
		private int dropletsCollected;

		public LevelSet LevelSet { get; set; }
		public int Level { get; set; }
        public int StartLevel { get; set; }
        public bool Invincible { get; set; }
		public GameMain.Difficulty Difficulty { get; set; }

		/// <summary>
		/// Set by RecalculateMedals when a completion award unlocks; UpdateLevelComplete then sends
		/// the player to the credits and clears the flag.
		/// </summary>
		private bool gameComplete = false;
		private bool levelPreviouslyCompleted = false;

		private List<Droplet> droplets;
		public List<Droplet> Droplets { get { return droplets; } }
		private List<Tap> taps;
		/// <summary>
		/// Taps that ChooseTap may still pick. Map rendering fills it with every tap, and ChooseTap
		/// refills it from taps whenever it runs empty.
		/// </summary>
		private List<Tap> pendingTaps;
		private List<PinkTile> pinkTiles;
		private List<Plunger> plungers;
		private List<Particle> particles;
		private List<Gun> guns;
		private List<MotionSquare> motionSquares;
		private List<Door> doors;
		private List<Alien> aliens;
		private List<AlienLauncher> alienLaunchers;

		public ColorWrapper MainArea { get { return mainArea; } }

		private Player player;

		public Player Player { get { return player; } }
		public List<Alien> Aliens { get { return aliens; } }
		public byte[,] AlienActiveMap { get { return alienActiveMap; } }
		public byte[,] AlienPassiveMap { get { return alienPassiveMap; } }

		// Tap selection pattern
		private Tap currentTap;
		private Random tapRandom;
		/// <summary>
		/// Updates left before ChooseTap picks the next tap; UpdateNormal counts it down once per
		/// call and calls ChooseTap when it reaches 0.
		/// </summary>
		private int tapTicks;

		public Random TapRandom { get { return tapRandom; } }

		// Time
		private long timeElapsed;

		// Colour constants
		private Color waterColor = DropletColor.GetColor(DropletType.Water, 0);
		/// <summary>
		/// Shade 0 colour of each droplet type. IsLiquidPixel and CheckDropletWord compare pixel
		/// reads for exact equality against these, so liquid is recognised only by exact colour.
		/// </summary>
		private Color acidColor = DropletColor.GetColor(DropletType.Acid, 0);
		private Color yellowColor = DropletColor.GetColor(DropletType.Yellow, 0);
		private Color blueColor = DropletColor.GetColor(DropletType.Blue, 0);
		private Color greenColor = DropletColor.GetColor(DropletType.Green, 0);

		/// <summary>
		/// Reused list of droplets near the player; UpdateNormal clears and refills it on each pass
		/// and draws them again after the tiles are replotted.
		/// </summary>
		private List<Droplet> dirtyDroplets = new List<Droplet>();

		private long updateTime;
		private long drawTimeReal;

		/// <summary>
		/// True from SaveAllData until Update finds the storage manager idle with neither request
		/// reporting a missing device. While it is set, the end screens show a saving message and
		/// ignore input.
		/// </summary>
		private bool savingData;

		private int scoreRecord;
		private double timeRecord;
		/// <summary>
		/// Best online score and time read from the highscore table on completion. Like the local
		/// records, they default to 0 and 1000 seconds when the table is empty.
		/// </summary>
		private int scoreOnlineRecord;
		private double timeOnlineRecord;

		public int Score { get { return score; } set { score = value; } }

		/// <summary>
		/// Height in pixels of the centred status box; the state that opens a box sets it.
		/// oldStatusBoxHeight keeps the previous height while the missing-storage message replaces
		/// it.
		/// </summary>
		private int statusBoxHeight;
		private int oldStatusBoxHeight;
		private Award scoreAward;
		private Award timeAward;

		/// <summary>
		/// Defaults to Hard difficulty and level 0. The caller sets LevelSet, Level and Difficulty
		/// before Startup.
		/// </summary>
		public GameEngine(GameMain game)
		{
			this.game = game;
			Difficulty = GameMain.Difficulty.Hard;
			StartLevel = 0;
			score = 0;
		}

		public void LoadContent()
		{
		}

		/// <summary>
		/// Plot a tile, from an offset, with certain dimensions. Don't use this method unless you have to.
		/// </summary>
		/// <param name="tile"></param>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <param name="offX"></param>
		/// <param name="offY"></param>
		/// <param name="width"></param>
		/// <param name="height"></param>
		public void PlotTileRaw(int tile, int x, int y, int offX, int offY, int width, int height)
		{
			// A zero width or height ends the call before any tile lookup, and if the tile manager
			// returns no wrapper, nothing is drawn.
			if (width == 0 || height == 0)
			{
				return;
			}

			ColorWrapper tileWrapper = game.tileManager.GetMapColorWrapper(tile, offX, offY, out Rectangle sourceRectangle);
			if (tileWrapper != null)
			{
				Rectangle destRectangle = new(x, y, width, height);

				// Blank tiles are copied with copyMode false and all other tiles with true, so
				// blanking a cell goes through a different Copy mode than drawing an item.
				bool copyMode = tile != (int)TileManager.MapItem.Blank;

				mainArea.Copy(tileWrapper, destRectangle, sourceRectangle, copyMode);
			}
		}

		/// <summary>
		/// Plot a tile, from an offset, with certain dimensions. Don't use this method unless you have to.
		/// </summary>
		/// <param name="tile"></param>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <param name="offX"></param>
		/// <param name="offY"></param>
		/// <param name="width"></param>
		/// <param name="height"></param>
		public void PlotTileRaw(TileManager.MapItem tile, int x, int y, int offX, int offY, int width, int height)
		{
			PlotTileRaw((int)tile, x, y, offX, offY, width, height);
		}

		/// <summary>
		/// Plot a tile, with certain dimensions.
		/// </summary>
		/// <param name="tile"></param>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <param name="width"></param>
		/// <param name="height"></param>
		public void PlotTileRaw(TileManager.MapItem tile, int x, int y, int width, int height)
		{
			PlotTileRaw((int)tile, x, y, 0, 0, width, height);
		}

		/// <summary>
		/// Plot a tile.
		/// </summary>
		/// <param name="tile"></param>
		/// <param name="x"></param>
		/// <param name="y"></param>
		public void PlotTileRaw(int tile, int x, int y)
		{
			// The single-tile overloads use MapTileWidth and MapTileHeight (24) as both the tile
			// size and the tile-to-pixel factor.
			PlotTileRaw(tile, x, y, 0, 0, TileManager.MapTileWidth, TileManager.MapTileHeight);
		}

		/// <summary>
		/// Plot a tile.
		/// </summary>
		/// <param name="tile"></param>
		/// <param name="x"></param>
		/// <param name="y"></param>
		public void PlotTileRaw(TileManager.MapItem tile, int x, int y)
		{
			PlotTileRaw((int)tile, x, y);
		}

		/// <summary>
		/// Plot a tile, positioned according to location and reference tile height/width.
		/// </summary>
		/// <param name="tile"></param>
		/// <param name="x"></param>
		/// <param name="y"></param>
		public void PlotTile(int tile, int x, int y)
		{
			// Converts tile coordinates to pixels in mainArea, for example tile (3, 5) is drawn at
			// pixel (72, 120). The tile value is used as it stands, including its high bit.
			PlotTileRaw(tile, x * TileManager.MapTileWidth, y * TileManager.MapTileHeight);
		}

		/// <summary>
		/// Plot a tile, positioned according to location and reference tile height/width.
		/// </summary>
		/// <param name="tile"></param>
		/// <param name="x"></param>
		/// <param name="y"></param>
		public void PlotTile(TileManager.MapItem tile, int x, int y)
		{
			PlotTile((int)tile, x, y);
		}

		/// <summary>
		/// Plot an edge tile, positioned according to location and reference tile height/width.
		/// </summary>
		/// <param name="tile"></param>
		/// <param name="x"></param>
		/// <param name="y"></param>
		public void PlotEdge(TileManager.EdgeItem tile, int x, int y)
		{
			// Draws one corner or side piece into a full tile cell over whatever is already there;
			// UpdateStartupMapRender can draw several pieces into the same wall cell.
			ColorWrapper tileWrapper = game.tileManager.GetEdgeColorWrapper(tile, out Rectangle sourceRectangle);
			if (tileWrapper != null)
			{
				Rectangle destRectangle = new(x * TileManager.MapTileWidth, y * TileManager.MapTileHeight, TileManager.MapTileWidth, TileManager.MapTileHeight);

				mainArea.Copy(tileWrapper, destRectangle, sourceRectangle);
			}
		}

		/// <summary>
		/// Compares the raw map byte without masking, so only exactly Blank or AlienMesh cells let
		/// an alien through.
		/// </summary>
		public bool IsTileAlienNavigable(int x, int y)
		{
			switch ((TileManager.MapItem)map[x, y])
			{
				case TileManager.MapItem.Blank:
				case TileManager.MapItem.AlienMesh:
					return true;
			}

			return false;
		}

		public bool IsTilePlayerNavigable(int x, int y)
		{
			// Also compares the raw byte, unlike IsTilePlayerActionable. Pickups count as
			// navigable so that the player can walk onto them and ProcessPlayerTile can collect
			// them.
			switch ((TileManager.MapItem)map[x, y])
			{
					case TileManager.MapItem.Blank:
				case TileManager.MapItem.StopperUp:
				case TileManager.MapItem.StopperDown:
				case TileManager.MapItem.StopperLeft:
				case TileManager.MapItem.StopperRight:
				case TileManager.MapItem.PlayerMesh:
				case TileManager.MapItem.NewBlock:
				case TileManager.MapItem.PlayerGunOneShot:
				case TileManager.MapItem.PlayerGunFastOneShot:
				case TileManager.MapItem.PlayerGunShortSpray:
				case TileManager.MapItem.PlayerGunSlowSpray:
				case TileManager.MapItem.PlayerGunFastSpray:
				case TileManager.MapItem.PlayerGunMegaSpray:
				case TileManager.MapItem.PlayerGunUberSpray:
				case TileManager.MapItem.Block:
					return true;
			}

			return false;
		}

		public bool IsTilePlayerActionable(int x, int y)
		{
			// Masks off the high bit (0x80) before matching, so a button counts whether or not its
			// cell carries that flag.
			switch ((TileManager.MapItem)(map[x, y] & 0x7F))
			{
				case TileManager.MapItem.ButtonRightOpen:
				case TileManager.MapItem.ButtonRightClosed:
				case TileManager.MapItem.ButtonLeftOpen:
				case TileManager.MapItem.ButtonLeftClosed:
					return true;
			}

			return false;
		}

		/// <summary>
		/// Called with the player's tile: each pickup is cleared to Blank in the map, plays its
		/// sound at the tile's pixel position and adds its score. Any gun pickup replaces the
		/// player's current gun.
		/// </summary>
		public void ProcessPlayerTile(int x, int y)
		{
			int realX = x * TileManager.MapTileWidth;
			int realY = y * TileManager.MapTileHeight;

			TileManager.MapItem tile = (TileManager.MapItem)map[x, y];

			switch (tile)
			{
				case TileManager.MapItem.StopperUp:
				case TileManager.MapItem.StopperDown:
				case TileManager.MapItem.StopperLeft:
				case TileManager.MapItem.StopperRight:
					map[x, y] = (byte)TileManager.MapItem.Blank;
					game.audioManager.PlaySound(AudioManager.Sound.CollectStopper, realX, realY);
					score += MetalScore;
					break;

				case TileManager.MapItem.NewBlock:
					map[x, y] = (byte)TileManager.MapItem.Blank;
					blockCount++;
					game.audioManager.PlaySound(AudioManager.Sound.PickupBlock, realX, realY);
					score += NewBlockScore;
					break;

				case TileManager.MapItem.PlayerGunOneShot:
					map[x, y] = (byte)TileManager.MapItem.Blank;
					game.audioManager.PlaySound(AudioManager.Sound.PlayerPickupGun, realX, realY);
					player.Gun = Player.GunType.OneShot;
					score += GunPickupScore;
					break;

				case TileManager.MapItem.PlayerGunFastOneShot:
					map[x, y] = (byte)TileManager.MapItem.Blank;
					game.audioManager.PlaySound(AudioManager.Sound.PlayerPickupGun, realX, realY);
					player.Gun = Player.GunType.FastOneShot;
					score += GunPickupScore;
					break;

				case TileManager.MapItem.PlayerGunShortSpray:
					map[x, y] = (byte)TileManager.MapItem.Blank;
					game.audioManager.PlaySound(AudioManager.Sound.PlayerPickupGun, realX, realY);
					player.Gun = Player.GunType.ShortSpray;
					score += GunPickupScore;
					break;

				case TileManager.MapItem.PlayerGunSlowSpray:
					map[x, y] = (byte)TileManager.MapItem.Blank;
					game.audioManager.PlaySound(AudioManager.Sound.PlayerPickupGun, realX, realY);
					player.Gun = Player.GunType.SlowSpray;
					score += GunPickupScore;
					break;

				case TileManager.MapItem.PlayerGunFastSpray:
					map[x, y] = (byte)TileManager.MapItem.Blank;
					game.audioManager.PlaySound(AudioManager.Sound.PlayerPickupGun, realX, realY);
					player.Gun = Player.GunType.FastSpray;
					score += GunPickupScore;
					break;

				// A level Block gives a block to carry but no score, unlike a player-placed
				// NewBlock.
				case TileManager.MapItem.Block:
					map[x, y] = (byte)TileManager.MapItem.Blank;
					blockCount++;
					game.audioManager.PlaySound(AudioManager.Sound.CollectBlock, realX, realY);
					break;

				case TileManager.MapItem.PlayerGunMegaSpray:
					map[x, y] = (byte)TileManager.MapItem.Blank;
					game.audioManager.PlaySound(AudioManager.Sound.PlayerPickupGun, realX, realY);
					player.Gun = Player.GunType.MegaSpray;
					score += GunPickupScore;
					break;

				case TileManager.MapItem.PlayerGunUberSpray:
					map[x, y] = (byte)TileManager.MapItem.Blank;
					game.audioManager.PlaySound(AudioManager.Sound.PlayerPickupGun, realX, realY);
					player.Gun = Player.GunType.UberSpray;
					score += GunPickupScore;
					break;
			}
		}

		/// <summary>
		/// Finds the first door whose button is at (x, y). If no door matches, it throws, so every
		/// button tile needs a matching door in the level data.
		/// </summary>
		private void ProcessButtonClose(int x, int y)
		{
			foreach (Door door in doors)
			{
				if (door.ButtonMatches(x, y))
				{
					door.Close();
					return;
				}
			}

			throw new Exception("Door not found");
		}

		private void ProcessButtonOpen(int x, int y)
		{
			foreach (Door door in doors)
			{
				if (door.ButtonMatches(x, y))
				{
					door.Open();
					return;
				}
			}

			throw new Exception("Door not found");
		}

		/// <summary>
		/// Sets the map square to a certain type
		/// </summary>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <param name="tile"></param>
		public void SetMapSquare(int x, int y, TileManager.MapItem tile)
		{
			map[x, y] = (byte)tile;
		}

		/// <summary>
		/// Gets the current type of a particular tile
		/// </summary>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <returns></returns>
		public TileManager.MapItem GetMapSquare(int x, int y)
		{
			return (TileManager.MapItem)map[x, y];
		}

		public void ProcessPlayerAction(int x, int y)
		{
			// Splits the byte into the button item (low 7 bits) and the flag bits that are left
			// (0x80). Each branch keeps the flag while switching open and closed; for example,
			// 0x80 | ButtonRightOpen becomes 0x80 | ButtonRightClosed.
			int action = map[x, y] & 0x7F;
			int barrier = map[x, y] & ~action;
			int realX = x * TileManager.MapTileWidth;
			int realY = y * TileManager.MapTileHeight;

			switch ((TileManager.MapItem)action)
			{
				case TileManager.MapItem.ButtonRightOpen:
					game.audioManager.PlaySound(AudioManager.Sound.DoorClose, realX, realY);
					map[x, y] = (byte)(barrier | (int)TileManager.MapItem.ButtonRightClosed);
					ProcessButtonClose(x, y);
					break;

				case TileManager.MapItem.ButtonLeftOpen:
					game.audioManager.PlaySound(AudioManager.Sound.DoorClose, realX, realY);
					map[x, y] = (byte)(barrier | (int)TileManager.MapItem.ButtonLeftClosed);
					ProcessButtonClose(x, y);
					break;

				case TileManager.MapItem.ButtonRightClosed:
					game.audioManager.PlaySound(AudioManager.Sound.DoorOpen, realX, realY);
					map[x, y] = (byte)(barrier | (int)TileManager.MapItem.ButtonRightOpen);
					ProcessButtonOpen(x, y);
					break;

				case TileManager.MapItem.ButtonLeftClosed:
					game.audioManager.PlaySound(AudioManager.Sound.DoorOpen, realX, realY);
					map[x, y] = (byte)(barrier | (int)TileManager.MapItem.ButtonLeftOpen);
					ProcessButtonOpen(x, y);
					break;

				default:
					// Any tile that is not a button throws, so callers must check
					// IsTilePlayerActionable first. The tutorial's Activate step also calls this,
					// on a fixed tile.
					throw new Exception("Badness");
			}

			// Redraws the cell straight away so the new button state appears without waiting for
			// the next full render.
			PlotTile(map[x, y], x, y);
		}

		public void ProcessDroplet(Droplet droplet)
		{
			// Acts only once, on the update when the droplet reaches dropletDestructionY, and
			// marks it dead. It counts as collected only at X = 512 and only when its type matches
			// the level's liquid. Blue and yellow droplets never count, even on a green level, and
			// any droplet that is not collected adds BadDropletTimePenalty (0.1 seconds) to
			// elapsed time.
			if (droplet.Y + 2 == dropletDestructionY)
			{
				bool collected = false;
				droplet.Dead = true;

				if (droplet.X == DropletCollectionX)
				{
					if (liquidType == DropletType.Water && droplet.Type == DropletType.Water)
					{
						collected = true;
					}
					if (liquidType == DropletType.Acid && droplet.Type == DropletType.Acid)
					{
						collected = true;
					}
					if (liquidType == DropletType.Green && droplet.Type == DropletType.Green)
					{
						collected = true;
					}
				}

				if (collected)
				{
					int prev = dropletsCollected;
					// Gauge pixels per point: 2 on Hard and 4 on Easy or Normal, so easier levels
					// award a point for every 4 gauge pixels filled.
					int scorePer = 2;
					if (Difficulty == GameMain.Difficulty.Easy || Difficulty == GameMain.Difficulty.Normal)
					{
						scorePer *= 2;
					}
					if (dropletsCollected < dropletsToComplete)
					{
						dropletsCollected++;
					}
					// Awards one point when the gauge height, rounded down to a multiple of
					// scorePer, goes up. For example, with 400 droplets needed on Hard, going from
					// 4 to 5 droplets moves 160 × 4 / 400 = 1 (rounded to 0) to 160 × 5 / 400 = 2
					// (rounded to 2), so the score rises by 1.
					if (((StatusLiquidHeight * dropletsCollected / dropletsToComplete) / scorePer) * scorePer
						> ((StatusLiquidHeight * prev / dropletsToComplete) / scorePer) * scorePer)
					{
						score++;
					}
					// A lifetime droplet counter that stops at 500000; every collected droplet
					// after that tries to unlock the award, and the unlocked flag makes the
					// message appear only once.
					if (game.playerManager.Data.collectLotsDroplets.number < 500000)
					{
						game.playerManager.Data.collectLotsDroplets.number++;
					}
					else
					{
						if (!game.playerManager.Data.collectLotsDroplets.unlocked)
						{
							game.playerManager.Data.collectLotsDroplets.unlocked = true;
							game.awardmentManager.Add("Collected " + 500000 + " Droplets");
						}
					}
				}
				else
				{
					timeElapsed += BadDropletTimePenalty;
				}
			}
		}

		/// <summary>
		/// Check whether the player placing a block is valid (pre-update).
		/// </summary>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <returns></returns>
		public bool PlaceBlockPre(int x, int y)
		{
			// Checks a block placement before the update and plays the drop sound if it is
			// allowed. It fails with no blocks in hand or a cell that is not exactly Blank.
			// PlaceBlockPost does the actual change.
			if (blockCount == 0)
			{
				return false;
			}

			if (map[x, y] != (byte)TileManager.MapItem.Blank)
			{
				return false;
			}

			int realX = x * TileManager.MapTileWidth;
			int realY = y * TileManager.MapTileHeight;

			// Tests every pixel of the 24 × 24 cell, moving shades included, so even one passing
			// droplet pixel stops the placement.
			for (int j = realY; j < realY + TileManager.MapTileHeight; j++)
			{
				for (int i = realX; i < realX + TileManager.MapTileWidth; i++)
				{
					if (IsLiquidPixel(i, j, false))
					{
						return false;
					}
				}
			}

			foreach (Alien alien in aliens)
			{
				if (player.BBox.Intersects(alien.BBox))
				{
					return false;
				}
			}

			game.audioManager.PlaySound(AudioManager.Sound.DropBlock, realX, realY);

			return true;
		}

		/// <summary>
		/// Commits a placement that PlaceBlockPre approved. It writes NewBlock, which the player
		/// can pick back up for NewBlockScore, and does not redraw the cell itself.
		/// </summary>
		public void PlaceBlockPost(int x, int y)
		{
			blockCount--;
			map[x, y] = (byte)TileManager.MapItem.NewBlock;
		}

		/// <summary>
		/// Reads one pixel and compares it with the level liquid's colours. Shade 0 always counts.
		/// Shades 1 to 3 count only when stationary is false. On a green level, blue, yellow and
		/// green shades all count. A liquid type other than water, acid or green throws.
		/// </summary>
		private bool IsLiquidPixel(int x, int y, bool stationary)
		{
			Color color = mainArea.ReadPixel(x, y);

			switch (liquidType)
			{
				case DropletType.Water:
					if (color == waterColor)
					{
						return true;
					}
					break;

				case DropletType.Acid:
					if (color == acidColor)
					{
						return true;
					}
					break;

				case DropletType.Green:
					if (color == blueColor || color == yellowColor || color == greenColor)
					{
						return true;
					}
					break;

				default:
					throw new Exception("Unrecognised liquid type");
			}

			if (!stationary)
			{
				switch (liquidType)
				{
					case DropletType.Water:
						for (int i = 1; i < 4; i++)
						{
							if (color == DropletColor.GetColor(DropletType.Water, i))
							{
								return true;
							}
						}
						break;

					case DropletType.Acid:
						for (int i = 1; i < 4; i++)
						{
							if (color == DropletColor.GetColor(DropletType.Acid, i))
							{
								return true;
							}
						}
						break;

					case DropletType.Green:
						for (int i = 1; i < 4; i++)
						{
							if (color == DropletColor.GetColor(DropletType.Blue, i))
							{
								return true;
							}
							if (color == DropletColor.GetColor(DropletType.Yellow, i))
							{
								return true;
							}
							if (color == DropletColor.GetColor(DropletType.Green, i))
							{
								return true;
							}
						}
						break;

					default:
						throw new Exception("Unrecognised liquid type");
				}
			}

			return false;
		}

		/// <summary>
		/// True when the area above a tile holds only still liquid. It samples every second row
		/// from 2 to rows pixels above the tile's top edge, at 8-pixel steps across it. For rows =
		/// 24 that gives 12 rows × 3 columns = 36 samples; if rows is below 2, nothing is sampled
		/// and the result is true.
		/// </summary>
		public bool CheckAboveSquareState(int x, int y, int rows)
		{
			int realX = x * TileManager.MapTileWidth;
			int realY = y * TileManager.MapTileHeight;

			for (int j = realY - 2; j >= realY - rows; j -= 2)
			{
				for (int i = realX; i < realX + TileManager.MapTileWidth; i += 8)
				{
					if (!IsLiquidPixel(i, j, true))
					{
						return false;
					}
				}
			}

			return true;
		}

		/// <summary>
		/// True only when every pixel of the rectangle is exactly black; an empty rectangle gives
		/// true.
		/// </summary>
		public bool CheckClearState(int x, int y, int width, int height)
		{
			for (int j = y; j < y + height; j++)
			{
				for (int i = x; i < x + width; i++)
				{
					if (mainArea.ReadPixel(i, j) != Color.Black)
					{
						return false;
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Sets the cell to Blank and paints the blank tile over it at once.
		/// </summary>
		public void DestroyTile(int x, int y)
		{
			Texture2D visTexture = game.tileManager.GetMapTexture((int)TileManager.MapItem.Blank, out Rectangle sourceRectangle);
			map[x, y] = (byte)TileManager.MapItem.Blank;
			PlotTile(map[x, y], x, y);
		}

		/// <summary>
		/// Starts a plunger's descent. It walks down from the top piece through every PlungerBase
		/// below it, adding one MotionSquare per piece that travels from its cell to the cell one
		/// tile lower. The top piece is flagged as the homing one, and the last piece is flagged to
		/// end when it hits something. Calling it on anything other than PlungerTop throws.
		/// </summary>
		public void SinkPlunger(int x, int y)
		{
			if (map[x, y] != (int)TileManager.MapItem.PlungerTop)
			{
				throw new Exception("This is not a plunger! " + map[x, y]);
			}

			int i = y;
			while (map[x, i] == (int)TileManager.MapItem.PlungerBase || map[x, i] == (int)TileManager.MapItem.PlungerTop)
			{
				bool initiateHomingProtocol = i == y;
				bool shouldEndOnHit = map[x, i + 1] != (int)TileManager.MapItem.PlungerBase;
				motionSquares.Add(new MotionSquare(game, x * TileManager.MapTileWidth, i * TileManager.MapTileHeight, x * TileManager.MapTileWidth, i * TileManager.MapTileHeight, x * TileManager.MapTileWidth, (i + 1) * TileManager.MapTileHeight, false, shouldEndOnHit, false, initiateHomingProtocol, (TileManager.MapItem)map[x, i]));
				i++;
			}

			// In the map, the top cell becomes Blank and the piece below, if it is a base, becomes
			// the new PlungerTop. So each call shortens the plunger by one piece, and another call
			// can act on the new top.
			map[x, y] = (byte)TileManager.MapItem.Blank;
			if (map[x, y + 1] == (int)TileManager.MapItem.PlungerBase)
			{
				map[x, y + 1] = (int)TileManager.MapItem.PlungerTop;
			}
		}

		/// <summary>
		/// Centres the player vertically, then clamps so the view stays inside the map. For a map
		/// 45 rows tall and a 544-pixel viewport, minY = -1080 + 544 = -536. With the player at Y =
		/// 300, plotY = 272 - 300 = -28, which is inside the range.
		/// </summary>
		private void CalculatePlotPosition()
		{
			int height = game.graphics.GraphicsDevice.Viewport.Height;

			int minY = -map.GetLength(1) * TileManager.MapTileHeight + height;
			int maxY = MapOffsetY;

			// Plot in the canonical way
			plotX = DefaultPlotX;
			plotY = height / 2 - player.Y;

			if (plotY < minY) plotY = minY;
			if (plotY > maxY) plotY = maxY;
		}

		/// <summary>
		/// Cells outside the map count as walls, so the map border never gets exposed edge pieces
		/// drawn along it.
		/// </summary>
		private bool IsWallTile(int x, int y)
		{
			if (x >= 0 && x < map.GetLength(0) && y >= 0 && y < map.GetLength(1))
			{
				int tile = map[x, y];
				if ((tile & (int)TileManager.MapItem.Wall) != 0)
				{
					return true;
				}
				else return false;
			}
			else return true;
		}

		/// <summary>
		/// Recounts gold medals in the main campaign set, picked by developer and name. For each of
		/// the three difficulties and each level, a score at or above the gold score threshold and
		/// a time at or below the gold time threshold each add one medal. The same count is stored
		/// for both medal awards, which unlock at 40 and at 240.
		/// </summary>
		public void RecalculateMedals()
		{
			int goldMedals = 0;

			foreach (LevelSet levelSet in game.LevelSets)
			{
				if (levelSet.Developer == "Velnolio" && levelSet.Name == "Orcna")
				{
					PlayerManager.PlayerLevelSet playerSet = game.playerManager.GetPlayerSetFromLevelSet(levelSet);

					int difficultiesCompleted = 0;
					// Difficulties are taken as the enum values 0 to 2, which index both the award
					// data and the player's saved difficulties.
					for (int k = 0; k < 3; k++)
					{
						int levelsCompleted = 0;
						for (int i = 0; i < levelSet.Length; i++)
						{
							// Compute the awards
							AqualibriumLevelData.LevelAwards awards = levelSet.GetAwards((GameMain.Difficulty)k, i);
							PlayerManager.PlayerLevel level = playerSet.difficulties[k].levels[i];

							if (level.score >= awards.scores[3])
							{
								goldMedals++;
								System.Console.WriteLine("Gold score on level " + i);
							}
							if (level.time <= awards.times[3])
							{
								goldMedals++;
								System.Console.WriteLine("Gold time on level " + i);
							}

							if (level.state == PlayerManager.PlayerLevelState.Complete)
							{
								levelsCompleted++;
							}
						}

						// A difficulty counts as complete only when exactly 40 of its levels are
						// Complete. The first one sets gameComplete, which later sends the player
						// to the credits.
						if (levelsCompleted == 40)
						{
							if (!game.playerManager.Data.completeGame.unlocked)
							{
								game.playerManager.Data.completeGame.unlocked = true;
								game.awardmentManager.Add("Completed Game");
								gameComplete = true;
							}
							difficultiesCompleted++;
						}
					}

					if (difficultiesCompleted == 3)
					{
						if (!game.playerManager.Data.completeGameAllDifficulties.unlocked)
						{
							game.playerManager.Data.completeGameAllDifficulties.unlocked = true;
							game.awardmentManager.Add("Completed Game On All Difficulties");
							gameComplete = true;
						}
					}
				}
			}

			game.playerManager.Data.fortyGoldMedals.number = goldMedals;
			game.playerManager.Data.allGoldMedals.number = goldMedals;

			if (game.playerManager.Data.fortyGoldMedals.number >= 40)
			{
				if (!game.playerManager.Data.fortyGoldMedals.unlocked)
				{
					game.playerManager.Data.fortyGoldMedals.unlocked = true;
					game.awardmentManager.Add("Forty Gold Medals");
				}
			}

			// 240 is two medals (score and time) for each of 40 levels on three difficulties.
			if (game.playerManager.Data.allGoldMedals.number >= 240)
			{
				if (!game.playerManager.Data.allGoldMedals.unlocked)
				{
					game.playerManager.Data.allGoldMedals.unlocked = true;
					game.awardmentManager.Add("All Gold Medals");
				}
			}
		}

		/// <summary>
		/// Remembers the score at the start of the level so the level score and restarts can be
		/// measured from it. It also records whether this level was already completed, which
		/// decides if Draw shows the medal time markers, and points levelData at the selected
		/// level.
		/// </summary>
		private void UpdateStartupInitial()
		{
			long initTime = Environment.TickCount;

			levelStartScore = score;

			PlayerManager.PlayerLevelSet playerSet = game.playerManager.GetPlayerSetFromLevelSet(LevelSet);
			if (playerSet != null)
			{
				levelPreviouslyCompleted = playerSet.difficulties[(int)Difficulty].levels[Level].state == PlayerManager.PlayerLevelState.Complete;
			}

			// Resetting drawCount makes UpdateNormal wait until Draw has run twice before gameplay
			// advances.
			drawCount = 0;
			game.menuScreen.SetLevel(Level);

			// Reference parameters in connected level container
			levelData = LevelSet.Levels[Level];

			long UpdateStartupInitialTime = Environment.TickCount - initTime;
		}

		private void UpdateStartupListSet1()
		{
			long initTime = Environment.TickCount;

			// These object lists will be exhaustively populated
			droplets = new List<Droplet>(levelData.MaxDroplets);

			// Must run after UpdateStartupInitial, because the droplet list is sized from
			// levelData.MaxDroplets; every list is replaced, so nothing from a previous attempt is
			// kept.
			taps = new List<Tap>();
			pendingTaps = new List<Tap>();
			pinkTiles = new List<PinkTile>();
			plungers = new List<Plunger>();
			particles = new List<Particle>();

			long UpdateStartupListSet1Time = Environment.TickCount - initTime;
		}

		private void UpdateStartupListSet2()
		{
			long initTime = Environment.TickCount;

			// The alien list starts with capacity for the level's total alien count, which is also
			// the limit AddAlien enforces.
			guns = new List<Gun>();
			motionSquares = new List<MotionSquare>();
			doors = new List<Door>();
			aliens = new List<Alien>(levelData.TotalAlienCount);
			alienLaunchers = new List<AlienLauncher>();

			long UpdateStartupListSet2Time = Environment.TickCount - initTime;
		}

		/// <summary>
		/// Resets per-attempt state and builds the working map and the objects tied to it. It needs
		/// the lists from the two earlier steps, because it fills doors and guns, and it ends by
		/// working out the first scroll position.
		/// </summary>
		private void UpdateStartupLevelLoad()
		{
			long initTime = Environment.TickCount;

			player = new Player(game);

			tapTicks = 0;
			currentTap = null;

			// Seeding from the level data gives the same tap order and open times on every attempt
			// at this level.
			tapRandom = new Random(levelData.RandomSeed);

			// Just initialise string stuff here
			tutorialStep = 0;
			tutorialTexts = new List<string>();
			tutorialBoxX = -1;
			tutorialBoxY = -1;
			tutorialBoxWidth = -1;
			tutorialBoxHeight = -1;
			tutorialFrameCount = -1;
			tutorialFastForward = 0;

			levelSetRequest = null;
			playerSaveRequest = null;

			liquidType = levelData.LiquidType;
			blockCount = levelData.Blocks;
			maxDroplets = levelData.MaxDroplets;
			maxSleepyAliens = levelData.SleepyAlienCount;
			maxExplodingAliens = levelData.ExplodingAlienCount;
			alienCount = levelData.TotalAlienCount;
			maxSpeedyAliens = levelData.SpeedyAlienCount;
			maxOtherAliens = levelData.ShootyAlienCount;

			// Each Startup, including restarts and moving to the next level, counts as one more
			// attempt in the level statistics.
			LevelSet.Statistics[(int)Difficulty][Level].attempts++;

			sleepyAliens = 0;
			explodingAliens = 0;
			speedyAliens = 0;
			otherAliens = 0;
			timeElapsed = 0;

			// Maps wider than 40 columns are cut to their first 40 columns; narrower maps are
			// cloned whole. Either way, changes to map during play never reach levelData.Map.
			int maxAllowedX = 40;

			// Map needs cloning because we don't want to alter the real map
			if (levelData.Map.GetLength(0) > maxAllowedX)
			{
				map = new byte[maxAllowedX, levelData.Map.GetLength(1)];
				for (int j = 0; j < map.GetLength(1); j++)
				{
					for (int i = 0; i < map.GetLength(0); i++)
					{
						map[i, j] = levelData.Map[i, j];
					}
				}
			}
			else
			{
				map = (byte[,])levelData.Map.Clone();
			}
			dropletsToComplete = levelData.DropletsRequired;
			// The full map height is also what the textures and mainArea are built from, so this
			// row is always 48 pixels above the bottom of the buffer.
			dropletDestructionY = (map.GetLength(1) - 2) * TileManager.MapTileHeight;
			dropletsCollected = 0;

			// The level time in seconds is converted to 100-nanosecond ticks and doubled on Easy
			// and Normal. For example, 60 seconds gives 600000000 ticks, or 1200000000 on Easy.
			timeAllowed = (long)(levelData.Time * 10000000f);
			if (Difficulty == GameMain.Difficulty.Easy || Difficulty == GameMain.Difficulty.Normal)
			{
				timeAllowed *= 2;
			}

			alienActiveMap = new byte[map.GetLength(0), map.GetLength(1)];
			alienPassiveMap = new byte[map.GetLength(0), map.GetLength(1)];
			for (int j = 0; j < map.GetLength(1); j++)
			{
				for (int i = 0; i < map.GetLength(0); i++)
				{
					alienActiveMap[i, j] = (byte)TileManager.MapItem.Wall;
					alienPassiveMap[i, j] = 0;
				}
			}

			for (int i = 0; i < levelData.Doors.Length; i++)
			{
				int buttonX = levelData.Doors[i].buttonX;
				int buttonY = levelData.Doors[i].buttonY;
				int doorX = levelData.Doors[i].doorX;
				int doorY = levelData.Doors[i].doorY;

				int nextX, nextY;
				// The door type picks the neighbouring cell passed to Door: 0 is the cell above, 1
				// is to the right, 2 is below and 3 is to the left. Any other type throws.
				switch (levelData.Doors[i].type)
				{
					case 0:
						nextX = doorX;
						nextY = doorY - 1;
						break;

					case 1:
						nextX = doorX + 1;
						nextY = doorY;
						break;

					case 2:
						nextX = doorX;
						nextY = doorY + 1;
						break;

					case 3:
						nextX = doorX - 1;
						nextY = doorY;
						break;

					default:
						throw new Exception("This type of door doesn't exist!");
				}

				doors.Add(new Door(game, buttonX, buttonY, doorX, doorY, nextX, nextY));
			}

			for (int i = 0; i < levelData.Guns.Length; i++)
			{
				guns.Add(new Gun(game, levelData.Guns[i].x, levelData.Guns[i].y, levelData.Guns[i].maxX, levelData.Guns[i].maxY, levelData.Guns[i].minX, levelData.Guns[i].minY, levelData.Guns[i].type));
			}

			CalculatePlotPosition();

			long UpdateStartupLevelLoadTime = Environment.TickCount - initTime;
		}

		private static readonly int divisions = 2;

		/// <summary>
		/// Creates two 544-row textures as wide as the map for Draw to alternate between, and a
		/// pixel buffer covering the whole map. Its two strip rectangles are each 272 rows tall,
		/// starting at rows 0 and 272.
		/// </summary>
		private void UpdateStartupTextures()
		{
			long initTime = Environment.TickCount;

			mainTextures = new Texture2D[2];
			mainTexRectangles = new Rectangle[2];
			for (int i = 0; i < 2; i++)
			{
				mainTextures[i] = new Texture2D(game.GraphicsDevice, map.GetLength(0) * TileManager.MapTileWidth, 544, false, SurfaceFormat.Color);
			}

			mainArea = new ColorWrapper(map.GetLength(0) * TileManager.MapTileWidth, map.GetLength(1) * TileManager.MapTileHeight);

			for (int i = 0; i < 2; i++)
			{
				mainTexRectangles[i] = new Rectangle(0, divisionHeight * i, mainArea.Width, divisionHeight);
			}

			long UpdateStartupTexturesTime = Environment.TickCount - initTime;
		}

		/// <summary>
		/// Creates one alien, two kinds of particle and one droplet, then adds a particle and
		/// clears the list again; the method keeps no reference to them, and particles is empty
		/// when it returns.
		/// </summary>
		private void UpdateStartupCreateObjects()
		{
			long initTime = Environment.TickCount;

			Alien alien = new Alien(game, 0, 0, Alien.Type.OneShotAlien, Direction.Left);
			AlphaAccelerationParticle particle = new AlphaAccelerationParticle(game, 0, 0, Particle.Type.SmallDot, Particle.Conduct.Good, Color.Transparent, 0, 0, 0, 0, 0);
			Droplet droplet = new Droplet(game, DropletType.Water, 0, 0);
			Particle notParticularParticle = new Particle(game, 0, 0, Particle.Type.LargeDot, Particle.Conduct.Evil, Color.Transparent, 0, 0);

			particles.Add(notParticularParticle);
			foreach (Particle p in particles)
			{
				bool burn = p.Dead;
			}
			particles.Clear();

			long UpdateStartupCreateObjectsTime = Environment.TickCount - initTime;
		}

		/// <summary>
		/// Fills mainArea with a vertical background gradient from wall colour 11 at the top to
		/// wall colour 0 at the bottom. It must run before UpdateStartupMapRender, which draws the
		/// tiles over it.
		/// </summary>
		private void UpdateStartupLerp()
		{
			long initTime = Environment.TickCount;

			int mapHeight = map.GetLength(1) * TileManager.MapTileHeight;
			int mapWidth = map.GetLength(0) * TileManager.MapTileWidth;

			Color topColor = levelData.GetWallColour(11);
			Color bottomColor = levelData.GetWallColour(0);

			Rectangle destRectangle = new(0, 0, mapWidth, 2);
			Rectangle sourceRectangle = new(0, 0, mapWidth, 2);

			Color[] lerpColors = new Color[64];

			Color[] rowColors = new Color[mapWidth * 2];
			ColorWrapper rowWrapper = new ColorWrapper(rowColors, mapWidth, 2);

			for (int i = 0; i < mapHeight; i += 2)
			{
				float lerpPos = (float)i / mapHeight;
				destRectangle.Y = i;

				// Gradually lerp extract colours
				for (int j = 0; j < 64; j++)
				{
					// Builds 64 colours around the row's gradient position, offset from -0.050 to
					// +0.013. For the first row, where lerpPos is 0, the amounts run from -0.05 to
					// 0.013.
					lerpColors[j] = Color.Lerp(topColor, bottomColor, lerpPos + (float)((j - 50) / 1000.0));
				}

				// Pull up extracted zone colour
				for (int j = 0; j < mapWidth; j += 2)
				{
					// Each 2 × 2 pixel block takes a random colour from those 64, which gives the
					// gradient a dithered texture. The block fills both rows of the row buffer,
					// which holds row one at 0 to mapWidth - 1 and row two at mapWidth onwards.
					Color lerpCol = lerpColors[game.random.Next(64)];
					rowColors[j] = lerpCol;
					rowColors[j + 1] = lerpCol;
					rowColors[mapWidth + j] = lerpCol;
					rowColors[mapWidth + j + 1] = lerpCol;
				}

				mainArea.Copy(rowWrapper, destRectangle, sourceRectangle, false);
			}

			long UpdateStartupLerpTime = Environment.TickCount - initTime;
		}

		/// <summary>
		/// Draws every cell into mainArea and creates the objects found in the map. Cells without
		/// the 0x80 flag, and mesh cells, get a blank background. Flagged wall cells get corner and
		/// side pieces chosen from their eight neighbours. Every cell that is not blank then has
		/// its own tile drawn on top, and finally the collector graphic is drawn.
		/// </summary>
		private void UpdateStartupMapRender()
		{
			long initTime = Environment.TickCount;

			int rows = map.GetLength(1);
			int columns = map.GetLength(0);

			DropletType tapType = liquidType;

			// Plot all tiles
			for (int j = 0; j < rows; j++)
			{
				for (int i = 0; i < columns; i++)
				{
					Tap tap = null;
					PinkTile pinkTile = null;
					Plunger plunger = null;
					AlienLauncher alienLauncher = null;

					int tile = map[i, j];
					// Bit 0x80 is a flag, and the low 7 bits give the item; the switch below uses
					// the item alone, so a flagged tap or launcher is still created.
					int baseTile = tile & 0x7F;

					// Inspect special regions
					if ((tile & 0x80) == 0 || baseTile == (int)TileManager.MapItem.PlayerMesh || baseTile == (int)TileManager.MapItem.AlienMesh /* Aliens can't walk through doors, so make them walk through the rock instead */)
					{
						// Plot a blank tile where we know we can definitely move
						PlotTile(TileManager.MapItem.Blank, i, j);
					}
					else if ((tile & 0x80) != 0)
					{
						// Plot polygonal shapes around them in order to pretty
						// up the look, and make it more like the game at
						// http://www.pogo.com/games/irradiate

						bool top0 = IsWallTile(i - 1, j - 1);
						bool top1 = IsWallTile(i, j - 1);
						bool top2 = IsWallTile(i + 1, j - 1);
						bool side0 = IsWallTile(i - 1, j);
						bool side1 = IsWallTile(i + 1, j);
						bool bottom0 = IsWallTile(i - 1, j + 1);
						bool bottom1 = IsWallTile(i, j + 1);
						bool bottom2 = IsWallTile(i + 1, j + 1);

						// With a wall above, a convex corner is drawn only where the side cell is
						// wall but the diagonal is not. With open space above, a concave corner is
						// drawn where both the side and the diagonal are open. The bottom corners
						// mirror this with the cells below.
						if (top1)
						{
							if (side0 && !top0)
							{
								PlotEdge(TileManager.EdgeItem.TopLeftConvex, i, j);
							}
							if (side1 && !top2)
							{
								PlotEdge(TileManager.EdgeItem.TopRightConvex, i, j);
							}
						}
						else
						{
							if (!side0 && !top0)
							{
								PlotEdge(TileManager.EdgeItem.TopLeftConcave, i, j);
							}
							if (!side1 && !top2)
							{
								PlotEdge(TileManager.EdgeItem.TopRightConcave, i, j);
							}
						}

						if (bottom1)
						{
							if (side1 && !bottom2)
							{
								PlotEdge(TileManager.EdgeItem.BottomRightConvex, i, j);
							}
							if (side0 && !bottom0)
							{
								PlotEdge(TileManager.EdgeItem.BottomLeftConvex, i, j);
							}
						}
						else
						{
							if (!side1 && !bottom2)
							{
								PlotEdge(TileManager.EdgeItem.BottomRightConcave, i, j);
							}
							if (!side0 && !bottom0)
							{
								PlotEdge(TileManager.EdgeItem.BottomLeftConcave, i, j);
							}
						}

						// Straight edge pieces run along each open side toward the walled
						// neighbours, for example a vertical piece down the left when the left
						// cell is open and the cell above is wall.
						if (!side0)
						{
							if (top1)
							{
								PlotEdge(TileManager.EdgeItem.TopLeftVertical, i, j);
							}
							if (bottom1)
							{
								PlotEdge(TileManager.EdgeItem.BottomLeftVertical, i, j);
							}
						}
						if (!top1)
						{
							if (side0)
							{
								PlotEdge(TileManager.EdgeItem.TopLeftHorizontal, i, j);
							}
							if (side1)
							{
								PlotEdge(TileManager.EdgeItem.TopRightHorizontal, i, j);
							}
						}
						if (!side1)
						{
							if (top1)
							{
								PlotEdge(TileManager.EdgeItem.TopRightVertical, i, j);
							}
							if (bottom1)
							{
								PlotEdge(TileManager.EdgeItem.BottomRightVertical, i, j);
							}
						}
						if (!bottom1)
						{
							if (side0)
							{
								PlotEdge(TileManager.EdgeItem.BottomLeftHorizontal, i, j);
							}
							if (side1)
							{
								PlotEdge(TileManager.EdgeItem.BottomRightHorizontal, i, j);
							}
						}
					}

					// The tile itself is drawn after any edge pieces, so it covers them inside its
					// cell.
					if (tile != (int)TileManager.MapItem.Blank)
					{
						PlotTile(tile, i, j);
					}

					// Process active tiles (doors shouldn't count)
					switch (baseTile)
					{
						// A tap's droplets start in the neighbouring cell in its direction.
						// Generic taps use the level's liquid type, and blue and yellow taps keep
						// their own colour.
						case (int)TileManager.MapItem.GenericTapLeft:
							tap = new Tap(game, tapType, i - 1, j);
							break;

						case (int)TileManager.MapItem.GenericTapRight:
							tap = new Tap(game, tapType, i + 1, j);
							break;

						case (int)TileManager.MapItem.GenericTapUp:
							tap = new Tap(game, tapType, i, j - 1);
							break;

						case (int)TileManager.MapItem.GenericTapDown:
							tap = new Tap(game, tapType, i, j + 1);
							break;

						case (int)TileManager.MapItem.BlueTapDown:
							tap = new Tap(game, DropletType.Blue, i, j + 1);
							break;

						case (int)TileManager.MapItem.YellowTapDown:
							tap = new Tap(game, DropletType.Yellow, i, j + 1);
							break;

						case (int)TileManager.MapItem.PinkTile:
							pinkTile = new PinkTile(game, i, j);
							break;

						case (int)TileManager.MapItem.AlienLauncherLeft:
							alienLauncher = new AlienLauncher(game, i, j, Direction.Left, Alien.Type.SleepyAlien);
							break;

						case (int)TileManager.MapItem.AlienLauncherRight:
							alienLauncher = new AlienLauncher(game, i, j, Direction.Right, Alien.Type.SleepyAlien);
							break;

						case (int)TileManager.MapItem.AlienLauncherFastLeft:
							alienLauncher = new AlienLauncher(game, i, j, Direction.Left, Alien.Type.ExplodingAlien);
							break;

						case (int)TileManager.MapItem.AlienLauncherFastRight:
							alienLauncher = new AlienLauncher(game, i, j, Direction.Right, Alien.Type.ExplodingAlien);
							break;

						case (int)TileManager.MapItem.AlienLauncherSpeedyLeft:
							alienLauncher = new AlienLauncher(game, i, j, Direction.Left, Alien.Type.SpeedyAlien);
							break;

						case (int)TileManager.MapItem.AlienLauncherSpeedyRight:
							alienLauncher = new AlienLauncher(game, i, j, Direction.Right, Alien.Type.SpeedyAlien);
							break;

						case (int)TileManager.MapItem.AlienLauncherOneShotLeft:
							alienLauncher = new AlienLauncher(game, i, j, Direction.Left, Alien.Type.OneShotAlien);
							break;

						case (int)TileManager.MapItem.AlienLauncherOneShotFasterLeft:
							alienLauncher = new AlienLauncher(game, i, j, Direction.Left, Alien.Type.OneShotFasterAlien);
							break;

						case (int)TileManager.MapItem.AlienLauncherSprayLeft:
							alienLauncher = new AlienLauncher(game, i, j, Direction.Left, Alien.Type.SprayAlien);
							break;

						case (int)TileManager.MapItem.AlienLauncherHomingLeft:
							alienLauncher = new AlienLauncher(game, i, j, Direction.Left, Alien.Type.HomingAlien);
							break;

						case (int)TileManager.MapItem.PlungerTop:
							// Which start game object is this part of?
							int scale = 1;
							while (map[i, j + scale] == (int)TileManager.MapItem.PlungerBase) scale++;
							// The plunger's size counts the top piece plus each PlungerBase
							// directly below it. For example, a top with two bases below gives
							// scale 3.
							plunger = new Plunger(game, i, j, scale);
							break;
					}

					// A cell creates at most one object, and each new tap is added to both taps
					// and pendingTaps.
					if (tap != null)
					{
						taps.Add(tap);
						pendingTaps.Add(tap);
					}
					else if (pinkTile != null)
					{
						pinkTiles.Add(pinkTile);
					}
					else if (plunger != null)
					{
						plungers.Add(plunger);
					}
					else if (alienLauncher != null)
					{
						alienLaunchers.Add(alienLauncher);
					}
				}
			}

			Rectangle sourceRectangle = new();
			ColorWrapper tileWrapper = game.tileManager.GetCollectorColorWrapper(liquidType, out sourceRectangle);
			// Centres the collector across the map width taken from levelData.Map, with its bottom
			// edge 48 pixels above the bottom of mainArea.
			Rectangle destRectangle = new(levelData.Map.GetLength(0) * TileManager.MapTileWidth / 2 - sourceRectangle.Width / 2, mainArea.Height - sourceRectangle.Height - 48, sourceRectangle.Width, sourceRectangle.Height);
			mainArea.Copy(tileWrapper, destRectangle, sourceRectangle);

			long UpdateStartupMapRenderTime = Environment.TickCount - initTime;
		}

		private void UpdateStartupPlayerDraw()
		{
			player.Draw();
		}

		/// <summary>
		/// Starts or restarts a level. The platform's enter-button setting picks the glyph strings
		/// used in prompts. The startup steps then run in the order their data needs: the level
		/// data, then the lists, the map, the textures, the background, the tiles and the player.
		/// </summary>
		public void Startup()
		{
			switch (game.buttonMeaning)
			{
				case Sce.PlayStation.Core.Environment.GamePadButtonMeaning.CircleIsEnter:
					actionText = "]";
					backText = "[";
					break;

				case Sce.PlayStation.Core.Environment.GamePadButtonMeaning.CrossIsEnter:
				default:
					actionText = "[";
					backText = "]";
					break;
			}

			recordsText = "{";

			state = State.Normal;

			UpdateStartupInitial();
			UpdateStartupListSet1();
			UpdateStartupListSet2();
			UpdateStartupLevelLoad();
			UpdateStartupTextures();
			UpdateStartupCreateObjects();
			UpdateStartupLerp();
			UpdateStartupMapRender();
			UpdateStartupPlayerDraw();

			// Update once
			long updateTime = Environment.TickCount;
			// Because UpdateStartupInitial set drawCount to 0, this first call only resets the
			// game's elapsed time and returns without advancing gameplay.
			UpdateNormal(new GameTime());
			Console.WriteLine("First UpdateNormal: " + (Environment.TickCount - updateTime));
		}

		public void Shutdown()
		{
			game.gameState.ShutdownComplete();
		}

		/// <summary>
		/// Damage is taken as time: the amount in ticks is added to elapsed time, which moves the
		/// level closer to time up.
		/// </summary>
		public void Damage(GameTime gameTime, long amount)
		{
			Console.WriteLine("damage " + amount);
			timeElapsed += amount;
			player.Damage(gameTime);
		}

		public void AddParticle(Particle particle)
		{
			particles.Add(particle);
		}

		/// <summary>
		/// Rejects an alien when the number of living aliens already equals the level total. Dead
		/// aliens are removed in UpdateNormal, which frees room for more. Each kind then checks its
		/// own limit, where 0 means unlimited, and only an accepted alien plays its sound and is
		/// counted. An alien of a kind not listed skips the limits.
		/// </summary>
		public void AddAlien(Alien alien)
		{
			if (aliens.Count == alienCount)
			{
				return;
			}

			switch (alien.AlienType)
			{
				case Alien.Type.SleepyAlien:
					if (maxSleepyAliens == 0 || sleepyAliens < maxSleepyAliens)
					{
						game.audioManager.PlaySound(AudioManager.Sound.SleepyAlien, alien.X, alien.Y);
						sleepyAliens++;
					}
					else
					{
						return;
					}
					break;

				case Alien.Type.ExplodingAlien:
					if (maxExplodingAliens == 0 || explodingAliens < maxExplodingAliens)
					{
						game.audioManager.PlaySound(AudioManager.Sound.ExplodingAlien, alien.X, alien.Y);
						explodingAliens++;
					}
					else
					{
						return;
					}
					break;

				case Alien.Type.SpeedyAlien:
					if (maxSpeedyAliens == 0 || speedyAliens < maxSpeedyAliens)
					{
						game.audioManager.PlaySound(AudioManager.Sound.SpeedyAlien, alien.X, alien.Y);
						speedyAliens++;
					}
					else
					{
						return;
					}
					break;

				case Alien.Type.OneShotAlien:
					if (maxOtherAliens == 0 || otherAliens < maxOtherAliens)
					{
						game.audioManager.PlaySound(AudioManager.Sound.OneShotAlien, alien.X, alien.Y);
						otherAliens++;
					}
					else
					{
						return;
					}
					break;

				case Alien.Type.OneShotFasterAlien:
					if (maxOtherAliens == 0 || otherAliens < maxOtherAliens)
					{
						game.audioManager.PlaySound(AudioManager.Sound.OneShotFasterAlien, alien.X, alien.Y);
						otherAliens++;
					}
					else
					{
						return;
					}
					break;

				case Alien.Type.SprayAlien:
					if (maxOtherAliens == 0 || otherAliens < maxOtherAliens)
					{
						game.audioManager.PlaySound(AudioManager.Sound.SprayAlien, alien.X, alien.Y);
						otherAliens++;
					}
					else
					{
						return;
					}
					break;

				case Alien.Type.HomingAlien:
					if (maxOtherAliens == 0 || otherAliens < maxOtherAliens)
					{
						game.audioManager.PlaySound(AudioManager.Sound.HomingAlien, alien.X, alien.Y);
						otherAliens++;
					}
					else
					{
						return;
					}
					break;
			}

			aliens.Add(alien);
		}

		/// <summary>
		/// Closes the current tap and opens a random one from pendingTaps. With no taps at all it
		/// does nothing, and tapTicks stays 0, so it is called again on every update.
		/// </summary>
		private void ChooseTap()
		{
			int count = taps.Count;

			// Don't process taps (and folks adding taps) if there's nothing there
			if (count == 0)
			{
				return;
			}

			if (currentTap != null)
			{
				currentTap.Open = false;
				// In tap mode 1, a closed tap is removed from the pending list, so every tap runs
				// once before the list refills. In other modes, the same tap can be picked again
				// straight away.
				if (levelData.TapMode == 1)
				{
					pendingTaps.Remove(currentTap);
				}
			}

			if (pendingTaps.Count == 0)
			{
				foreach (Tap tap in taps)
				{
					pendingTaps.Add(tap);
				}
			}

			int item = tapRandom.Next(pendingTaps.Count);

			currentTap = pendingTaps[item];
			currentTap.Open = true;

			// Random.Next excludes its upper bound: green levels open a tap for 128 to 255
			// updates, and other levels for 256 to 511.
			if (liquidType == DropletType.Green)
			{
				tapTicks = tapRandom.Next(128, 256);
			}
			else
			{
				tapTicks = tapRandom.Next(256, 512);
			}
		}

		/// <summary>
		/// Redraws one cell that a moving character may have painted over. After the update, it
		/// redraws animated tiles (green blobs and alien launchers). Before the update, it redraws
		/// placed blocks, unless the player is dying.
		/// </summary>
		private void ReplotGameAreaTile(int x, int y, bool postUpdate)
		{
			/* Stuff that has to be refreshed after the update has been processed. */
			if (postUpdate)
			{
				if (map[x, y] == (int)TileManager.MapItem.GreenBlob ||
					map[x, y] == (int)TileManager.MapItem.GreenBlobHigher ||
					map[x, y] == (int)TileManager.MapItem.AlienLauncherOneShotFasterLeft ||
					map[x, y] == (int)TileManager.MapItem.AlienLauncherSpeedyLeft ||
					map[x, y] == (int)TileManager.MapItem.AlienLauncherSpeedyRight ||
					map[x, y] == (int)TileManager.MapItem.AlienLauncherHomingLeft ||
					map[x, y] == (int)TileManager.MapItem.AlienLauncherSprayLeft ||
					map[x, y] == (int)TileManager.MapItem.AlienLauncherLeft ||
					map[x, y] == (int)TileManager.MapItem.AlienLauncherRight ||
					map[x, y] == (int)TileManager.MapItem.AlienLauncherFastLeft ||
					map[x, y] == (int)TileManager.MapItem.AlienLauncherOneShotLeft)
				{
					PlotTile(map[x, y], x, y);
				}
			}
			else if (!player.Dying)
			{
				if (map[x, y] == (int)TileManager.MapItem.NewBlock)
				{
					PlotTile(map[x, y], x, y);
				}
			}
		}

		public bool CheckDropletWord(int x, int y)
		{
			DropletType dropletType;
			return CheckDropletWord(x, y, out dropletType);
		}

		/// <summary>
		/// Treats the 8 × 2 droplet cell at (x, y) as clear when its top-left pixel and its
		/// bottom-right pixel, (x + 7, y + 1), are both black.
		/// </summary>
		public bool CheckDropletWordClear(int x, int y)
		{
			// Just make sure the corner and diagonal pixels are there
			return mainArea.ReadPixel(x, y) == Color.Black && mainArea.ReadPixel(x + 8 - 1, y + 2 - 1) == Color.Black;
		}

		/// <summary>
		/// Returns true when the pixel at (x, y) is black. Otherwise it returns false, and
		/// dropletType is set to the type whose shade 0 colour matches exactly, or left as None,
		/// for example for a shade 1 to 3 pixel or a tile pixel.
		/// </summary>
		public bool CheckDropletWord(int x, int y, out DropletType dropletType)
		{
			dropletType = DropletType.None;

			Color color;

			bool foundDroplet = false;

			color = mainArea.ReadPixel(x, y);

			foundDroplet = true;

			if (color != Color.Black)
			{
				if (foundDroplet)
				{
					if (color == waterColor)
					{
						dropletType = DropletType.Water;
					}
					else if (color == acidColor)
					{
						dropletType = DropletType.Acid;
					}
					else if (color == blueColor)
					{
						dropletType = DropletType.Blue;
					}
					else if (color == yellowColor)
					{
						dropletType = DropletType.Yellow;
					}
					else if (color == greenColor)
					{
						dropletType = DropletType.Green;
					}
				}

				return false;
			}
			else
			{
				return foundDroplet;
			}
		}

		/// <summary>
		/// Rounds x - 2 down to a multiple of 8, the width of a droplet cell. For example, x = 30
		/// gives 28 - 4 = 24.
		/// </summary>
		private int GetLowerDropletX(int x)
		{
			int lower = x - 2;
			lower -= (x - 2) % 8;
			return lower;
		}

		/// <summary>
		/// Rounds x + 24 down to a multiple of 8. For example, x = 30 gives 54 - 6 = 48, so the
		/// columns checked around a tile at x = 30 are 24 and 48.
		/// </summary>
		private int GetUpperDropletX(int x)
		{
			int upper = x + TileManager.MapTileWidth;
			upper -= (x + TileManager.MapTileWidth) % 8;
			return upper;
		}

		/// <summary>
		/// Looks for a droplet of the given type around a tile-sized box. The columns inside the
		/// two edges are checked on the row two pixels above and on the row just below. The two
		/// edge columns are checked on every second row down the box's height.
		/// </summary>
		public bool CheckSurroundingPixelsForDroplets(int x, int y, DropletType type)
		{
			int lowerX = GetLowerDropletX(x);
			int upperX = GetUpperDropletX(x);

			// Rounds y down to an even row, to match the 2-pixel droplet rows; for example, 31
			// becomes 30.
			y -= y % 2;

			for (int i = lowerX + 8; i < upperX; i += 8)
			{
				DropletType found;
				game.gameEngine.CheckDropletWord(i, y - 2, out found);
				if (found == type)
				{
					return true;
				}

				game.gameEngine.CheckDropletWord(i, y + TileManager.MapTileHeight, out found);
				if (found == type)
				{
					return true;
				}
			}

			for (int i = y; i < y + TileManager.MapTileHeight; i += 2)
			{
				DropletType found;
				game.gameEngine.CheckDropletWord(lowerX, i, out found);
				if (found == type)
				{
					return true;
				}

				game.gameEngine.CheckDropletWord(upperX, i, out found);
				if (found == type)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Converts pixel positions to cells and redraws the cell under a character's top-left
		/// corner. It also redraws the next cell right or down when the position is not a multiple
		/// of 24. For example, X = 30 touches cells 1 and 2. The old position is also redrawn when
		/// the character moved, but the diagonal cell is not.
		/// </summary>
		private void ReplotGameAreaTileHelper(bool postUpdate, int rawX, int rawY, int rawOldX, int rawOldY)
		{
			int x = rawX / TileManager.MapTileWidth;
			int y = rawY / TileManager.MapTileHeight;

			int oldX = rawOldX / TileManager.MapTileWidth;
			int oldY = rawOldY / TileManager.MapTileHeight;

			if (rawOldX != rawX || rawOldY != rawY)
			{
				ReplotGameAreaTile(oldX, oldY, postUpdate);

				if (rawOldX % TileManager.MapTileWidth != 0)
				{
					ReplotGameAreaTile(oldX + 1, oldY, postUpdate);
				}
				if (rawOldY % TileManager.MapTileHeight != 0)
				{
					ReplotGameAreaTile(oldX, oldY + 1, postUpdate);
				}
			}

			ReplotGameAreaTile(x, y, postUpdate);

			if (rawX % TileManager.MapTileWidth != 0)
			{
				ReplotGameAreaTile(x + 1, y, postUpdate);
			}
			if (rawY % TileManager.MapTileHeight != 0)
			{
				ReplotGameAreaTile(x, y + 1, postUpdate);
			}
		}

		private void ReplotGameAreaTiles(bool postUpdate)
		{
			ReplotGameAreaTileHelper(postUpdate, player.X, player.Y, player.OldX, player.OldY);

			foreach (Alien alien in aliens)
			{
				ReplotGameAreaTileHelper(postUpdate, alien.X, alien.Y, alien.OldX, alien.OldY);
			}
		}

		/// <summary>
		/// Starts both saves and sets savingData; Update clears the flag once the storage manager
		/// is idle and neither request reports a missing device.
		/// </summary>
		private void SaveAllData()
		{
			levelSetRequest = LevelSet.SaveLevelStatistics(Difficulty);
			playerSaveRequest = game.playerManager.SavePlayerData();
			savingData = true;
		}

		/// <summary>
		/// Sizes the box to PauseBoxHeight (240), which is the same as the time-up height of 50 + 5
		/// × 38.
		/// </summary>
		public void Dead()
		{
			SaveAllData();
			statusBoxHeight = PauseBoxHeight;
			state = State.GameOver;
		}

		/// <summary>
		/// Frames that a Pause step in the tutorial holds, counted in calls to ProcessTraining.
		/// </summary>
		private static int TutorialBoxDisplayTime = 300;

		/// <summary>
		/// Runs the tutorial script from the current step, repeating while a step advances. This
		/// lets every instant step run in one call and stops at the first step that has to wait
		/// (for a tile, a position, a pause or fast forward). When the last step is done, it does
		/// nothing.
		/// </summary>
		private void ProcessTraining()
		{
			int originalStep;
			do
			{
				originalStep = tutorialStep;

				if (tutorialStep == tutorial.Length)
				{
					break;
				}

				Tutorial thistut = tutorial[tutorialStep];

				int x;
				int y;
				int x2;
				int y2;
				IndicatorParticle par;
				Particle particle;

				switch (thistut.type)
				{
					case Tutorial.Type.Highlight:
						// Turns tile coordinates into a pixel centre 10 pixels into the cell;
						// fractional coordinates are allowed. For example, 6.65 gives 159.6 + 10 =
						// 169.6, truncated to 169. The shadow centre is 2 pixels further right and
						// down.
						x = (int)((thistut.x * TileManager.MapTileWidth) + 12 - 2);
						y = (int)((thistut.y * TileManager.MapTileHeight) + 12 - 2);

						x2 = x + 2;
						y2 = y + 2;

						// Adds four black indicator particles at angles 0, π/2, π and 3π/2 around
						// the shadow centre, then four in the step's colour around the main
						// centre.
						particles.Add(new IndicatorParticle(game, x2, y2, 0, 12, Particle.Type.LargeDot, Color.Black));
						particles.Add(new IndicatorParticle(game, x2, y2, Math.PI / 2, 12, Particle.Type.LargeDot, Color.Black));
						particles.Add(new IndicatorParticle(game, x2, y2, Math.PI, 12, Particle.Type.LargeDot, Color.Black));
						particles.Add(new IndicatorParticle(game, x2, y2, (Math.PI + Math.PI / 2.0), 12, Particle.Type.LargeDot, Color.Black));

						particles.Add(new IndicatorParticle(game, x, y, 0, 12, Particle.Type.LargeDot, thistut.color));
						particles.Add(new IndicatorParticle(game, x, y, Math.PI / 2, 12, Particle.Type.LargeDot, thistut.color));
						particles.Add(new IndicatorParticle(game, x, y, Math.PI, 12, Particle.Type.LargeDot, thistut.color));
						particles.Add(new IndicatorParticle(game, x, y, (Math.PI + Math.PI / 2.0), 12, Particle.Type.LargeDot, thistut.color));

						tutorialStep++;
						break;

					case Tutorial.Type.WipeHighlight:
						x = (int)((thistut.x * TileManager.MapTileWidth) + 12 - 2);
						y = (int)((thistut.y * TileManager.MapTileHeight) + 12 - 2);

						x2 = x + 2;
						y2 = y + 2;

						// Removes indicator particles whose orbit centre matches this step's main
						// or shadow point; the index goes back one after each removal so that no
						// particle is skipped.
						for (int i = 0; i < particles.Count; i++)
						{
							particle = particles[i];
							if (particle.GetType() == typeof(IndicatorParticle))
							{
								par = (IndicatorParticle)particle;

								if (par.OrbitX == x && par.OrbitY == y)
								{
									particles.RemoveAt(i);
									i--;
								}
								if (par.OrbitX == x2 && par.OrbitY == y2)
								{
									particles.RemoveAt(i);
									i--;
								}
							}
						}

						tutorialStep++;
						break;

					case Tutorial.Type.WipeHighlights:
						for (int i = 0; i < particles.Count; i++)
						{
							particle = particles[i];
							if (particle.GetType() == typeof(IndicatorParticle))
							{
								particles.RemoveAt(i);
								i--;
							}
						}

						tutorialStep++;
						break;

					case Tutorial.Type.WaitForMapTile:
						if ((map[(int)thistut.x, (int)thistut.y] & 0x7F) == (byte)thistut.item)
						{
							tutorialStep++;
						}
						break;

					case Tutorial.Type.WaitForPlayer:
						if (player.X / TileManager.MapTileWidth == thistut.x && player.Y / TileManager.MapTileHeight == thistut.y)
						{
							tutorialStep++;
						}
						break;

					case Tutorial.Type.Box:
						tutorialBoxX = (int)thistut.x;
						tutorialBoxY = (int)thistut.y;
						tutorialBoxWidth = thistut.width;
						// A box starts 56 pixels tall, and each BoxText step adds 38. For example,
						// a box with two lines of text is 56 + 2 × 38 = 132 tall.
						tutorialBoxHeight = 56;
						tutorialTexts.RemoveRange(0, tutorialTexts.Count);
						tutorialStep++;
						break;

					case Tutorial.Type.WipeBox:
						tutorialBoxWidth = -1;
						tutorialBoxHeight = -1;
						tutorialTexts.RemoveRange(0, tutorialTexts.Count);
						tutorialStep++;
						break;

					case Tutorial.Type.BoxText:
						tutorialTexts.Add(thistut.text);
						tutorialBoxHeight += 38;
						tutorialStep++;
						break;

					// The first call loads the frame count. Later calls count it down, and the
					// call that finds 0 resets the counter to -1 and moves to the next step. A
					// count of 300 therefore spans 302 calls, and fast forward, which makes two
					// updates per frame, halves the time it takes.
					case Tutorial.Type.Pause:
						if (tutorialFrameCount == -1)
						{
							tutorialFrameCount = thistut.frameCount;
						}
						else if (tutorialFrameCount == 0)
						{
							tutorialFrameCount = -1;
							tutorialStep++;
						}
						else
						{
							tutorialFrameCount--;
						}
						break;

					case Tutorial.Type.Activate:
						ProcessPlayerAction((int)thistut.x, (int)thistut.y);
						tutorialStep++;
						break;

					case Tutorial.Type.WaitForFastForward:
						// Wait for fast forward and then stop it smoothly
						switch (tutorialFastForward)
						{
							// The step marks itself as waiting (1). UpdateNormal sets 2 when the
							// shoulder button is held, and the step then resets to 0 and moves on.
							case 0:
								tutorialFastForward = 1;
								break;
							case 2:
								tutorialFastForward = 0;
								tutorialStep++;
								break;
						}
						break;
				}
			} while (tutorialStep != originalStep);
		}

		/// <summary>
		/// Advances gameplay. The update runs once, or twice while fast forward is held, and each
		/// pass does a fixed sequence: it checks for completion or time up, then for pausing, then
		/// moves the player and aliens around the tile replots, then updates droplets and the other
		/// objects.
		/// </summary>
		private void UpdateNormal(GameTime gameTime)
		{
			int timesToUpdate = 1;

			// Nothing advances until Draw has run twice since Startup; resetting the game's
			// elapsed time stops the time spent loading from counting as play.
			if (drawCount < 2)
			{
				game.ResetElapsedTime();
				return;
			}

			// The tap timer counts once per call, not once per pass, so fast forward does not make
			// taps switch faster.
			if (tapTicks == 0)
			{
				ChooseTap();
			}
			else
			{
				tapTicks--;
			}

			if (game.inputManager.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.RightShift) || game.inputManager.IsButtonDown(Microsoft.Xna.Framework.Input.Buttons.RightShoulder))
			{
				timesToUpdate = 2;

				if (tutorialFastForward == 1)
				{
					tutorialFastForward = 2;
				}
			}

			// A pass leaves early only when it pauses. Completion and time up change the state but
			// let the rest of the pass run.
			for (int loop = timesToUpdate; loop > 0; loop--)
			{
				if (drawCount >= 2)
				{
                    timeElapsed += gameTime.ElapsedGameTime.Ticks;

					if (LevelSet.Developer == "Velnolio" && LevelSet.Name == "Training")
					{
						ProcessTraining();
					}

					// Completion is checked only on the last pass, so a fast-forward frame can
					// finish the level at most once. Elapsed time is already included, so the
					// recorded seconds cover this frame.
					if (dropletsCollected >= dropletsToComplete && loop == 1)
					{
						// Training is recognised here by the reference to the training set, while
						// ProcessTraining is chosen by developer and name. Only the non-training
						// path records statistics, highscores and awards.
						if (LevelSet != game.trainingLevelSet)
						{
							// Calculate time awards

							double seconds = timeElapsed / 10000000.0;
							int levelScore = score - levelStartScore;

							LevelStatistics stats = LevelSet.Statistics[(int)Difficulty][Level];
							PlayerManager.PlayerLevelSet levelSet = game.playerManager.GetPlayerSetFromLevelSet(LevelSet);
							double recordTime = levelSet.difficulties[(int)Difficulty].levels[Level].time;
							int recordScore = levelSet.difficulties[(int)Difficulty].levels[Level].score;

							HighscoreTable table = game.highscoreManager.RetrieveHighscoreTable(LevelSet, Difficulty, Level);

							// Counts text lines for the completion box: 8.5 lines, or 10.5 with an
							// online account, which gives 50 + 8.5 × 38 = 373 or 50 + 10.5 × 38 =
							// 449 pixels. When a table is empty, the score record becomes 0 and
							// the time record 1000 seconds, so the first finish beats both.
							double offset = 0;
							if (table.scoreHighscores.Count > 0)
							{
								scoreRecord = table.scoreHighscores[0].score;
							}
							else
							{
								scoreRecord = 0;
							}
							if (table.timeHighscores.Count > 0)
							{
								timeRecord = table.timeHighscores[0].time;
							}
							else
							{
								timeRecord = 1000;
							}
							offset += 8.5;
							if (game.GetOnlineGamertag() != null)
							{
								offset += 2;

								if (table.scoreOnlineHighscores.Count > 0)
								{
									scoreOnlineRecord = table.scoreOnlineHighscores[0].score;
								}
								else
								{
									scoreOnlineRecord = 0;
								}
								if (table.timeOnlineHighscores.Count > 0)
								{
									timeOnlineRecord = table.timeOnlineHighscores[0].time;
								}
								else
								{
									timeOnlineRecord = 1000;
								}
							}

							stats.success++;
							statusBoxHeight = StatusBoxInitialHeight + (int)(offset * 38);
							timeAward = game.GetAwardFromTime(Level, seconds);
							scoreAward = game.GetAwardFromScore(Level, levelScore);

							// The saved personal best changes only on a strictly faster time or a
							// strictly higher score. The level is marked Complete either way.
							if (seconds < recordTime)
							{
								levelSet.difficulties[(int)Difficulty].levels[Level].time = seconds;
							}
							
							if (levelScore > recordScore)
							{
								levelSet.difficulties[(int)Difficulty].levels[Level].score = levelScore;
							}

							levelSet.difficulties[(int)Difficulty].levels[Level].state = PlayerManager.PlayerLevelState.Complete;

							int completeAmount = 0;

							// Determine the number of complete levels
							for (int i = 0; i < LevelSet.Length; i++)
							{
								if (levelSet.difficulties[(int)Difficulty].levels[i].state == PlayerManager.PlayerLevelState.Complete)
								{
									completeAmount++;
								}
							}

							// Unlocks up to five levels beyond the number completed, with a cap of
							// 40. For example, 3 completed levels unlock levels 0 to 7; levels at
							// or past the set's length would be out of range, since the loop does
							// not check it.
							int newDesired = completeAmount + 5;
							if (newDesired > 40)
							{
								newDesired = 40;
							}
							for (int i = 0; i < newDesired; i++)
							{
								if (levelSet.difficulties[(int)Difficulty].levels[i].state == PlayerManager.PlayerLevelState.Locked)
								{
									levelSet.difficulties[(int)Difficulty].levels[i].state = PlayerManager.PlayerLevelState.Unlocked;
								}
							}

							game.highscoreManager.AddScore(LevelSet, Difficulty, Level, levelScore);
							game.highscoreManager.AddTime(LevelSet, Difficulty, Level, seconds);

							// Campaign-only awards: finishing level index 0, index 4 after
							// starting the run at 0, and index 11 without firing. Medals are then
							// recounted, which may set gameComplete.
							if (LevelSet.Name == "Orcna" && LevelSet.Developer == "Velnolio")
							{
								if (Level == 0)
								{
									if (!game.playerManager.Data.completeFirstLevel.unlocked)
									{
										game.playerManager.Data.completeFirstLevel.unlocked = true;
										game.awardmentManager.Add("Completed First Level");
									}
								}
								if (Level == 4 && StartLevel == 0)
								{
									if (!game.playerManager.Data.completeFirstFiveLevels.unlocked)
									{
										game.playerManager.Data.completeFirstFiveLevels.unlocked = true;
										game.awardmentManager.Add("Completed First Five Levels");
									}
								}
								if (Level == 11)
								{
									if (!player.Fired)
									{
										if (!game.playerManager.Data.completeLevel12NoGun.unlocked)
										{
											game.playerManager.Data.completeLevel12NoGun.unlocked = true;
											game.awardmentManager.Add("Completed Level 12 Without Firing");
										}
									}
								}

								RecalculateMedals();
							}
						}
						else
						{
							statusBoxHeight = StatusBoxInitialHeight + 6 * 38;
						}

						SaveAllData();
						state = State.LevelComplete;
					}
					else if (timeElapsed >= timeAllowed)
					{
						/* Lost the level */
						statusBoxHeight = StatusBoxInitialHeight + 5 * 38;
						state = State.TimeUp;
						SaveAllData();
					}

					// Escape, Start or a visible system guide pauses the game, but not while the
					// player is dying; returning here skips the rest of the pass.
					if (!player.Dying)
					{
						if (game.inputManager.IsKeyPressed(Microsoft.Xna.Framework.Input.Keys.Escape) || game.inputManager.IsButtonPressed(Microsoft.Xna.Framework.Input.Buttons.Start) ||
							((game.Components.Count > 0) && Microsoft.Xna.Framework.GamerServices.Guide.IsVisible))
						{
							state = State.Paused;
							menuPosition = 0;
							return;
						}
					}

					dirtyDroplets.Clear();
					player.PreUpdate(gameTime);

					// Cache droplets near the player
					Rectangle selectedRect = new Rectangle(player.Rect.X - 4, player.Rect.Y - 4, player.Rect.Width + 8, player.Rect.Height + 8);
					// Collects the droplets whose rectangles meet the player's rectangle grown by
					// 4 pixels on every side, before anything moves.
					foreach (Droplet drop in droplets)
					{
						if (drop.Rect.Intersects(selectedRect))
						{
							dirtyDroplets.Add(drop);
						}
					}

					// Pre update aliens
					foreach (Alien alien in aliens)
					{
						// Every alien's PreUpdate runs before any PostUpdate, and the first set of
						// replots happens between the two.
						alien.PreUpdate(gameTime);
					}

					// Set map squares
					ReplotGameAreaTiles(false);

					// Post update aliens
					for (int i = 0; i < aliens.Count; i++)
					{
						Alien alien = aliens[i];

						alien.PostUpdate(gameTime);

						// Dead aliens are removed here, and the index goes back one so the next
						// alien is not skipped. This also lowers the living count that AddAlien
						// compares with the level total.
						if (alien.Dead)
						{
							aliens.RemoveAt(i);
							i--;
						}
					}

					player.PostUpdate(gameTime);

					// Set map squares
					ReplotGameAreaTiles(true);
					CalculatePlotPosition();

					// Draw interesting droplets
					foreach (Droplet droplet in dirtyDroplets)
					{
						// Draws the nearby droplets again after the tile replots above, which can
						// paint over the cells around the player.
						droplet.Draw(gameTime);
					}

					// The limit is fixed at the start of each loop and goes down with each
					// removal, so objects added during the loop are not updated until the next
					// pass. A droplet is removed when its Update returns true.
					int limit = droplets.Count;
					for (int i = 0; i < limit; i++)
					{
						Droplet droplet = droplets[i];

						if (droplet.Update(gameTime))
						{
							droplets.RemoveAt(i);
							i--;
							limit--;
						}
					}

					limit = pinkTiles.Count;
					for (int i = 0; i < limit; i++)
					{
						PinkTile pinkTile = pinkTiles[i];

						pinkTile.Update(gameTime);

						if (pinkTile.Dead)
						{
							pinkTiles.RemoveAt(i);
							i--;
							limit--;
						}
					}

					limit = plungers.Count;
					for (int i = 0; i < limit; i++)
					{
						Plunger plunger = plungers[i];

						plunger.Update(gameTime);

						if (plunger.Dead)
						{
							plungers.RemoveAt(i);
							i--;
							limit--;
						}
					}

					limit = motionSquares.Count;
					for (int i = 0; i < limit; i++)
					{
						MotionSquare motionSquare = motionSquares[i];

						motionSquare.Update(gameTime);

						if (motionSquare.Dead)
						{
							motionSquares.RemoveAt(i);
							i--;
							limit--;
						}
					}

					limit = particles.Count;
					for (int i = 0; i < limit; i++)
					{
						Particle particle = particles[i];
						particle.Update(gameTime);

						if (particle.Dead)
						{
							particles.RemoveAt(i);
							i--;
							limit--;
						}
					}

					foreach (Tap tap in taps)
					{
						tap.Update(gameTime);
					}
					foreach (Gun gun in guns)
					{
						gun.Update(gameTime);
					}
					foreach (Door door in doors)
					{
						door.Update(gameTime);
					}
					foreach (AlienLauncher alienLauncher in alienLaunchers)
					{
						// drawCount is always 2 or more here, because the pass itself requires it.
						if (drawCount >= 2)
						{
							alienLauncher.Update(gameTime);
						}
					}
				}
			}

			// Clamp elapsed time
			if (timeElapsed > timeAllowed)
			{
				// Clamps elapsed time so the time gauge can never draw past full; the extra time
				// from penalties is lost once the limit is reached.
				timeElapsed = timeAllowed;
			}
		}

		/// <summary>
		/// Moves the menu selection with key repeat and acts on Enter. Escape, or choosing Resume,
		/// goes back to Normal, and Resume also sets the player's place-block-pressed flag.
		/// </summary>
		private void UpdatePaused(GameTime gameTime)
		{
			CheckUp();
			CheckDown();

			if (game.inputManager.IsKeyPressed(Microsoft.Xna.Framework.Input.Keys.Escape))
			{
				state = State.Normal;
			}

			if (game.inputManager.IsKeyPressed(Microsoft.Xna.Framework.Input.Keys.Enter) || game.inputManager.IsEnterButtonPressed())
			{
				switch (menuPosition)
				{
					case 0:
						state = State.Normal;
						player.PlaceBlockPressed = true;
						break;

					case 1:
						RestartLevel();
						break;

					case 2:
						game.gameState.SetState(GameState.MainMenu);
						break;
				}
			}
		}

		/// <summary>
		/// Restores the score to its value at the start of the level, so points from the abandoned
		/// attempt are dropped. Startup then reads that value back as the new starting score.
		/// </summary>
		private void RestartLevel()
		{
			score = levelStartScore;
			Startup();
		}

		/// <summary>
		/// Handles key repeat. A direction other than the one held moves at once and waits 30
		/// calls. Holding it moves again when the count reaches 0, then every 8 calls. For example,
		/// a held Up moves on calls 1, 31, 39 and 47.
		/// </summary>
		private void Move(Direction direction)
		{
			if (keyHeld == direction)
			{
				downTicks--;
				if (downTicks == 0)
				{
					downTicks = KeyRepeatTicks;
				}
				else
				{
					return;
				}
			}
			else
			{
				downTicks = KeyFirstTicks;
			}

			keyHeld = direction;

			switch (direction)
			{
				case Direction.Up:
					menuPosition--;
					if (menuPosition < 0)
					{
						menuPosition = 2;
					}
					break;

				case Direction.Down:
					menuPosition++;
					if (menuPosition > 2)
					{
						menuPosition = 0;
					}
					break;
			}
		}

		/// <summary>
		/// Moves up while any up key or button is held. When all of them are released, it clears
		/// keyHeld, so the next press moves at once instead of waiting for the repeat count.
		/// </summary>
		private void CheckUp()
		{
			if (game.inputManager.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.OemTilde) || game.inputManager.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.Up) || game.inputManager.IsButtonDown(Microsoft.Xna.Framework.Input.Buttons.LeftThumbstickUp))
			{
				Move(Direction.Up);
			}

			if (game.inputManager.IsKeyUp(Microsoft.Xna.Framework.Input.Keys.OemTilde) && game.inputManager.IsKeyUp(Microsoft.Xna.Framework.Input.Keys.Up) && game.inputManager.IsButtonUp(Microsoft.Xna.Framework.Input.Buttons.LeftThumbstickUp))
			{
				if (keyHeld == Direction.Up)
				{
					keyHeld = Direction.None;
				}
			}
		}

		private void CheckDown()
		{
			if (game.inputManager.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.OemQuestion) || game.inputManager.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.Down) || game.inputManager.IsButtonDown(Microsoft.Xna.Framework.Input.Buttons.LeftThumbstickDown))
			{
				Move(Direction.Down);
			}

			if (game.inputManager.IsKeyUp(Microsoft.Xna.Framework.Input.Keys.OemQuestion) && game.inputManager.IsKeyUp(Microsoft.Xna.Framework.Input.Keys.Down) && game.inputManager.IsButtonUp(Microsoft.Xna.Framework.Input.Buttons.LeftThumbstickDown))
			{
				if (keyHeld == Direction.Down)
				{
					keyHeld = Direction.None;
				}
			}
		}

		/// <summary>
		/// Ignores input until the save finishes. Continue moves Level on first, so the checks
		/// below look at the next level: a trial build stops at index 5 with the purchase box (50 +
		/// 7 × 38 = 316). The main menu is shown at the end of the set, at a locked level, or after
		/// a completion award. Otherwise the next level starts.
		/// </summary>
		private void UpdateLevelComplete(GameTime gameTime)
		{
			if (!savingData)
			{
				if (game.inputManager.IsKeyPressed(Microsoft.Xna.Framework.Input.Keys.Enter) || game.inputManager.IsEnterButtonPressed() || game.inputManager.IsButtonPressed(Microsoft.Xna.Framework.Input.Buttons.Start))
				{
					PlayerManager.PlayerLevelSet set = game.playerManager.GetPlayerSetFromLevelSet(this.LevelSet);
					Level++;
					if (Level == 5 && GameMain.IsTrialMode)
					{
						statusBoxHeight = StatusBoxInitialHeight + 7 * 38;
						state = State.Purchase;
						return;
					}
					else if (Level == LevelSet.Length || set.difficulties[(int)Difficulty].levels[Level].state == PlayerManager.PlayerLevelState.Locked || gameComplete)
					{
						if (gameComplete)
						{
							gameComplete = false;
							game.menuScreen.SetMenuState(MenuScreen.MenuState.Credits);
						}
						game.gameState.SetState(GameState.MainMenu);
					}
					else
					{
						Startup();
					}
				}

				// Retry restarts the current Level. If continue was pressed in the same update,
				// Level has already been moved on.
				if (LevelSet != game.trainingLevelSet && (game.inputManager.IsKeyPressed(Microsoft.Xna.Framework.Input.Keys.Tab) || game.inputManager.IsButtonPressed(Microsoft.Xna.Framework.Input.Buttons.X)))
				{
					RestartLevel();
				}
			}
		}

		/// <summary>
		/// Does nothing while a purchase is in progress or the system guide is showing. Once the
		/// build is no longer a trial, it saves player data, asks the player to re-enable storage
		/// if there is no device, and starts Level, which is already the next level, when the save
		/// succeeds.
		/// </summary>
		private void UpdatePurchase(GameTime gameTime)
		{
			if (!game.purchaseManager.InProgress && (game.Components.Count == 0 || !Microsoft.Xna.Framework.GamerServices.Guide.IsVisible))
			{
				if (game.inputManager.IsKeyPressed(Microsoft.Xna.Framework.Input.Keys.Enter) || game.inputManager.IsEnterButtonPressed())
				{
					game.purchaseManager.StartPurchase();
				}

				if (game.inputManager.IsKeyPressed(Microsoft.Xna.Framework.Input.Keys.Escape) || game.inputManager.IsBackButtonPressed())
				{
					game.gameState.SetState(GameState.MainMenu);
				}

				if (!GameMain.IsTrialMode)
				{
					if (playerSaveRequest != null)
					{
						if (playerSaveRequest.Progress == StorageManagerRequest.RequestProgress.NoStorageDevice)
						{
							if (game.inputManager.IsEnterButtonPressed() || game.inputManager.IsKeyPressed(Microsoft.Xna.Framework.Input.Keys.Enter))
							{
								game.storageManager.Enable();
								playerSaveRequest = game.playerManager.SavePlayerData();
							}
						}
						else if (playerSaveRequest.Progress == StorageManagerRequest.RequestProgress.Success)
						{
							playerSaveRequest = null;
							Startup();
						}
					}
					else
					{
						playerSaveRequest = game.playerManager.SavePlayerData();
					}
				}
			}
		}

		/// <summary>
		/// Shared by game over and time up; after the save, continue only returns to the main menu.
		/// </summary>
		private void UpdateLevelFailure(GameTime gameTime)
		{
			if (!savingData)
			{
				if (game.inputManager.IsKeyPressed(Microsoft.Xna.Framework.Input.Keys.Enter) || game.inputManager.IsEnterButtonPressed() || game.inputManager.IsButtonPressed(Microsoft.Xna.Framework.Input.Buttons.Start))
				{
					game.gameState.SetState(GameState.MainMenu);
				}
			}
		}

		/// <summary>
		/// Running total across levels; levelStartScore keeps its value at the latest Startup, and
		/// the difference is the level score.
		/// </summary>
		int score;
		int levelStartScore;
		/// <summary>
		/// Counts draws since Startup and stops at 2; UpdateNormal waits until it reaches 2.
		/// </summary>
		int drawCount;

		/// <summary>
		/// Outside normal play, this turns off pad vibration and watches any pending save before
		/// handing off to the handler for the current state, then swaps the texture indices.
		/// </summary>
		public void Update(GameTime gameTime)
		{
			long initNow = Environment.TickCount;

			// Get rid of this so we can select nav with menus
			if (state != State.Normal)
			{
				Microsoft.Xna.Framework.Input.GamePad.SetVibration(game.PlayerIndex, 0, 0);

				if (savingData)
				{
					if (!game.storageManager.IsBusy)
					{
						if (levelSetRequest.Progress == StorageManagerRequest.RequestProgress.NoStorageDevice ||
							playerSaveRequest.Progress == StorageManagerRequest.RequestProgress.NoStorageDevice)
						{
							// When either save reports no storage device, the box grows to 50 + 8
							// × 38 = 354, and the previous height is kept so it can be restored. A
							// confirm press re-enables storage and saves both sets of data again.
							int newHeight = StatusBoxInitialHeight + 8 * 38;
							
							if (newHeight != statusBoxHeight)
							{
								oldStatusBoxHeight = statusBoxHeight;
								statusBoxHeight = newHeight;
							}

							if (game.inputManager.IsKeyPressed(Microsoft.Xna.Framework.Input.Keys.Enter) || game.inputManager.IsEnterButtonPressed() || game.inputManager.IsButtonPressed(Microsoft.Xna.Framework.Input.Buttons.Start))
							{
								game.storageManager.Enable();
								statusBoxHeight = oldStatusBoxHeight;
								SaveAllData();
							}
						}
						else
						{
							// Save finished: clears the flag that holds back the end screens'
							// input. The player request is cleared, while the level-set request
							// stays as it is.
							savingData = false;
							playerSaveRequest = null;
						}
					}
				}
			}

			switch (state)
			{
				case State.Normal:
					UpdateNormal(gameTime);
					break;

				case State.Paused:
					UpdatePaused(gameTime);
					break;

				case State.LevelComplete:
					UpdateLevelComplete(gameTime);
					break;

				case State.GameOver:
				case State.TimeUp:
					UpdateLevelFailure(gameTime);
					break;

				case State.Purchase:
					UpdatePurchase(gameTime);
					break;
			}

			// The texture index just used for updating becomes the one Draw shows, and the update
			// index flips between 0 and 1.
			drawTexture = updateTexture;
			updateTexture = 1 - updateTexture;
			updateTime = Environment.TickCount - initNow;

			if (updateTime > 5)
				Console.WriteLine("updateTime: " + updateTime);
		}

		/// <summary>
		/// Uses the same box geometry as DrawStatusBox: x 250, width 460, centred in 544 rows. For
		/// example, a height of 354 gives y = 95.
		/// </summary>
		private void GetStatusBoxTextOffset(out int textX, out int textY)
		{
			int x = 250;
			int y = (544 - statusBoxHeight) / 2;

			game.boxRenderer.GetBoxTextOffset(x, y, StatusBoxWidth, statusBoxHeight, out textX, out textY);
		}

		private void DrawStatusBox(GameTime gameTime)
		{
			int x = 250;
			int y = (544 - statusBoxHeight) / 2;
			game.boxRenderer.DrawBox(new Color(85, 85, 85), x, y, StatusBoxWidth, statusBoxHeight, 1);
		}

		/// <summary>
		/// A fixed box at (354, 152), 252 × 240, with the title, then a blank line, then the three
		/// items. An item is drawn in white when menuPosition matches it and in light green
		/// otherwise.
		/// </summary>
		private void DrawPaused(GameTime gametime, SpriteBatch spriteBatch)
		{
			int x = 354;
			int y = 152;
			game.boxRenderer.DrawBox(new Color(85, 85, 85), x, y, PauseBoxWidth, PauseBoxHeight, 1);
			game.boxRenderer.GetBoxTextOffset(x, y, PauseBoxWidth, PauseBoxHeight, out int textX, out int textY);

			game.textRenderer.DrawBigText(new Color(255, 136, 119), textX, textY, "Game Paused");
			textY += 38 * 2;

			game.textRenderer.DrawBigText((menuPosition == 0) ? SelectedColor : DefaultColor, textX, textY, "Resume Game");
			textY += 38;
			game.textRenderer.DrawBigText((menuPosition == 1) ? SelectedColor : DefaultColor, textX, textY, "Restart Level");
			textY += 38;
			game.textRenderer.DrawBigText((menuPosition == 2) ? SelectedColor : DefaultColor, textX, textY, "Quit to Menu");
			textY += 38;
		}

		/// <summary>
		/// The level score and time are worked out again from current values. The record lines
		/// compare them with the records read before this run was added to the highscores, so "new
		/// record" means the previous best was beaten.
		/// </summary>
		private void DrawLevelComplete(GameTime gametime, SpriteBatch spriteBatch)
		{
			DrawStatusBox(gametime);

			double seconds = timeElapsed / 10000000.0;
			int levelScore = score - levelStartScore;

			GetStatusBoxTextOffset(out int textX, out int textY);

			if (LevelSet == game.trainingLevelSet)
			{
				game.textRenderer.DrawBigText(Color.White, 480, textY, "Tutorial level complete", TextRenderer.Alignment.Centre);
				textY += 38;
				textY += 19;
				game.textRenderer.DrawBigText(DefaultColor, 480, textY, "Now you should be ready", TextRenderer.Alignment.Centre);
				textY += 38;
				game.textRenderer.DrawBigText(DefaultColor, 480, textY, "to tackle some of", TextRenderer.Alignment.Centre);
				textY += 38;
				game.textRenderer.DrawBigText(DefaultColor, 480, textY, "the missions!", TextRenderer.Alignment.Centre);
			}
			else
			{
				game.textRenderer.DrawBigText(Color.White, textX, textY, "Level " + (Level + 1).ToString("000") + " complete");
				textY += 38;

				textY += 19;

				game.textRenderer.DrawBigText(new Color(68, 136, 68), textX, textY, "Level score");
				game.textRenderer.DrawBigText(game.GetColorFromAward(scoreAward), textX + StatusBoxWidth - 144, textY, "" + levelScore);
				textY += 38;

				if (levelScore > scoreRecord)
				{
					game.textRenderer.DrawBigText(game.GoldColor, textX, textY, "New record local score!");
				}
				else
				{
					game.textRenderer.DrawBigText(new Color(68, 136, 68), textX, textY, "Record local score");
					game.textRenderer.DrawBigText(Color.White, textX + StatusBoxWidth - 144, textY, "" + scoreRecord);
				}
				if (game.GetOnlineGamertag() != null)
				{
					textY += 38;
					if (levelScore > scoreOnlineRecord)
					{
						game.textRenderer.DrawBigText(game.GoldColor, textX, textY, "New record online score!");
					}
					else
					{
						game.textRenderer.DrawBigText(new Color(68, 136, 68), textX, textY, "Record online score");
						game.textRenderer.DrawBigText(Color.White, textX + StatusBoxWidth - 144, textY, "" + scoreOnlineRecord);
					}
				}
				
				textY += 19;
				textY += 38;

				game.textRenderer.DrawBigText(new Color(68, 136, 68), textX, textY, "Time taken");
				game.textRenderer.DrawBigText(game.GetColorFromAward(timeAward), textX + StatusBoxWidth - 144, textY, "" + seconds.ToString("00.00"));
				textY += 38;

				// The time record is beaten only by a strictly lower time; an equal time shows the
				// old record.
				if (seconds >= timeRecord)
				{
					game.textRenderer.DrawBigText(new Color(68, 136, 68), textX, textY, "Record local time");
					game.textRenderer.DrawBigText(Color.White, textX + StatusBoxWidth - 144, textY, "" + timeRecord.ToString("00.00"));
				}
				else
				{
					game.textRenderer.DrawBigText(game.GoldColor, textX, textY, "New record local time!");
				}
				if (game.GetOnlineGamertag() != null)
				{
					textY += 38;
					if (seconds >= timeOnlineRecord)
					{
						game.textRenderer.DrawBigText(new Color(68, 136, 68), textX, textY, "Record online time");
						game.textRenderer.DrawBigText(Color.White, textX + StatusBoxWidth - 144, textY, "" + timeOnlineRecord.ToString("00.00"));
					}
					else
					{
						game.textRenderer.DrawBigText(game.GoldColor, textX, textY, "New record online time!");
					}
				}
			}

			textY += 19 + 38;

			// While saving, only a saving message is shown, one extra line lower outside training.
			// Otherwise the prompts offer retry (not in training) and continue, matching the keys
			// that UpdateLevelComplete accepts.
			if (savingData)
			{
				if (LevelSet != game.trainingLevelSet)
				{
					textY += 38;
				}
				game.textRenderer.DrawBigText(new Color(255, 136, 119), 480, textY, "Saving... please wait", TextRenderer.Alignment.Centre);
			}
			else
			{
				if (LevelSet != game.trainingLevelSet)
				{
					game.textRenderer.DrawBigText(new Color(255, 136, 119), 480, textY, "Press " + recordsText + " to retry", TextRenderer.Alignment.Centre);
					textY += 38;
				}
				game.textRenderer.DrawBigText(new Color(255, 136, 119), 480, textY, "Press " + actionText + " to continue", TextRenderer.Alignment.Centre);
			}
		}

		/// <summary>
		/// Draws the trial message and the purchase and quit prompts centred at x 480, starting at
		/// the status box's text offset.
		/// </summary>
		private void DrawPurchase(GameTime gametime, SpriteBatch spriteBatch)
		{
			GetStatusBoxTextOffset(out int textX, out int textY);

			textX = 480;

			game.textRenderer.DrawBigText(DefaultColor, textX, textY, "Thank you for playing this", TextRenderer.Alignment.Centre);
			textY += 38;
			game.textRenderer.DrawBigText(DefaultColor, textX, textY, "trial version! Would you", TextRenderer.Alignment.Centre);
			textY += 38;
			game.textRenderer.DrawBigText(DefaultColor, textX, textY, "like to purchase the full", TextRenderer.Alignment.Centre);
			textY += 38;
			game.textRenderer.DrawBigText(DefaultColor, textX, textY, "game?", TextRenderer.Alignment.Centre);
			textY += 38;

			textY += 38;

			game.textRenderer.DrawBigText(new Color(255, 136, 119), textX, textY, "Press " + actionText + " to purchase", TextRenderer.Alignment.Centre);
			textY += 38;
			game.textRenderer.DrawBigText(new Color(255, 136, 119), textX, textY, "Press " + backText + " to quit", TextRenderer.Alignment.Centre);
			textY += 38;
		}

		/// <summary>
		/// Message at the top, final total score two lines lower (+76) and the prompt or saving
		/// message four lines lower (+152).
		/// </summary>
		private void DrawGenericDeath(GameTime gametime, SpriteBatch spriteBatch, string message)
		{
			GetStatusBoxTextOffset(out int textX, out int textY);

			game.textRenderer.DrawBigText(Color.White, textX, textY, message);

			game.textRenderer.DrawBigText(new Color(68, 136, 68), textX, textY + 76, "Final score");
			game.textRenderer.DrawBigText(Color.White, textX + StatusBoxWidth - 144, textY + 76, "" + score);
		
			if (savingData)
			{
				game.textRenderer.DrawBigText(new Color(255, 136, 119), 480, textY + 152, "Saving... please wait", TextRenderer.Alignment.Centre);
			}
			else
			{
				game.textRenderer.DrawBigText(new Color(255, 136, 119), 480, textY + 152, "Press " + actionText + " to continue", TextRenderer.Alignment.Centre);
			}
		}

		private void DrawGameOver(GameTime gametime, SpriteBatch spriteBatch)
		{
			DrawStatusBox(gametime);
			DrawGenericDeath(gametime, spriteBatch, "Game Over");
		}

		private void DrawTimeUp(GameTime gametime, SpriteBatch spriteBatch)
		{
			DrawStatusBox(gametime);
			DrawGenericDeath(gametime, spriteBatch, "Time Up");
		}

		/// <summary>
		/// Copies the visible part of the pixel buffer into the chosen texture, then draws the map,
		/// the gauges, blocks, particles, score, the tutorial box and any overlay for the current
		/// state, all in one sprite batch.
		/// </summary>
		public void Draw(GameTime gameTime)
		{
			GraphicsDeviceManager graphics = game.graphics;
			SpriteBatch spriteBatch = game.spriteBatch;

			Texture2D tex;
			Rectangle rec;

			long initNow = Environment.TickCount;

			Texture2D mainTex = mainTextures[drawTexture];
			for (int i = divisions - 1; i >= 0; i--)
			{
				long setDataNow = Environment.TickCount;

				// Each strip copies 272 buffer rows starting at row -plotY plus the strip's
				// offset. For example, with plotY = -28 the lower strip reads from row 300 (28 +
				// 272) for 272 × width pixels.
				mainTex.SetData<Color>(0, mainTexRectangles[i], mainArea.Colors, ((-plotY) + mainTexRectangles[i].Y) * mainArea.Width, mainArea.Width * divisionHeight);
			}

			spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullCounterClockwise);

			long spriteBegin = Environment.TickCount;

			// Always draws a 960 × 544 region from the texture's top-left corner at plotX.
			spriteBatch.Draw(mainTex, new Vector2(plotX, 0), new Rectangle(0, 0, 960, 544), Color.White);

			// Counts up to two draws after Startup, which is the point where UpdateNormal starts
			// advancing the game.
			if (drawCount < 2)
			{
				drawCount++;
			}

			tex = game.tileManager.GetStatusTexture(TileManager.StatusItem.Background, out rec);
			spriteBatch.Draw(tex, new Vector2(StatusLiquidBarX, StatusLiquidBarY), rec, Color.White);
			spriteBatch.Draw(tex, new Vector2(StatusTimeBarX, StatusTimeBarY), rec, Color.White);

            //Liquid level indicator
            tex = game.tileManager.GetStatusLiquidTexture(liquidType, out rec);
            // The gauge height is rounded down to an even number of pixels; for example, 50 of 400
            // droplets gives 160 × 50 / 400 = 20. The bar grows up from the bottom of the gauge.
            int statusLiquidLevel = dropletsCollected * StatusLiquidHeight / dropletsToComplete / 2 * 2;

            spriteBatch.Draw(tex,
                             new Rectangle(StatusLiquidX, StatusLiquidBarY + StatusLiquidHeight - statusLiquidLevel + 2, rec.Width, statusLiquidLevel),
                             rec,
                             Color.White);

			// Draw time level bar
			tex = game.tileManager.GetStatusTimeTexture(out rec);

            if (levelPreviouslyCompleted)
            {
                //Draw Bronze marker
                int bronzeY = (int)(levelData.Awards[(int)Difficulty].times[1] * 10000000.0 * StatusTimeHeight / timeAllowed / 2) * 2;
                // Only for a level already completed: each award time is scaled against the time
                // limit and rounded down to even. For example, a 30-second mark in a 60-second
                // limit gives 162 × 30 / 60 = 81, drawn at 80.
                spriteBatch.Draw(tex,
                    new Rectangle(StatusTimeX, StatusTimeY - bronzeY + 2, rec.Width, 2),
                    rec, game.BronzeColor);

                //Draw Silver marker
                int silverY = (int)(levelData.Awards[(int)Difficulty].times[2] * 10000000.0 * StatusTimeHeight / timeAllowed / 2) * 2;
                spriteBatch.Draw(tex,
                    new Rectangle(StatusTimeX, StatusTimeY - silverY + 2, rec.Width, 2),
                    rec, game.SilverColor);

                //Draw Gold marker
                int goldY = (int)(levelData.Awards[(int)Difficulty].times[3] * 10000000.0 * StatusTimeHeight / timeAllowed / 2) * 2;
                spriteBatch.Draw(tex,
                    new Rectangle(StatusTimeX, StatusTimeY - goldY + 2, rec.Width, 2),
                    rec, game.GoldColor);
            }

			// Elapsed time is scaled the same way; it never goes above timeAllowed, so the bar is
			// at most 162 pixels tall.
			int timeY = (int)(timeElapsed * StatusTimeHeight / timeAllowed / 2) * 2;

			spriteBatch.Draw(tex, new Rectangle(StatusTimeX, StatusTimeY - timeY + 2, rec.Width, timeY), rec, new Color(189, 49, 49));

			// Draw miniblocks
			tex = game.tileManager.GetMiniBlockTexture(out rec);

			// Stacks one mini block per carried block, 12 pixels apart going upward.
			for (int i = blockCount - 1; i >= 0; i--)
			{
				spriteBatch.Draw(tex, new Vector2(MiniBlockX, MiniBlockY - (i * 12)), rec, Color.White);
			}

			// Draw levels and backdrop
			tex = game.tileManager.GetStatusTexture(TileManager.StatusItem.Liquid, out rec);
			spriteBatch.Draw(tex, new Vector2(StatusLiquidBarX, StatusLiquidBarY), rec, Color.White);
			tex = game.tileManager.GetStatusTexture(TileManager.StatusItem.Time, out rec);
			spriteBatch.Draw(tex, new Vector2(StatusTimeBarX, StatusTimeBarY), rec, Color.White);

			foreach (Particle particle in particles)
			{
				particle.Draw(gameTime, spriteBatch, plotX, plotY);
			}

			int x = 48;

			int value = score;
			// Draws the four lowest digits from right to left, 16 pixels apart starting at ScoreX
			// + 48. For example, 1234 draws 4, 3, 2 and 1; a score of 10000 or more shows only its
			// last four digits.
			for (int i = 0; i < 4; i++)
			{
				tex = game.tileManager.GetScoreTexture(value % 10, out rec);
				value /= 10;
				spriteBatch.Draw(tex, new Vector2(ScoreX + x, ScoreY), rec, Color.White);
				x -= 16;
			}

			if (tutorialBoxWidth >= 0 && tutorialBoxHeight >= 0)
			{
				int newTutorialBoxX = tutorialBoxX;
				int newTutorialBoxY = tutorialBoxY;

				// A position of -1 means automatic. The box goes to the right when the player is
				// left of x 480, and near the bottom when the player is in the top half of the
				// map.
				if (newTutorialBoxX == -1)
				{
					if (player.X < 480)
					{
						newTutorialBoxX = 802 - tutorialBoxWidth;
					}
					else
					{
						newTutorialBoxX = 200;
					}
				}
				if (newTutorialBoxY == -1)
				{
					if (player.Y < map.GetLength(1) * TileManager.MapTileHeight / 2)
					{
						newTutorialBoxY = 526 - tutorialBoxHeight;
					}
					else
					{
						newTutorialBoxY = StatusLiquidBarY;
					}
				}

				// Only the automatic X is saved back, so the side chosen on the first draw stays
				// fixed for that box, while the automatic Y is worked out again every frame.
				tutorialBoxX = newTutorialBoxX;
				game.boxRenderer.DrawBox(new Color(85, 85, 85), newTutorialBoxX, newTutorialBoxY, tutorialBoxWidth, tutorialBoxHeight, 1f);

				game.boxRenderer.GetBoxTextOffset(newTutorialBoxX, newTutorialBoxY, tutorialBoxWidth, tutorialBoxHeight, out int textX, out int textY);
				
				foreach (string text in tutorialTexts)
				{
					game.textRenderer.DrawBigText(Color.White, newTutorialBoxX + tutorialBoxWidth / 2, textY, text, TextRenderer.Alignment.Centre);
					textY += 38;
				}
			}

			if (state != State.Normal)
			{
				// A missing storage device during a save replaces every state screen with a prompt
				// to choose the device again; UpdateNormal shows the same condition as a taller
				// box.
				if (savingData && !game.storageManager.IsBusy && (levelSetRequest.Progress == StorageManagerRequest.RequestProgress.NoStorageDevice || playerSaveRequest.Progress == StorageManagerRequest.RequestProgress.NoStorageDevice))
				{
					DrawStatusBox(gameTime);
					GetStatusBoxTextOffset(out int textX, out int textY);

					game.textRenderer.DrawBigText(Color.White, 480, textY, "Storage device missing", TextRenderer.Alignment.Centre);
					textY += 38 * 2;

					game.textRenderer.DrawBigText(DefaultColor, 480, textY, "The previously selected", TextRenderer.Alignment.Centre);
					textY += 38;
					game.textRenderer.DrawBigText(DefaultColor, 480, textY, "device is unavailable.", TextRenderer.Alignment.Centre);
					textY += 38;
					game.textRenderer.DrawBigText(DefaultColor, 480, textY, "Please ensure it is", TextRenderer.Alignment.Centre);
					textY += 38;
					game.textRenderer.DrawBigText(DefaultColor, 480, textY, "connected correctly.", TextRenderer.Alignment.Centre);
					textY += 38 * 2;

					game.textRenderer.DrawBigText(new Color(255, 136, 119), 480, textY, "Press " + actionText + " to reselect device", TextRenderer.Alignment.Centre);
				}
				else
				{
					switch (state)
					{
						case State.Paused:
							DrawPaused(gameTime, spriteBatch);
							break;

						case State.LevelComplete:
							DrawLevelComplete(gameTime, spriteBatch);
							break;

						case State.Purchase:
							DrawStatusBox(gameTime);
							DrawPurchase(gameTime, spriteBatch);
							break;

						case State.GameOver:
							DrawGameOver(gameTime, spriteBatch);
							break;

						case State.TimeUp:
							DrawTimeUp(gameTime, spriteBatch);
							break;
					}
				}
			}

			spriteBatch.End();

			drawTimeReal = Environment.TickCount - initNow;
		}

		/// <summary>
		/// The tutorial script, one step at a time. Highlight, WaitForMapTile, WaitForPlayer and
		/// Activate positions are tile coordinates, and Box positions are screen pixels, where -1
		/// lets Draw choose. Wait steps hold the script until the map or player matches.
		/// </summary>
		private static Tutorial[] tutorial = new Tutorial[]
		{
			/* Welcome! */
			new Tutorial(Tutorial.Type.Box, 280, 197, 400),
			new Tutorial(Tutorial.Type.BoxText, "Welcome to the"),
			new Tutorial(Tutorial.Type.BoxText, "Aqualibrium tutorial!"),
			new Tutorial(Tutorial.Type.Pause, TutorialBoxDisplayTime),

			/* The Target */
			new Tutorial(Tutorial.Type.Box, 255, 197, 450),
			new Tutorial(Tutorial.Type.BoxText, "The aim is to guide"),
			new Tutorial(Tutorial.Type.BoxText, "the fluid towards the"),
			new Tutorial(Tutorial.Type.BoxText, "collector highlighted below."),
			new Tutorial(Tutorial.Type.Highlight, 19, 39, Color.Cyan),
			new Tutorial(Tutorial.Type.Highlight, 20, 40, Color.Cyan),
			new Tutorial(Tutorial.Type.Highlight, 21, 41, Color.Cyan),
			new Tutorial(Tutorial.Type.Highlight, 22, 40, Color.Cyan),
			new Tutorial(Tutorial.Type.Highlight, 23, 39, Color.Cyan),
			new Tutorial(Tutorial.Type.Pause, TutorialBoxDisplayTime),

			/* The liquid level gauge */
			new Tutorial(Tutorial.Type.WipeHighlights),
			new Tutorial(Tutorial.Type.Highlight, 6.65, 22.6, Color.Cyan),
			new Tutorial(Tutorial.Type.Highlight, 6.65, 23.6, Color.Cyan),
			new Tutorial(Tutorial.Type.Highlight, 6.65, 24.6, Color.Cyan),
			new Tutorial(Tutorial.Type.Highlight, 6.65, 25.6, Color.Cyan),
			new Tutorial(Tutorial.Type.Highlight, 6.65, 26.6, Color.Cyan),
			new Tutorial(Tutorial.Type.Highlight, 6.65, 27.6, Color.Cyan),
			new Tutorial(Tutorial.Type.Highlight, 6.65, 28.6, Color.Cyan),
			new Tutorial(Tutorial.Type.Box, 200, 32, 512),
			new Tutorial(Tutorial.Type.BoxText, "The indicator to the left shows"),
			new Tutorial(Tutorial.Type.BoxText, "the amount of fluid collected"),
			new Tutorial(Tutorial.Type.BoxText, "on this level. When this is full,"),
			new Tutorial(Tutorial.Type.BoxText, "the level is complete."),
			new Tutorial(Tutorial.Type.Pause, TutorialBoxDisplayTime),

			/* The pressure gauge */
			new Tutorial(Tutorial.Type.WipeHighlights),
			new Tutorial(Tutorial.Type.Highlight, 6.65, 30.1, Color.Cyan),
			new Tutorial(Tutorial.Type.Highlight, 6.65, 31.1, Color.Cyan),
			new Tutorial(Tutorial.Type.Highlight, 6.65, 32.1, Color.Cyan),
			new Tutorial(Tutorial.Type.Highlight, 6.65, 33.1, Color.Cyan),
			new Tutorial(Tutorial.Type.Highlight, 6.65, 34.1, Color.Cyan),
			new Tutorial(Tutorial.Type.Highlight, 6.65, 35.1, Color.Cyan),
			new Tutorial(Tutorial.Type.Highlight, 6.65, 36.1, Color.Cyan),
			new Tutorial(Tutorial.Type.Box, 200, 212, 500),
			new Tutorial(Tutorial.Type.BoxText, "The indicator to the left"),
			new Tutorial(Tutorial.Type.BoxText, "shows the current pressure"),
			new Tutorial(Tutorial.Type.BoxText, "in this area. If this fills"),
			new Tutorial(Tutorial.Type.BoxText, "completely, your time is up."),
			new Tutorial(Tutorial.Type.Pause, TutorialBoxDisplayTime),

			/* The Edge of the playing area */
			new Tutorial(Tutorial.Type.WipeHighlights),
			new Tutorial(Tutorial.Type.Box, 280, 197, 400),
			new Tutorial(Tutorial.Type.Highlight, 11, 41, Color.Cyan),
			new Tutorial(Tutorial.Type.Highlight, 12, 41, Color.Cyan),
			new Tutorial(Tutorial.Type.Highlight, 13, 41, Color.Cyan),
			new Tutorial(Tutorial.Type.Highlight, 25, 41, Color.Cyan),
			new Tutorial(Tutorial.Type.Highlight, 26, 41, Color.Cyan),
			new Tutorial(Tutorial.Type.Highlight, 27, 41, Color.Cyan),
			new Tutorial(Tutorial.Type.Highlight, 28, 41, Color.Cyan),
			new Tutorial(Tutorial.Type.Highlight, 29, 41, Color.Cyan),
			new Tutorial(Tutorial.Type.Highlight, 30, 41, Color.Cyan),
			new Tutorial(Tutorial.Type.Highlight, 31, 41, Color.Cyan),
			new Tutorial(Tutorial.Type.Highlight, 32, 41, Color.Cyan),
			new Tutorial(Tutorial.Type.BoxText, "Any fluid which falls"),
			new Tutorial(Tutorial.Type.BoxText, "outside the collector"),
			new Tutorial(Tutorial.Type.BoxText, "will cause the pressure"),
			new Tutorial(Tutorial.Type.BoxText, "to rise more rapidly."),
			new Tutorial(Tutorial.Type.Pause, TutorialBoxDisplayTime),

			/* The score indicator */
			new Tutorial(Tutorial.Type.WipeHighlights),
			new Tutorial(Tutorial.Type.Box, 504, 324, 300),
			new Tutorial(Tutorial.Type.Highlight, 30.6, 42.2, Color.Cyan),
			new Tutorial(Tutorial.Type.Highlight, 31.6, 42.2, Color.Cyan),
			new Tutorial(Tutorial.Type.Highlight, 32.6, 42.2, Color.Cyan),
			new Tutorial(Tutorial.Type.BoxText, "The number below"),
			new Tutorial(Tutorial.Type.BoxText, "represents your"),
			new Tutorial(Tutorial.Type.BoxText, "current score."),
			new Tutorial(Tutorial.Type.Pause, TutorialBoxDisplayTime),

			/* The supply indicator */
			new Tutorial(Tutorial.Type.WipeHighlights),
			new Tutorial(Tutorial.Type.Box, 200, 308, 400),
			new Tutorial(Tutorial.Type.BoxText, "The number of blocks"),
			new Tutorial(Tutorial.Type.BoxText, "that you are holding"),
			new Tutorial(Tutorial.Type.BoxText, "is shown to the left."),
			new Tutorial(Tutorial.Type.Highlight, 6.45, 42.25, Color.Cyan),
			new Tutorial(Tutorial.Type.Pause, TutorialBoxDisplayTime),

			/* Dissolvers */
			new Tutorial(Tutorial.Type.WipeHighlights),
			new Tutorial(Tutorial.Type.Highlight, 20, 34, Color.Cyan),
			new Tutorial(Tutorial.Type.Highlight, 21, 34, Color.Cyan),
			new Tutorial(Tutorial.Type.Highlight, 22, 34, Color.Cyan),
			new Tutorial(Tutorial.Type.Box, 218, 80, 524),
			new Tutorial(Tutorial.Type.BoxText, "The dissolving blocks highlighted"),
			new Tutorial(Tutorial.Type.BoxText, "below can only be destroyed"),
			new Tutorial(Tutorial.Type.BoxText, "by having their top surface"),
			new Tutorial(Tutorial.Type.BoxText, "covered with fluid."),
			new Tutorial(Tutorial.Type.Pause, TutorialBoxDisplayTime),

			/* Switches */
			new Tutorial(Tutorial.Type.WipeHighlights),
			new Tutorial(Tutorial.Type.Highlight, 20, 34, Color.Red),
			new Tutorial(Tutorial.Type.Highlight, 21, 34, Color.Red),
			new Tutorial(Tutorial.Type.Highlight, 22, 34, Color.Red),
			new Tutorial(Tutorial.Type.Highlight, 21, 29, Color.Cyan),
			new Tutorial(Tutorial.Type.Highlight, 10, 40, Color.Cyan),
			new Tutorial(Tutorial.Type.Activate, 14, 4),
			new Tutorial(Tutorial.Type.Box, 190, 30, 300),
			new Tutorial(Tutorial.Type.BoxText, "Doors can be"),
			new Tutorial(Tutorial.Type.BoxText, "opened by moving"),
			new Tutorial(Tutorial.Type.BoxText, "in the direction"),
			new Tutorial(Tutorial.Type.BoxText, "of the switch."),
			new Tutorial(Tutorial.Type.WaitForMapTile, 10, 40, TileManager.MapItem.ButtonRightOpen),
			new Tutorial(Tutorial.Type.WipeHighlight, 21, 29),
			new Tutorial(Tutorial.Type.WipeHighlight, 10, 40),
			new Tutorial(Tutorial.Type.WipeBox),
			new Tutorial(Tutorial.Type.WaitForMapTile, 20, 34, TileManager.MapItem.Blank),
			new Tutorial(Tutorial.Type.WaitForMapTile, 21, 34, TileManager.MapItem.Blank),
			new Tutorial(Tutorial.Type.WaitForMapTile, 22, 34, TileManager.MapItem.Blank),

			/* Doors */
			new Tutorial(Tutorial.Type.WipeHighlights),
			new Tutorial(Tutorial.Type.Highlight, 24, 29, Color.LightGreen),
			new Tutorial(Tutorial.Type.Box, 200, 30, 300),
			new Tutorial(Tutorial.Type.BoxText, "Only you can"),
			new Tutorial(Tutorial.Type.BoxText, "pass through"),
			new Tutorial(Tutorial.Type.BoxText, "yellow hatched"),
			new Tutorial(Tutorial.Type.BoxText, "areas."),
			new Tutorial(Tutorial.Type.Highlight, 27, 27, Color.Cyan),
			new Tutorial(Tutorial.Type.Highlight, 14, 25, Color.Cyan),
			new Tutorial(Tutorial.Type.WaitForPlayer, 24, 29),
			new Tutorial(Tutorial.Type.WipeHighlight, 24, 29),
			new Tutorial(Tutorial.Type.WipeBox),
			new Tutorial(Tutorial.Type.WaitForMapTile, 27, 27, TileManager.MapItem.ButtonLeftOpen),
			new Tutorial(Tutorial.Type.Box, 500, -1, 280),
			new Tutorial(Tutorial.Type.BoxText, "And only aliens"),
			new Tutorial(Tutorial.Type.BoxText, "can pass"),
			new Tutorial(Tutorial.Type.BoxText, "through blue"),
			new Tutorial(Tutorial.Type.BoxText, "hatched areas."),
			new Tutorial(Tutorial.Type.WipeHighlights),
			new Tutorial(Tutorial.Type.Highlight, 16, 25, Color.Red),
			new Tutorial(Tutorial.Type.Highlight, 14, 25, Color.LightGreen),
			new Tutorial(Tutorial.Type.WaitForPlayer, 14, 25),
			new Tutorial(Tutorial.Type.WipeHighlights),

			/* Blocks */
			new Tutorial(Tutorial.Type.Box, -1, -1, 500),
			new Tutorial(Tutorial.Type.BoxText, "Blocks like the ones"),
			new Tutorial(Tutorial.Type.BoxText, "highlighted can be collected"),
			new Tutorial(Tutorial.Type.BoxText, "and then placed by"),
			new Tutorial(Tutorial.Type.BoxText, "pressing [."),
			new Tutorial(Tutorial.Type.Highlight, 30, 23, Color.LightGreen),
			new Tutorial(Tutorial.Type.Highlight, 31, 23, Color.LightGreen),
			new Tutorial(Tutorial.Type.WaitForMapTile, 30, 23, TileManager.MapItem.Blank),
			new Tutorial(Tutorial.Type.WipeHighlight, 30, 23),
			new Tutorial(Tutorial.Type.Box, -1, -1, 350),
			new Tutorial(Tutorial.Type.BoxText, "Blocks can only"),
			new Tutorial(Tutorial.Type.BoxText, "be placed on squares"),
			new Tutorial(Tutorial.Type.BoxText, "that are clear of"),
			new Tutorial(Tutorial.Type.BoxText, "fluid."),
			new Tutorial(Tutorial.Type.WaitForMapTile, 31, 23, TileManager.MapItem.Blank),
			new Tutorial(Tutorial.Type.WipeHighlights),

			/* Plunger */
			new Tutorial(Tutorial.Type.WaitForPlayer, 31, 12),
			new Tutorial(Tutorial.Type.Highlight, 28, 16, Color.LightGreen),
			new Tutorial(Tutorial.Type.Highlight, 26, 12, Color.Cyan),
			new Tutorial(Tutorial.Type.Highlight, 28, 11, Color.Cyan),
			new Tutorial(Tutorial.Type.Box, -1, -1, 350),
			new Tutorial(Tutorial.Type.BoxText, "Valves can be sunk"),
			new Tutorial(Tutorial.Type.BoxText, "by building up a"),
			new Tutorial(Tutorial.Type.BoxText, "sufficient column"),
			new Tutorial(Tutorial.Type.BoxText, "of fluid above them."),
			new Tutorial(Tutorial.Type.WaitForMapTile, 26, 12, TileManager.MapItem.ButtonRightOpen),
			new Tutorial(Tutorial.Type.WipeHighlight, 26, 12),
			new Tutorial(Tutorial.Type.WipeHighlight, 28, 11),
			new Tutorial(Tutorial.Type.WaitForMapTile, 28, 17, TileManager.MapItem.Blank),
			new Tutorial(Tutorial.Type.WipeHighlights),
			new Tutorial(Tutorial.Type.WipeBox),

			/* Stoppers */
			new Tutorial(Tutorial.Type.Highlight, 20, 6, Color.LightGreen),
			new Tutorial(Tutorial.Type.Box, -1, -1, 340),
			new Tutorial(Tutorial.Type.BoxText, "Metal stoppers can"),
			new Tutorial(Tutorial.Type.BoxText, "be removed by"),
			new Tutorial(Tutorial.Type.BoxText, "moving over them."),
			new Tutorial(Tutorial.Type.WaitForMapTile, 20, 6, TileManager.MapItem.Blank),
			new Tutorial(Tutorial.Type.WipeHighlights),
			new Tutorial(Tutorial.Type.WipeBox),
			new Tutorial(Tutorial.Type.Highlight, 25, 4, Color.Cyan),
			new Tutorial(Tutorial.Type.Highlight, 19, 15, Color.Cyan),
			new Tutorial(Tutorial.Type.WaitForMapTile, 25, 4, TileManager.MapItem.ButtonLeftOpen),
			new Tutorial(Tutorial.Type.WipeHighlights),

			/* Guns */
			new Tutorial(Tutorial.Type.Highlight, 12, 11, Color.LightGreen),
			new Tutorial(Tutorial.Type.Highlight, 16, 12, Color.LightGreen),
			new Tutorial(Tutorial.Type.WaitForMapTile, 16, 12, TileManager.MapItem.Blank),
			new Tutorial(Tutorial.Type.WipeHighlight, 16, 12),
			new Tutorial(Tutorial.Type.WaitForMapTile, 12, 11, TileManager.MapItem.Blank),
			new Tutorial(Tutorial.Type.WipeHighlight, 12, 11),
			new Tutorial(Tutorial.Type.Box, -1, -1, 340),
			new Tutorial(Tutorial.Type.BoxText, "Guns can be"),
			new Tutorial(Tutorial.Type.BoxText, "collected by"),
			new Tutorial(Tutorial.Type.BoxText, "moving over them."),
			new Tutorial(Tutorial.Type.Highlight, 18, 8, Color.LightGreen),
			new Tutorial(Tutorial.Type.WaitForMapTile, 18, 8, TileManager.MapItem.Blank),
			new Tutorial(Tutorial.Type.WipeHighlights),
			new Tutorial(Tutorial.Type.Box, -1, -1, 340),
			new Tutorial(Tutorial.Type.BoxText, "Guns can be fired"),
			new Tutorial(Tutorial.Type.BoxText, "be pressing the"),
			new Tutorial(Tutorial.Type.BoxText, "] button."),

			/* Final page */
			new Tutorial(Tutorial.Type.Pause, TutorialBoxDisplayTime),
			new Tutorial(Tutorial.Type.Box, -1, -1, 400),
			new Tutorial(Tutorial.Type.Highlight, 11, 14, Color.LightGreen),
			new Tutorial(Tutorial.Type.BoxText, "Prevent fluid escaping"),
			new Tutorial(Tutorial.Type.BoxText, "by dropping a block"),
			new Tutorial(Tutorial.Type.BoxText, "where highlighted using"),
			new Tutorial(Tutorial.Type.BoxText, "the [ button."),
			new Tutorial(Tutorial.Type.WaitForMapTile, 11, 14, TileManager.MapItem.NewBlock),
			new Tutorial(Tutorial.Type.WipeHighlights),
			new Tutorial(Tutorial.Type.Box, -1, -1, 350),
			new Tutorial(Tutorial.Type.BoxText, "You can speed up"),
			new Tutorial(Tutorial.Type.BoxText, "time by holding the"),
			new Tutorial(Tutorial.Type.BoxText, "R button."),

			new Tutorial(Tutorial.Type.WaitForFastForward),
			new Tutorial(Tutorial.Type.WipeBox),
		};
	}
}
