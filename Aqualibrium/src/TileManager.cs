/*
 * Maps the player, the aliens, map tile ids, edges, status widgets, pipes and text characters to
 * source rectangles on a few sprite sheets, and hands back the sheet with the rectangle in an out
 * parameter. Most sprite lookups first compute a cell index and then turn it into pixels on a grid
 * laid out column by column. Each private Get...Rectangle helper is shared by a Texture2D accessor
 * and a ColorWrapper accessor, so the two always return the same rectangle. Glyph rectangles come
 * from two static tables that are built once and searched in order. LoadContent must run before
 * any accessor, because until then the texture and wrapper fields are null.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Aqualibrium
{
	public class TileManager
	{
		private const int TextSpaceWidth = 6;
		private const int TextSpaceHeight = 30;
		
		private const int BigTextSpaceWidth = 16;
		private const int BigTextSpaceHeight = 28;
		/// <summary>
		/// Default width for big glyphs. Most bigTextMapping entries use it as is or with a small
		/// adjustment, and GetBigTextTexture falls back to it for characters it cannot find.
		/// </summary>
		public const int BigTextWidth = 16;
		/// <summary>
		/// The small-text table also uses this 38 as the height of its descender glyphs (g, j, p,
		/// q, y), which makes them eight pixels taller than the usual 30.
		/// </summary>
		public const int BigTextHeight = 38;
		
		/// <summary>
		/// Fallback width that GetTextTexture reports for characters missing from the small table.
		/// </summary>
		public const int TextWidth = 6;
		/// <summary>
		/// Row pitch of the small-text sheet: uppercase starts at y 0, lowercase at 40 and digits
		/// at 80 (TextHeight * 2).
		/// </summary>
		public const int TextHeight = 40;
		
		/// <summary>
		/// Every 24x24 cell index is laid out column by column: index / 12 gives the column and
		/// index % 12 the row. For example, index 44 lands at column 3, row 8, which is pixel (72,
		/// 192).
		/// </summary>
		private const int MapTilesPerColumn = 12;
		public const int MapTileWidth = 24;
		public const int MapTileHeight = 24;

		/// <summary>
		/// Collector tiles are stacked down the left edge of lspr, one 72-pixel band per liquid
		/// type.
		/// </summary>
		public const int CollectorTileWidth = 168;
		public const int CollectorTileHeight = 72;

		/// <summary>
		/// Status tiles sit side by side from x 480 in apespr, one 18-pixel strip per StatusItem
		/// value.
		/// </summary>
		public const int StatusTileX = 480;
		public const int StatusTileWidth = 18;
		public const int StatusTileHeight = 166;

		public const int StatusEnergyTileWidth = 132;
		public const int StatusEnergyTileHeight = 12;
		
		/// <summary>
		/// Energy pips are 2 pixels wide and start at x 14. GetStatusEnergyTexture spaces them 4
		/// pixels apart.
		/// </summary>
		public const int StatusEnergyX = 14;
		public const int StatusEnergyY = 268;
		public const int StatusEnergyWidth = 2;
		public const int StatusEnergyHeight = 8;
		
		public const int StatusLiquidY = 264;
		public const int StatusLiquidWidth = 6;
		public const int StatusLiquidHeight = 2;
		
		public const int StatusTimeY = 266;
		public const int StatusTimeWidth = 8;
		public const int StatusTimeHeight = 2;
		
		public const int MiniBlockY = 276;
		public const int MiniBlockWidth = 10;
		public const int MiniBlockHeight = 10;
		
		public const int ScoreWidth = 16;
		public const int ScoreHeight = 20;

		public const int PipeWidth = 14;
		public const int PipeLength = 48;
		public const int PipeThinWidth = 10;
		public const int PipeThinLength = 50;
		
		public const int LevelIconWidth = 50;
		public const int LevelIconHeight = 44;

		/// <summary>
		/// Top-left corner of the particle area. The width and height come from the caller of
		/// GetParticleTexture.
		/// </summary>
		public const int ParticleX = 432;
		public const int ParticleY = 144;
		
		/// <summary>
		/// Used only for its ContentManager in LoadContent.
		/// </summary>
		private GameMain game;
		
		/// <summary>
		/// Main sheet for the player, aliens, map tiles, edges and status pieces. apesprWrapper is
		/// built from it once it has loaded.
		/// </summary>
		private Texture2D apespr;
		private ColorWrapper apesprWrapper;
		private Texture2D jspr;
		private Texture2D lspr;
		private ColorWrapper lsprWrapper;
		private Texture2D text;
		private Texture2D bigtext;
		private Texture2D particle;
		private Texture2D score;
		private Texture2D energy;
		
		private Texture2D introscreen;
		
		private Texture2D ctclsprgame;
		private Texture2D ctclsprmenu;

        /// <summary>
        /// Turns a liquid type into a row or column index of 0, 1 or 2 for the collector and
        /// status-liquid lookups. Any other DropletType throws, so those lookups throw as well.
        /// </summary>
        int MapLiquidTypeToInt(DropletType type)
        {
            switch (type)
            {
                case DropletType.Water: return 0;
                case DropletType.Acid: return 1;
                case DropletType.Green: return 2;
                default: throw new Exception("Bad droplet type");
            }
        }
		
		/// <summary>
		/// The ordinal of each value is its row in the edge column at x 456, so reordering the
		/// members changes which sprite each edge draws. The sixteen values cover y 0 to 360.
		/// </summary>
		public enum EdgeItem
		{
			TopLeftHorizontal, TopLeftVertical, TopLeftConcave, TopLeftConvex,
		    TopRightHorizontal, TopRightVertical, TopRightConcave, TopRightConvex,
		    BottomLeftHorizontal, BottomLeftVertical, BottomLeftConcave, BottomLeftConvex,
		    BottomRightHorizontal, BottomRightVertical, BottomRightConcave, BottomRightConvex
		}

        /// <summary>
        /// These numbers are the ids that GetMapRectangle decodes. Blank is 0, Block (127) and Wall
        /// (128) get special handling, and every other value is read as a cell index in the map
        /// area that starts at x 216.
        /// </summary>
        public enum MapItem
        {
            Blank = 0,
            PipeWaterLeft = 1,
            PipeWaterUp = 2,
            PipeWaterRight = 3,
            PipeWaterDown = 4,
            PipeBottomLeft = 5,
            PipeTopLeft = 6,
            PipeTopRight = 7,
            PipeBottomRight = 8,
            GenericTapLeft = 9,
            GenericTapRight = 10,
            GenericTapUp = 11,
            GenericTapDown = 12,
            StopperUp = 13,
            StopperDown = 14,
            StopperLeft = 15,
            StopperRight = 16,
            PlungerBase = 17,
            PlungerTop = 18,
            GreenBlob = 19,
            GreenBlobHigher = 20,
            PlayerMesh = 23,
            PinkTile = 24,
            TubePurpleEndLeft = 26,
            TubePurpleElementLeft = 27,
            TubePurpleEndRight = 28,
            TubePurpleElementRight = 29,
            TubePinkEndLeft = 30,
            TubePinkElementLeft = 31,
            AlienMesh = 32,
            GunWateryRight = 37,
            GunWateryLeft = 38,
            NewBlock = 42,
            PlayerGunOneShot = 43,
            ButtonRightOpen = 44,
            ButtonRightClosed = 45,
            ButtonLeftOpen = 46,
            ButtonLeftClosed = 47,
            Door = 48,
            TubePinkEndRight = 49,
            TubePinkElementRight = 50,
            TubeBrownEndLeft = 51,
            TubeBrownElementLeft = 52,
            TubeBrownEndRight = 53,
            TubeBrownElementRight = 54,
            PlayerGunFastOneShot = 55,
            PlayerGunShortSpray = 56,
            AlienLauncherLeft = 57,
            AlienLauncherRight = 58,
            AlienLauncherFastLeft = 59,
            AlienLauncherFastRight = 60,
            AlienLauncherSpeedyLeft = 61,
            AlienLauncherSpeedyRight = 62,
            AlienLauncherOneShotLeft = 63,
            AlienLauncherOneShotFasterLeft = 64,
            AlienLauncherSprayLeft = 65,
            AlienLauncherHomingLeft = 66,
            PlayerGunSlowSpray = 77,
            PipeAcidLeft = 78,
            PipeAcidUp = 79,
            PipeAcidRight = 80,
            PipeAcidDown = 81,
            PipeBlueLeft = 82,
            PipeBlueUp = 83,
            PipeBlueRight = 84,
            PipeBlueDown = 85,
            PipeYellowLeft = 86,
            PipeYellowUp = 87,
            PipeYellowRight = 88,
            PipeYellowDown = 89,
            BlueTapDown = 90,
            YellowTapDown = 91,
            TubeYellowEndLeft = 92,
            TubeYellowElementLeft = 93,
            PlayerGunFastSpray = 94,
            TubeBlueEndLeft = 95,
            TubeBlueElementLeft = 96,
            TubeMauveEndLeft = 97,
            TubeMauveElementLeft = 98,
            TubeGreenEndLeft = 99,
            TubeGreenElementLeft = 100,
            PlayerGunMegaSpray = 110,
            PlayerGunUberSpray = 111,
            EndPipe = 113,
            Block = 127,
            Wall = 128
        }

        /// <summary>
        /// Chooses one of the fixed rectangles in GetPipeTexture and GetPipeThinTexture.
        /// </summary>
        public enum PipeItem
        {
            Horizontal,
            Vertical,
            TopLeft,
            TopRight,
            BottomLeft,
            BottomRight,
            Join
        }

		/// <summary>
		/// The ordinal times StatusTileWidth (18) is added to x 480, so Background maps to x 516.
		/// </summary>
		public enum StatusItem
		{
			Liquid, Time, Background
		}
		
        /// <summary>
        /// Builds both glyph tables once, before the first instance is created or any static member
        /// is used. Each entry pairs a character with a rectangle that the lookups copy out through
        /// its X, Y, W and H fields. Lookups stop at the first match, so a repeated character would
        /// hide every later entry for it.
        /// </summary>
        static TileManager()
        {
        	// Small-text rows advance by TextHeight: uppercase at y 0, lowercase at 40, digits and
        	// most punctuation at 80, brackets at 120 (80 + 40) and '%' at 112 (120 - 8). The
        	// table has no '?' or '@', so those fall back to a blank in GetTextTexture.
        	textMapping = new TextMapping[] {
        		// Uppercase
        		new TextMapping('A', 0, 0, 10, TextSpaceHeight),
        		new TextMapping('B', 16, 0, 10, TextSpaceHeight),
        		new TextMapping('C', 32, 0, 10, TextSpaceHeight),
        		new TextMapping('D', 48, 0, 10, TextSpaceHeight),
        		new TextMapping('E', 64, 0, 10, TextSpaceHeight),
        		new TextMapping('F', 80, 0, 10, TextSpaceHeight),
        		new TextMapping('G', 96, 0, 10, TextSpaceHeight),
        		new TextMapping('H', 112, 0, 10, TextSpaceHeight),
        		new TextMapping('I', 128, 0, 8, TextSpaceHeight),
        		new TextMapping('J', 142, 0, 10, TextSpaceHeight),
        		new TextMapping('K', 158, 0, 10, TextSpaceHeight),
        		new TextMapping('L', 174, 0, 10, TextSpaceHeight),
        		new TextMapping('M', 190, 0, 12, TextSpaceHeight),
        		new TextMapping('N', 208, 0, 10, TextSpaceHeight),
        		new TextMapping('O', 224, 0, 10, TextSpaceHeight),
        		new TextMapping('P', 240, 0, 10, TextSpaceHeight),
        		new TextMapping('Q', 256, 0, 11, 32),
        		new TextMapping('R', 273, 0, 10, TextSpaceHeight),
        		new TextMapping('S', 289, 0, 10, TextSpaceHeight),
        		new TextMapping('T', 305, 0, 10, TextSpaceHeight),
        		new TextMapping('U', 321, 0, 10, TextSpaceHeight),
        		new TextMapping('V', 337, 0, 10, TextSpaceHeight),
        		new TextMapping('W', 353, 0, 12, TextSpaceHeight),
        		new TextMapping('X', 371, 0, 10, TextSpaceHeight),
        		new TextMapping('Y', 387, 0, 10, TextSpaceHeight),
        		new TextMapping('Z', 403, 0, 10, TextSpaceHeight),
        		
        		// Lowercase
        		new TextMapping('a', 0, TextHeight, 10, TextSpaceHeight),
        		new TextMapping('b', 16, TextHeight, 10, TextSpaceHeight),
        		new TextMapping('c', 32, TextHeight, 10, TextSpaceHeight),
        		new TextMapping('d', 48, TextHeight, 10, TextSpaceHeight),
        		new TextMapping('e', 64, TextHeight, 10, TextSpaceHeight),
        		new TextMapping('f', 80, TextHeight, 9, TextSpaceHeight),
        		new TextMapping('g', 95, TextHeight, 10, BigTextHeight),
        		new TextMapping('h', 111, TextHeight, 10, TextSpaceHeight),
        		new TextMapping('i', 127, TextHeight, 6, TextSpaceHeight),
        		new TextMapping('j', 139, TextHeight, 8, BigTextHeight),
        		new TextMapping('k', 153, TextHeight, 10, TextSpaceHeight),
        		new TextMapping('l', 169, TextHeight, 7, TextSpaceHeight),
        		new TextMapping('m', 182, TextHeight, 12, TextSpaceHeight),
        		new TextMapping('n', 200, TextHeight, 10, TextSpaceHeight),
        		new TextMapping('o', 216, TextHeight, 10, TextSpaceHeight),
        		new TextMapping('p', 232, TextHeight, 10, BigTextHeight),
        		new TextMapping('q', 248, TextHeight, 12, BigTextHeight),
        		new TextMapping('r', 266, TextHeight, 10, TextSpaceHeight),
        		new TextMapping('s', 282, TextHeight, 10, TextSpaceHeight),
        		new TextMapping('t', 298, TextHeight, 9, TextSpaceHeight),
        		new TextMapping('u', 313, TextHeight, 10, TextSpaceHeight),
        		new TextMapping('v', 329, TextHeight, 10, TextSpaceHeight),
        		new TextMapping('w', 345, TextHeight, 12, TextSpaceHeight),
        		new TextMapping('x', 363, TextHeight, 10, TextSpaceHeight),
        		new TextMapping('y', 379, TextHeight, 10, BigTextHeight),
        		new TextMapping('z', 395, TextHeight, 10, TextSpaceHeight),
        		
        	    // Punctuation
        		new TextMapping('(', 0, TextHeight * 2, 8, TextSpaceHeight),
        		new TextMapping(')', 14, TextHeight * 2, 8, TextSpaceHeight),
        		new TextMapping(',', 28, TextHeight * 2, 6, 34),
        		new TextMapping('.', 40, TextHeight * 2, 6, TextSpaceHeight),
        		new TextMapping('!', 52, TextHeight * 2, 6, TextSpaceHeight),
        		new TextMapping('[', 238, TextHeight * 2 + 40, 28, TextSpaceHeight),
        		new TextMapping(']', 270, TextHeight * 2 + 40, 28, TextSpaceHeight),
        		new TextMapping('{', 300, TextHeight * 2 + 40, 28, TextSpaceHeight),
        		new TextMapping('}', 332, TextHeight * 2 + 40, 28, TextSpaceHeight),
        		new TextMapping('^', 377, TextHeight * 2, 13, TextSpaceHeight),
        		new TextMapping('\\', 361, TextHeight * 2, 13, TextSpaceHeight),

        		// Numerics
        		new TextMapping('0', 64, TextHeight * 2, 10, TextSpaceHeight),
        		new TextMapping('1', 80, TextHeight * 2, 10, TextSpaceHeight),
        		new TextMapping('2', 96, TextHeight * 2, 10, TextSpaceHeight),
        		new TextMapping('3', 112, TextHeight * 2, 10, TextSpaceHeight),
        		new TextMapping('4', 128, TextHeight * 2, 10, TextSpaceHeight),
        		new TextMapping('5', 144, TextHeight * 2, 10, TextSpaceHeight),
        		new TextMapping('6', 160, TextHeight * 2, 10, TextSpaceHeight),
        		new TextMapping('7', 176, TextHeight * 2, 10, TextSpaceHeight),
        		new TextMapping('8', 192, TextHeight * 2, 10, TextSpaceHeight),
        		new TextMapping('9', 208, TextHeight * 2, 10, TextSpaceHeight),
        		new TextMapping('/', 225, TextHeight * 2, 8, TextSpaceHeight),

        	    // Symbols
        		new TextMapping('%', 176, TextHeight * 3 - 8, 12, TextSpaceHeight),
        	};
        	
        	// Big-text cells sit about 32 pixels apart, in rows every 40 pixels from y 0 to 200.
        	// Narrow glyphs subtract from BigTextWidth and descenders add 8 to the height. 'Q'
        	// uses TextSpaceHeight (30) rather than 28. '^', '\\' and '%' are missing from this
        	// table, so they fall back to a blank.
        	bigTextMapping = new TextMapping[] {
        		// Uppercase
        		new TextMapping('A', 0, 0, BigTextWidth, BigTextSpaceHeight),
				new TextMapping('B', 32, 0, BigTextWidth, BigTextSpaceHeight),
				new TextMapping('C', 64, 0, BigTextWidth, BigTextSpaceHeight),
				new TextMapping('D', 96, 0, BigTextWidth, BigTextSpaceHeight),
				new TextMapping('E', 128, 0, BigTextWidth, BigTextSpaceHeight),
				new TextMapping('F', 160, 0, BigTextWidth, BigTextSpaceHeight),
				new TextMapping('G', 192, 0, BigTextWidth, BigTextSpaceHeight),
				new TextMapping('H', 224, 0, BigTextWidth, BigTextSpaceHeight),
				new TextMapping('I', 256, 0, BigTextWidth - 4, BigTextSpaceHeight),
				new TextMapping('J', 284, 0, BigTextWidth, BigTextSpaceHeight),
				new TextMapping('K', 316, 0, BigTextWidth, BigTextSpaceHeight),
				new TextMapping('L', 348, 0, BigTextWidth, BigTextSpaceHeight),
				new TextMapping('M', 380, 0, BigTextWidth + 4, BigTextSpaceHeight),
				new TextMapping('N', 0, 40, BigTextWidth, BigTextSpaceHeight),
				new TextMapping('O', 32, 40, BigTextWidth, BigTextSpaceHeight),
				new TextMapping('P', 64, 40, BigTextWidth, BigTextSpaceHeight),
				new TextMapping('Q', 96, 40, BigTextWidth + 2, TextSpaceHeight),
				new TextMapping('R', 130, 40, BigTextWidth, BigTextSpaceHeight),
				new TextMapping('S', 162, 40, BigTextWidth, BigTextSpaceHeight),
				new TextMapping('T', 194, 40, BigTextWidth, BigTextSpaceHeight),
				new TextMapping('U', 226, 40, BigTextWidth, BigTextSpaceHeight),
				new TextMapping('V', 258, 40, BigTextWidth, BigTextSpaceHeight),
				new TextMapping('W', 290, 40, BigTextWidth + 4, BigTextSpaceHeight),
				new TextMapping('X', 326, 40, BigTextWidth, BigTextSpaceHeight),
				new TextMapping('Y', 358, 40, BigTextWidth, BigTextSpaceHeight),
				new TextMapping('Z', 390, 40, BigTextWidth, BigTextSpaceHeight),
        		
				// Lowercase
				new TextMapping('a', 0, 80, BigTextWidth, BigTextSpaceHeight),
				new TextMapping('b', 32, 80, BigTextWidth, BigTextSpaceHeight),
				new TextMapping('c', 64, 80, BigTextWidth, BigTextSpaceHeight),
				new TextMapping('d', 96, 80, BigTextWidth, BigTextSpaceHeight),
				new TextMapping('e', 128, 80, BigTextWidth, BigTextSpaceHeight),
				new TextMapping('f', 160, 80, BigTextWidth - 2, BigTextSpaceHeight),
				new TextMapping('g', 190, 80, BigTextWidth, BigTextSpaceHeight + 8),
				new TextMapping('h', 222, 80, BigTextWidth, BigTextSpaceHeight),
				new TextMapping('i', 254, 80, BigTextWidth - 8, BigTextSpaceHeight),
				new TextMapping('j', 278, 80, BigTextWidth - 4, BigTextSpaceHeight + 8),
				new TextMapping('k', 306, 80, BigTextWidth, BigTextSpaceHeight),
				new TextMapping('l', 338, 80, BigTextWidth - 6, BigTextSpaceHeight),
				new TextMapping('m', 364, 80, BigTextWidth + 4, BigTextSpaceHeight),
				new TextMapping('n', 0, 120, BigTextWidth, BigTextSpaceHeight),
				new TextMapping('o', 32, 120, BigTextWidth, BigTextSpaceHeight),
				new TextMapping('p', 64, 120, BigTextWidth, BigTextSpaceHeight + 8),
				new TextMapping('q', 96, 120, BigTextWidth + 4, BigTextSpaceHeight + 8),
				new TextMapping('r', 132, 120, BigTextWidth, BigTextSpaceHeight),
				new TextMapping('s', 164, 120, BigTextWidth, BigTextSpaceHeight),
				new TextMapping('t', 196, 120, BigTextWidth - 2, BigTextSpaceHeight),
				new TextMapping('u', 226, 120, BigTextWidth, BigTextSpaceHeight),
				new TextMapping('v', 258, 120, BigTextWidth, BigTextSpaceHeight),
				new TextMapping('w', 290, 120, BigTextWidth + 4, BigTextSpaceHeight),
				new TextMapping('x', 326, 120, BigTextWidth, BigTextSpaceHeight),
				new TextMapping('y', 358, 120, BigTextWidth, BigTextSpaceHeight + 8),
				new TextMapping('z', 390, 120, BigTextWidth, BigTextSpaceHeight),
        		
				// Punctuation
				new TextMapping('(', 0, 160, BigTextWidth - 4, BigTextSpaceHeight),
				new TextMapping(')', 28, 160, BigTextWidth - 4, BigTextSpaceHeight),
				new TextMapping(',', 56, 160, BigTextWidth - 8, BigTextSpaceHeight + 4),
				new TextMapping('.', 80, 160, BigTextWidth - 8, BigTextSpaceHeight),
				new TextMapping('!', 104, 160, BigTextWidth - 8, BigTextSpaceHeight),
				new TextMapping('[', 256, 160, BigTextWidth + 10, BigTextSpaceHeight),
				new TextMapping(']', 288, 160, BigTextWidth + 10, BigTextSpaceHeight),
				new TextMapping('{', 318, 160, BigTextWidth + 10, BigTextSpaceHeight),
				new TextMapping('}', 348, 160, BigTextWidth + 10, BigTextSpaceHeight),
				
				// Numerics
				new TextMapping('0', 0, 200, BigTextWidth, BigTextSpaceHeight),
				new TextMapping('1', 32, 200, BigTextWidth, BigTextSpaceHeight),
				new TextMapping('2', 64, 200, BigTextWidth, BigTextSpaceHeight),
				new TextMapping('3', 96, 200, BigTextWidth, BigTextSpaceHeight),
				new TextMapping('4', 128, 200, BigTextWidth, BigTextSpaceHeight),
				new TextMapping('5', 160, 200, BigTextWidth, BigTextSpaceHeight),
				new TextMapping('6', 192, 200, BigTextWidth, BigTextSpaceHeight),
				new TextMapping('7', 224, 200, BigTextWidth, BigTextSpaceHeight),
				new TextMapping('8', 256, 200, BigTextWidth, BigTextSpaceHeight),
				new TextMapping('9', 288, 200, BigTextWidth, BigTextSpaceHeight),
				new TextMapping('/', 316, 200, BigTextWidth - 4, BigTextSpaceHeight),
				new TextMapping('?', 338, 200, BigTextWidth, BigTextSpaceHeight),
				new TextMapping('@', 364, 200, BigTextWidth + 8, BigTextSpaceHeight),
        	};
        }

        /// <summary>
        /// Searched from the start by GetTextTexture.
        /// </summary>
        private static TextMapping[] textMapping;
        
        /// <summary>
        /// Searched from the start by GetBigTextTexture.
        /// </summary>
        static TextMapping[] bigTextMapping;

		/// <summary>
		/// Only stores the game. No textures exist until LoadContent runs.
		/// </summary>
		public TileManager(GameMain game)
		{
			this.game = game;
		}
		
		/// <summary>
		/// Loads the sheets through the game's ContentManager. Each ColorWrapper is created right
		/// after its texture has loaded, so it wraps the loaded sheet and not a null field.
		/// </summary>
		public void LoadContent()
		{
			// Environment.TickCount counts milliseconds, and every printed value is measured from
			// this one start, so the numbers add up across steps instead of timing each step on
			// its own.
			long start = Environment.TickCount;
			apespr = game.Content.Load<Texture2D>("Graphics/apespr");
			Console.WriteLine("1Time taken: " + (Environment.TickCount - start));
			apesprWrapper = new ColorWrapper(apespr);
			Console.WriteLine("2Time taken: " + (Environment.TickCount - start));
			jspr = game.Content.Load<Texture2D>("Graphics/jspr");
			lspr = game.Content.Load<Texture2D>("Graphics/lspr");
			Console.WriteLine("3Time taken: " + (Environment.TickCount - start));
			lsprWrapper = new ColorWrapper(lspr);
			Console.WriteLine("4Time taken: " + (Environment.TickCount - start));
			text = game.Content.Load<Texture2D>("Graphics/text");
			bigtext = game.Content.Load<Texture2D>("Graphics/bigtext");
			score = game.Content.Load<Texture2D>("Graphics/score");
			ctclsprgame = game.Content.Load<Texture2D>("Graphics/ctclspr-game");
			ctclsprmenu = game.Content.Load<Texture2D>("Graphics/ctclspr-menu");
			Console.WriteLine("5Time taken: " + (Environment.TickCount - start));

		}
		
		/// <summary>
		/// Returns whatever the field holds at the time of the call.
		/// </summary>
		public Texture2D GetIntroScreenTexture() { return introscreen; }
		
		/// <summary>
		/// Picks the player's cell index from its pose and converts it with the shared column grid.
		/// </summary>
		private Rectangle GetPlayerRectangle(Direction direction, bool gun, int fly, bool action)
		{
			int tx = 0;
			if(action)
			{
				// Action frames start at index 44. A gun adds 2 and facing left adds 1, which
				// gives indices 44 to 47.
				tx = 44;
				if(gun) tx += 2;
				if(direction == Direction.Left) tx++;
			}
			else
			{
				// When not acting, facing right uses indices 0 to 4 and facing left uses 5 to 9.
				// Up or Down throws here even though the action branch accepts any direction.
				if(direction == Direction.Left)
					tx = 5;
				else if(direction == Direction.Right)
					tx = 0;
				else
					throw new Exception("Unexpected direction");
				// fly is checked only in this branch. The action frames ignore it.
				if (fly < 0 || fly > 4)
					throw new Exception("Fly out of bounds");
				tx += fly;
				// The gun adds 34, which moves the walking frames to 34 to 43. For example, facing
				// left with fly 2 and a gun gives 5 + 2 + 34 = 41: column 3, row 5, pixel (72,
				// 120).
				if (gun)
					tx += 34;
			}
			return new Rectangle(tx / MapTilesPerColumn * MapTileWidth,
			                     tx % MapTilesPerColumn * MapTileHeight,
			                     MapTileWidth, MapTileHeight);
		}

		public Texture2D GetPlayerTexture(Direction direction, bool gun, int fly, bool action, out Rectangle source)
		{
			source = GetPlayerRectangle(direction, gun, fly, action);
			return apespr;
		}
		
		public ColorWrapper GetPlayerColorWrapper(Direction direction, bool gun, int fly, bool action, out Rectangle source)
		{
			source = GetPlayerRectangle(direction, gun, fly, action);
			return apesprWrapper;
		}
		
		/// <summary>
		/// The sleepy alien starts at index 12 (column 1, row 0). Facing left adds 7, which gives a
		/// second block starting at 19.
		/// </summary>
		private Rectangle GetSleepyAlienRectangle(Direction direction, Direction faceDirection, int animFrame)
		{
			int tx = 12;
			if(faceDirection == Direction.Left) tx += 7;
			// A positive animFrame picks cell base + animFrame - 1 and ignores the movement
			// direction entirely.
			if(animFrame > 0)
			{
				tx += animFrame - 1;
			}
			else
			{
				// With no animation, the pose comes from the movement: up adds 1, down adds 2, and
				// moving against the facing adds 3. For example, facing right while moving left
				// gives 12 + 3 = 15, which is pixel (24, 72).
				switch(direction)
				{
					case Direction.Right:
						tx += (faceDirection == Direction.Left ? 3 : 0);
						break;
					case Direction.Up:
						tx += 1;
						break;
					case Direction.Down:
						tx += 2;
						break;
					case Direction.Left:
						tx += (faceDirection == Direction.Left ? 0 : 3);
						break;
				}
			}
			return new Rectangle(tx / MapTilesPerColumn * MapTileWidth,
			                     tx % MapTilesPerColumn * MapTileHeight,
			                    MapTileWidth, MapTileHeight);
		}

		public Texture2D GetSleepyAlienTexture(Direction direction, Direction faceDirection, int animFrame, out Rectangle source)
		{
			source = GetSleepyAlienRectangle(direction, faceDirection, animFrame);
			return apespr;
		}
		
		public ColorWrapper GetSleepyAlienColorWrapper(Direction direction, Direction faceDirection, int animFrame, out Rectangle source)
		{
			source = GetSleepyAlienRectangle(direction, faceDirection, animFrame);
			return apesprWrapper;
		}
		
		private Rectangle GetOneShotAlienRectangle(Direction direction, Direction faceDirection, bool firing)
		{
			// The base index is 72. Facing left adds 4 and firing adds 3, so each facing has four
			// cells: right, up, down and firing. Moving left uses the same cell as moving right.
			int tx = 72;
			if(faceDirection == Direction.Left) tx += 4;
			if(firing) tx += 3;
			else switch(direction)
			{
				case Direction.Right:
					break;
				case Direction.Up:
					tx += 1;
					break;
				case Direction.Down:
					tx += 2;
					break;
				case Direction.Left:
					break;
			}
			// For example, facing left while firing gives 72 + 4 + 3 = 79: column 6, row 7, pixel
			// (144, 168).
			return new Rectangle(tx / MapTilesPerColumn * MapTileWidth,
			                     tx % MapTilesPerColumn * MapTileHeight,
			                     MapTileWidth, MapTileHeight);
		}

		public Texture2D GetOneShotAlienTexture(Direction direction, Direction faceDirection, bool firing, out Rectangle source)
		{
			source = GetOneShotAlienRectangle(direction, faceDirection, firing);
			return apespr;
		}
		
		public ColorWrapper GetOneShotAlienColorWrapper(Direction direction, Direction faceDirection, bool firing, out Rectangle source)
		{
			source = GetOneShotAlienRectangle(direction, faceDirection, firing);
			return apesprWrapper;
		}
		
		/// <summary>
		/// Uses the same four-cells-per-facing layout as the one-shot alien, starting at index 80
		/// (column 6, row 8).
		/// </summary>
		private Rectangle GetOneShotFasterAlienRectangle(Direction direction, Direction faceDirection, bool firing)
		{
			int tx = 80;
			if(faceDirection == Direction.Left) tx += 4;
			if(firing) tx += 3;
			else switch(direction)
			{
				case Direction.Right:
					break;
				case Direction.Up:
					tx += 1;
					break;
				case Direction.Down:
					tx += 2;
					break;
				case Direction.Left:
					break;
			}
			return new Rectangle(tx / MapTilesPerColumn * MapTileWidth,
			                     tx % MapTilesPerColumn * MapTileHeight,
			                     MapTileWidth, MapTileHeight);
		}

		public Texture2D GetOneShotFasterAlienTexture(Direction direction, Direction faceDirection, bool firing, out Rectangle source)
		{
			source = GetOneShotFasterAlienRectangle(direction, faceDirection, firing);
			return apespr;
		}
		
		public ColorWrapper GetOneShotFasterAlienColorWrapper(Direction direction, Direction faceDirection, bool firing, out Rectangle source)
		{
			source = GetOneShotFasterAlienRectangle(direction, faceDirection, firing);
			return apesprWrapper;
		}
		
		/// <summary>
		/// Same layout again, starting at index 88 (column 7, row 4).
		/// </summary>
		private Rectangle GetSprayAlienRectangle(Direction direction, Direction faceDirection, bool firing)
		{
			int tx = 88;
			if(faceDirection == Direction.Left) tx += 4;
			if(firing) tx += 3;
			else switch(direction)
			{
				case Direction.Right:
					break;
				case Direction.Up:
					tx += 1;
					break;
				case Direction.Down:
					tx += 2;
					break;
				case Direction.Left:
					break;
			}
			return new Rectangle(tx / MapTilesPerColumn * MapTileWidth,
			                     tx % MapTilesPerColumn * MapTileHeight,
			                     MapTileWidth, MapTileHeight);
		}

		public Texture2D GetSprayAlienTexture(Direction direction, Direction faceDirection, bool firing, out Rectangle source)
		{
			source = GetSprayAlienRectangle(direction, faceDirection, firing);
			return apespr;
		}
		
		public ColorWrapper GetSprayAlienColorWrapper(Direction direction, Direction faceDirection, bool firing, out Rectangle source)
		{
			source = GetSprayAlienRectangle(direction, faceDirection, firing);
			return apesprWrapper;
		}
		
		/// <summary>
		/// Same layout again, starting at index 96 (column 8, row 0).
		/// </summary>
		private Rectangle GetHomingAlienRectangle(Direction direction, Direction faceDirection, bool firing)
		{
			int tx = 96;
			if(faceDirection == Direction.Left) tx += 4;
			if(firing) tx += 3;
			else switch(direction)
			{
				case Direction.Right:
					break;
				case Direction.Up:
					tx += 1;
					break;
				case Direction.Down:
					tx += 2;
					break;
				case Direction.Left:
					break;
			}
			return new Rectangle(tx / MapTilesPerColumn * MapTileWidth,
			                     tx % MapTilesPerColumn * MapTileHeight,
			                     MapTileWidth, MapTileHeight);
		}

		public Texture2D GetHomingAlienTexture(Direction direction, Direction faceDirection, bool firing, out Rectangle source)
		{
			source = GetHomingAlienRectangle(direction, faceDirection, firing);
			return apespr;
		}
		
		public ColorWrapper GetHomingAlienColorWrapper(Direction direction, Direction faceDirection, bool firing, out Rectangle source)
		{
			source = GetHomingAlienRectangle(direction, faceDirection, firing);
			return apesprWrapper;
		}

		/// <summary>
		/// The exploding alien starts at index 26 (column 2, row 2), and facing left adds 4. count
		/// must be 0 to 3, otherwise the method throws.
		/// </summary>
		private Rectangle GetExplodingAlienRectangle(Direction faceDirection, int count)
		{
			int tx = 26;
			if(faceDirection == Direction.Left) tx += 4;
			if (count < 0 || count > 3)
				throw new Exception("Unexpected count");
			tx += count;
			// For example, facing left with count 3 gives 26 + 4 + 3 = 33: column 2, row 9, pixel
			// (48, 216).
			return new Rectangle(tx / MapTilesPerColumn * MapTileWidth,
			                     tx % MapTilesPerColumn * MapTileHeight,
			                     MapTileWidth, MapTileHeight);
		}

		public Texture2D GetExplodingAlienTexture(Direction faceDirection, int count, out Rectangle source)
		{
			source = GetExplodingAlienRectangle(faceDirection, count);
			return apespr;
		}
		
		public ColorWrapper GetExplodingAlienColorWrapper(Direction faceDirection, int count, out Rectangle source)
		{
			source = GetExplodingAlienRectangle(faceDirection, count);
			return apesprWrapper;
		}
		
		private Rectangle GetSpeedyAlienRectangle(Direction faceDirection, int count)
		{
			// The base index is 48. Facing left adds 12, one full column. count is not
			// range-checked, so a value of 12 or more runs into the next column's cells.
			int tx = 48;
			if(faceDirection == Direction.Left) tx += 12;
			tx += count;
			// For example, facing left with count 2 gives 48 + 12 + 2 = 62: column 5, row 2, pixel
			// (120, 48).
			return new Rectangle(tx / MapTilesPerColumn * MapTileWidth,
			                     tx % MapTilesPerColumn * MapTileHeight,
			                     MapTileWidth, MapTileHeight);
		}

		public Texture2D GetSpeedyAlienTexture(Direction faceDirection, int count, out Rectangle source)
		{
			source = GetSpeedyAlienRectangle(faceDirection, count);
			return apespr;
		}
		
		public ColorWrapper GetSpeedyAlienColorWrapper(Direction faceDirection, int count, out Rectangle source)
		{
			source = GetSpeedyAlienRectangle(faceDirection, count);
			return apesprWrapper;
		}
		
		/// <summary>
		/// Decodes a map id into a cell of the map area. offX and offY crop the top-left corner of
		/// the cell while keeping its bottom-right edge in place.
		/// </summary>
		private Rectangle GetMapRectangle(int id, int offX, int offY)
		{
		    // Ids above 128 are reduced by 128 once, so 129 draws as 1 and 255 as 127 (Block). 128
		    // itself stays Wall, and 256 becomes Wall.
		    if(id > 128) id = id - 128;
		    // After that reduction, id 126 is drawn with the Blank cell.
		    if(id == 126)
		    {
		    	id = (int)MapItem.Blank;
		    }
		    else if(id == (int)MapItem.Block)
		    {
		    	// Block lives outside the map area, in the leftmost column at y 240. With offX 4
		    	// the rectangle is x 4, width 20.
		    	return new Rectangle(offX, 240 + offY, MapTileWidth - offX, MapTileHeight - offY);
		    }
		    else if(id == (int)MapItem.Wall)
		    {
		    	// Wall has no sprite. The empty rectangle has width 0, and both map accessors turn
		    	// that into a null result.
		    	return new Rectangle();
		    }
		    // Map cells start at x 216. For example, id 13 (StopperUp) is column 1, row 1, so with
		    // no offsets the rectangle is (240, 24, 24, 24), and with offY 10 it becomes (240, 34,
		    // 24, 14).
		    return new Rectangle(216 + id / MapTilesPerColumn * MapTileWidth + offX,
		                         id % MapTilesPerColumn * MapTileHeight + offY, MapTileWidth - offX, MapTileHeight - offY);
		}
		
		/// <summary>
		/// Returns null whenever the rectangle has zero width. That covers Wall, and also any cell
		/// cropped with offX 24. Every other result comes from apespr, Block included.
		/// </summary>
		public Texture2D GetMapTexture(int id, int offX, int offY, out Rectangle source)
		{
		    source = GetMapRectangle(id, offX, offY);
		    if(source.Width == 0)
		    {
		    	return null;
		    }
		    else if((id & 127) == 127)
		    {
		    	return apespr;
		    }
		    else return apespr;
		}
		
		/// <summary>
		/// Uncropped form: same as calling with zero offsets.
		/// </summary>
		public Texture2D GetMapTexture(int id, out Rectangle source)
		{
			return GetMapTexture(id, 0, 0, out source);
		}
		
		/// <summary>
		/// Follows the same rules as GetMapTexture but returns apesprWrapper, and null for
		/// zero-width rectangles.
		/// </summary>
		public ColorWrapper GetMapColorWrapper(int id, int offX, int offY, out Rectangle source)
		{
		    source = GetMapRectangle(id, offX, offY);
		    if(source.Width == 0)
		    {
		    	return null;
		    }
		    else if((id & 127) == 127)
		    {
		    	return apesprWrapper;
		    }
		    else return apesprWrapper;
		}
		
		public ColorWrapper GetMapColorWrapper(int id, out Rectangle source)
		{
			return GetMapColorWrapper(id, 0, 0, out source);
		}

		/// <summary>
		/// Scans textMapping in order and returns the first rectangle whose character matches
		/// exactly, so matching is case-sensitive. An unknown character, such as a space, returns
		/// null with a 6x30 rectangle at the origin, so a width is still reported for it.
		/// </summary>
		public Texture2D GetTextTexture(char ch, out Rectangle source)
		{
			source = new Rectangle();
			
			foreach(TextMapping mapping in textMapping)
			{
				if(mapping.Ch == ch)
				{
					source.X = mapping.X;
					source.Y = mapping.Y;
					source.Width = mapping.W;
					source.Height = mapping.H;
					return text;
				}
			}
			source.X = 0;
			source.Y = 0;
			source.Width = TextWidth;
			source.Height = TextSpaceHeight;
			return null;
		}
		
		/// <summary>
		/// Works like GetTextTexture over bigTextMapping. An unknown character returns null with a
		/// 16x28 rectangle.
		/// </summary>
		public Texture2D GetBigTextTexture(char ch, out Rectangle source)
		{
			source = new Rectangle();
			
			foreach(TextMapping mapping in bigTextMapping)
			{
				if(mapping.Ch == ch)
				{
					source.X = mapping.X;
					source.Y = mapping.Y;
					source.Width = mapping.W;
					source.Height = mapping.H;
					return bigtext;
				}
			}
			source.X = 0;
			source.Y = 0;
			source.Width = BigTextWidth;
			source.Height = BigTextSpaceHeight;
			return null;
		}
		
		/// <summary>
		/// One band per liquid type. For example, Green maps to 2, which gives y 144 (2 * 72).
		/// </summary>
		private Rectangle GetCollectorRectangle(DropletType type)
		{
		    return new Rectangle(0, MapLiquidTypeToInt(type) * CollectorTileHeight, CollectorTileWidth, CollectorTileHeight);
		}
		
		public Texture2D GetCollectorTexture(DropletType type, out Rectangle source)
		{
		    source = GetCollectorRectangle(type);
		    return lspr;
		}
		
		public ColorWrapper GetCollectorColorWrapper(DropletType type, out Rectangle source)
		{
		    source = GetCollectorRectangle(type);
		    return lsprWrapper;
		}
		
		/// <summary>
		/// For example, BottomLeftConcave has ordinal 10, which gives (456, 240).
		/// </summary>
		private Rectangle GetEdgeRectangle(EdgeItem type)
		{
		    return new Rectangle(456, (int)type * MapTileHeight, MapTileWidth, MapTileHeight);
		}

		public Texture2D GetEdgeTexture(EdgeItem type, out Rectangle source)
		{
		    source = GetEdgeRectangle(type);
		    return apespr;
		}
		
		public ColorWrapper GetEdgeColorWrapper(EdgeItem type, out Rectangle source)
		{
		    source = GetEdgeRectangle(type);
		    return apesprWrapper;
		}

		/// <summary>
		/// For example, Liquid maps to x 480 and Time to x 498, each 18x166 from the top of apespr.
		/// </summary>
		public Texture2D GetStatusTexture(StatusItem type, out Rectangle source)
		{
		    source = new Rectangle();
		    source.X = StatusTileX + (int)type * StatusTileWidth;
		    source.Y = 0;
		    source.Width = StatusTileWidth;
		    source.Height = StatusTileHeight;
		    return apespr;
		}
		
		/// <summary>
		/// The whole 132x12 energy background at the origin of the energy sheet.
		/// </summary>
		public Texture2D GetEnergyBackgroundTexture(out Rectangle source)
		{
		    source = new Rectangle();
		    source.X = 0;
		    source.Y = 0;
		    source.Width = StatusEnergyTileWidth;
		    source.Height = StatusEnergyTileHeight;
		    return energy;
		}
		
		/// <summary>
		/// The liquid swatches are 6x2 and sit side by side at y 264. For example, Acid maps to x
		/// 6.
		/// </summary>
		public Texture2D GetStatusLiquidTexture(DropletType type, out Rectangle source)
		{
		    source = new Rectangle();
		    source.X = MapLiquidTypeToInt(type) * StatusLiquidWidth;
		    source.Y = StatusLiquidY;
		    source.Width = StatusLiquidWidth;
		    source.Height = StatusLiquidHeight;
		    return apespr;
		}
		
		/// <summary>
		/// A single 8x2 cell at (0, 266) on apespr.
		/// </summary>
		public Texture2D GetStatusTimeTexture(out Rectangle source)
		{
		    source = new Rectangle();
		    source.X = 0;
		    source.Y = StatusTimeY;
		    source.Width = StatusTimeWidth;
		    source.Height = StatusTimeHeight;
		    return apespr;
		}
		
		/// <summary>
		/// type is clamped to 0 to 2 first, so any other value draws an end pip. For example, 5
		/// becomes 2, which gives x 14 + 2 * 4 = 22.
		/// </summary>
		public Texture2D GetStatusEnergyTexture(int type, out Rectangle source)
		{
		    source = new Rectangle();
		    if(type < 0) type = 0;
		    if(type > 2) type = 2;
		    source.X = StatusEnergyX + type * (StatusEnergyWidth * 2);
		    source.Y = StatusEnergyY;
		    source.Width = StatusEnergyWidth;
		    source.Height = StatusEnergyHeight;
		    return apespr;
		}
		
		/// <summary>
		/// A single 10x10 block at (0, 276) on apespr.
		/// </summary>
		public Texture2D GetMiniBlockTexture(out Rectangle source)
		{
		    source = new Rectangle();
		    source.X = 0;
		    source.Y = MiniBlockY;
		    source.Width = MiniBlockWidth;
		    source.Height = MiniBlockHeight;
		    return apespr;
		}
		
		/// <summary>
		/// The size is taken from the caller with no bounds check against the sheet.
		/// </summary>
		public Texture2D GetParticleTexture(int width, int height, out Rectangle source)
		{
		    source = new Rectangle();
		    source.X = ParticleX;
		    source.Y = ParticleY;
		    source.Width = width;
		    source.Height = height;
		    return apespr;
		}
		
		/// <summary>
		/// status picks the column. Each score value takes four rows, one per time value, so the
		/// row is score * 4 + time. For example, score 1 with time 2 gives row 6, which is y 264.
		/// </summary>
		public Texture2D GetLevelIconTexture(int status, Award score, Award time, out Rectangle source)
		{
		    source = new Rectangle();
		    source.X = status * LevelIconWidth;
		    source.Y = ((int)score * 4
		                + (int)time) * LevelIconHeight;
		    source.Width = LevelIconWidth;
		    source.Height = LevelIconHeight;
		    return jspr;
		}
		
		/// <summary>
		/// The digit cells are stacked 20 pixels apart down x 0. value is not range-checked, and 7
		/// gives y 140.
		/// </summary>
		public Texture2D GetScoreTexture(int value, out Rectangle source)
		{
			source = new Rectangle();
			source.X = 0;
			source.Y = value * ScoreHeight;
			source.Width = ScoreWidth;
			source.Height = ScoreHeight;
			return score;
		}

		/// <summary>
		/// Thick pipe pieces come from ctclsprgame. The horizontal strip is at the top and the
		/// vertical piece starts just below it at y 16 (PipeWidth + 2). The four 14x14 corners form
		/// a 2x2 block at x 16 and 32, y 16 and 34. A value that no case matches leaves an empty
		/// rectangle.
		/// </summary>
		public Texture2D GetPipeTexture(PipeItem item, out Rectangle source)
		{
			source = new Rectangle();
			switch(item)
			{
				case PipeItem.Horizontal:
					source.X = 0;
					source.Y = 0;
					source.Width = PipeLength;
					source.Height = PipeWidth;
					break;
				case PipeItem.Vertical:
					source.X = 0;
					source.Y = PipeWidth + 2;
					source.Width = PipeWidth;
					source.Height = PipeLength;
					break;
				case PipeItem.TopLeft:
					source.X = 32;
					source.Y = 34;
					source.Width = 14;
					source.Height = 14;
					break;
				case PipeItem.TopRight:
					source.X = 16;
					source.Y = 16;
					source.Width = 14;
					source.Height = 14;
					break;
				case PipeItem.BottomLeft:
					source.X = 16;
					source.Y = 34;
					source.Width = 14;
					source.Height = 14;
					break;
				case PipeItem.BottomRight:
					source.X = 32;
					source.Y = 16;
					source.Width = 14;
					source.Height = 14;
					break;
				case PipeItem.Join:
					source.X = 0;
					source.Y = 66;
					source.Width = PipeLength;
					source.Height = PipeWidth;
					break;
			}
			return ctclsprgame;
		}
		
		/// <summary>
		/// Thin pipe pieces come from ctclsprmenu. The corners use the same origins as the thick
		/// ones but are only 10x10, and the vertical piece starts at y 14 (PipeThinWidth + 4).
		/// </summary>
		public Texture2D GetPipeThinTexture(PipeItem item, out Rectangle source)
		{
			source = new Rectangle();
			switch(item)
			{
				case PipeItem.Horizontal:
					source.X = 0;
					source.Y = 0;
					source.Width = PipeThinLength;
					source.Height = PipeThinWidth;
					break;
				case PipeItem.Vertical:
					source.X = 0;
					source.Y = PipeThinWidth + 4;
					source.Width = PipeThinWidth;
					source.Height = PipeThinLength;
					break;
				case PipeItem.TopLeft:
					source.X = 32;
					source.Y = 34;
					source.Width = 10;
					source.Height = 10;
					break;
				case PipeItem.TopRight:
					source.X = 16;
					source.Y = 16;
					source.Width = 10;
					source.Height = 10;
					break;
				case PipeItem.BottomLeft:
					source.X = 16;
					source.Y = 34;
					source.Width = 10;
					source.Height = 10;
					break;
				case PipeItem.BottomRight:
					source.X = 32;
					source.Y = 16;
					source.Width = 10;
					source.Height = 10;
					break;
				case PipeItem.Join:
					source.X = 0;
					source.Y = 66;
					source.Width = PipeThinLength;
					source.Height = PipeThinWidth;
					break;
			}
			return ctclsprmenu;
		}
	}
}
