using Microsoft.Xna.Framework;
using AqualibriumLevelData;

namespace Aqualibrium
{
	//wrapper around ContentManager-supplied data for easier access
	//the basic information about a level - its aliens etc are updated at runtime though if certain conditions are met eg. when a lazy alien is woken up
	public class Level
	{
		private LevelData data;
		
		//blended/processed static map data
		private byte[,] map;
		public byte[,] Map
		{
			get { return map; }
		}
		
		/// <summary>
		/// Builds the map indexed [x, y] from row-major screen data and sets bit 128 wherever the
		/// matching bit of that row's wall mask is set. With width 10, cell (3, 2) reads
		/// scrnInfoData[23] and takes the wall flag from bit 3 of wallRows[2].
		/// </summary>
		public Level(LevelData data)
		{
			// A ulong mask gives one wall bit per column for up to 64 columns.
			ulong mask = 1;
			this.data = data;
			map = new byte[data.width, data.height];
			
			//process the wall data and blend together the raw data from the content manager into a more usable form
			for (int y = 0; y < data.height; y++) 
			{
				for (int x = 0; x < data.width; x++)
				{
					map[x,y] = data.scrnInfoData[(y*data.width) + x];
					if ( (data.wallRows[y]&(mask << x)) != 0)
						map[x, y] |= 128;
				}
			}
		}
		
		/// <summary>
		/// index must lie within this level's wallColours array.
		/// </summary>
		public Color GetWallColour(int index)
		{
			return new Color( data.wallColours[index].r, data.wallColours[index].g, data.wallColours[index].b);
		}
		
		public DropletType LiquidType
		{
			get {
				// The value is checked on every access, and anything other than the three known
				// types throws.
				switch (data.liquidType)
				{
				case (int) DropletType.Water:
					return DropletType.Water;
				case (int) DropletType.Acid:
					return DropletType.Acid;
				case (int) DropletType.Green:
					return DropletType.Green;
				default:
                    throw new System.Exception("Unexpected liquid type");
				}
			}
		}
		
		public int MaxDroplets
		{
			get { return data.maxDroplets; }
		}
		
		public int DropletsRequired
		{
			get { return data.dropletsRequired; }
		}
		
		public int TotalAlienCount
		{
			get { return data.totalAlienCount; }
		}
		
		public int SleepyAlienCount
		{
			get { return data.sleepyAlienCount; }
		}
		
		public int ExplodingAlienCount
		{
			get { return data.explodingAlienCount; }
		}
		
		public int SpeedyAlienCount
		{
			get { return data.speedyAlienCount; }
		}
		
		public int ShootyAlienCount
		{
			get { return data.shootyAlienCount; }
		}
		
		public int Blocks
		{
			get { return data.blocks; }
		}
		
		public AqualibriumLevelData.Gun[] Guns
		{
			get { return data.guns; }
		}
		
		public AqualibriumLevelData.Door[] Doors
		{
			get { return data.doors; }
		}
		
		public float Time
		{
			get { return data.time; }
		}
		
		public int TapMode
		{
			get { return data.tapMode; }
		}
		
		public int RandomSeed
		{
			get { return data.randomSeed; }
		}

		public LevelAwards[] Awards
		{
			get { return data.awards; }
		}		
	}
}
