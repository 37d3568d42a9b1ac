/*
 * Plain data classes with public fields hold one level's settings, such as grid size, wall rows,
 * colours, guns, doors, awards and counts, and they have no methods or checks of their own.
 */
namespace AqualibriumLevelData {
	public class WallColour {
		public byte r;
		public byte g;
		public byte b;
	}

	public class Gun
	{
		public int x;
		public int y;
		public int maxX;
		public int maxY;
		public int minX;
		public int minY;
		public int type;
	}

	public class Door
	{
		public int buttonX;
		public int buttonY;
		public int doorX;
		public int doorY;
		public int type;
	}

	public class LevelAwards
	{
		/// <summary>
		/// The scores and times arrays are separate, and nothing here ties their lengths together.
		/// </summary>
		public int[] scores;
		public double[] times;
	}

	public class LevelData {
		public int width;
		public int height;
		/// <summary>
		/// Each row is one 64-bit ulong, and nothing here ties the array's length to height.
		/// </summary>
		public ulong[] wallRows;
		public byte[] scrnInfoData;
		public float time;
		public int dropletsRequired;
		public int blocks;
		public int sleepyAlienCount;
		public int explodingAlienCount;
		public int speedyAlienCount;
		public int shootyAlienCount;
		public int totalAlienCount;
		public WallColour[] wallColours;
		public int liquidType;
		public Gun[] guns;
		public Door[] doors;
		public int maxDroplets;
		public LevelAwards[] awards;
		public int randomSeed;
		public int tapMode;
		public int checksum;
	}
}
