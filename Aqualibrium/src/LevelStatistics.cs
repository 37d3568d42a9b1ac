using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Environment;

namespace Aqualibrium
{
	//class to save on disk
	public class LevelStatistics
	{
		/// <summary>
		/// Public fields are what gets written to and read from the save file, so renaming them
		/// changes the file format.
		/// </summary>
		public int attempts;
		public int success;
	}
	
	public class LevelRandomData
	{
		public int seed;
		public bool roundRobin; //either randomly distributes across all slots, or distributes so no slot receives an award twice before each slot has received one
	}
}
