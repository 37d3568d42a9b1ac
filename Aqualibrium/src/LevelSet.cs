/*
 * Loads a level set's level data through the content manager into Level objects and keeps play
 * statistics per difficulty, stored through the game's storage manager. Load and save requests use
 * a file name built from developer, name and difficulty. Both send their completion to
 * StorageComplete, which works out the difficulty from that file name's suffix. A failed load
 * keeps the defaults made beforehand and saves them.
 */
using System;
using System.IO;
using System.Collections.Generic;
using AqualibriumLevelData;
using System.Xml.Serialization;

using Microsoft.Xna.Framework.Content;

using Microsoft.Xna.Framework.Storage;

namespace Aqualibrium
{
	//Contains a collection of related levels
	public class LevelSet
	{
		private GameMain game;
		private string developer;
		public string Developer
		{
			get { return developer; }
		}
		
		private string name;
		public string Name
		{
			get { return name; }
		}
		
		private Level[] levels;
		
		/// <summary>
		/// One list per difficulty index, null until LoadLevelStatistics runs for that difficulty.
		/// </summary>
		private List<LevelStatistics>[] statisticsLists = new List<LevelStatistics>[3];
		public List<LevelStatistics>[] Statistics
		{
			get { return statisticsLists; }
		}

		public int Length
		{
			get { return levels.Length; }
		}
		
		public Level[] Levels
		{
			get { return levels; }
		}
		
		//---------
		//Functions
		//---------
		//structure to hold the entire characteristics of a level set
		public LevelSet(GameMain game, string developer, string name)
		{
			Stream baseFile = null;
			this.game = game;
			this.developer = developer;
			this.name = name;
			
			//Open the level file using the content manager
			try
			{
				System.Console.WriteLine("Loading data from 'Content/MapData/" + developer + "/" + name + "/" + "leveldata'");
				// With developer D and name N this loads "MapData/D/N/leveldata".
				LevelData[] levelData = game.Content.Load<LevelData[]>("MapData/" + developer + "/"  + name + "/" + "leveldata");
				levels = new Level[levelData.Length];
				for (int n = 0; n < levelData.Length; n++)
				{
					levels[n] = new Level(levelData[n]);
				}
			}
			catch (Exception e)
			{
				// A load failure is only logged; levels then stays null, so Length and Levels
				// throw when read.
				System.Console.WriteLine(e);
			}
			
            if (baseFile != null)
                baseFile.Close();
		}
		
		// resets the statistics to defaults and requests loading of the savegame file
		// the result is delivered to StorageComplete
		public StorageManagerRequest LoadLevelStatistics(GameMain.Difficulty difficulty)
		{
			// initialise the players stats
			statisticsLists[(int) difficulty] = new List<LevelStatistics>(Length);
			// One zeroed entry per level keeps list positions matching level indices while the
			// load is pending or if it fails.
			for (int n = 0; n < Length; n++)
			{
				LevelStatistics l = new LevelStatistics();
				l.attempts = 0;
				l.success = 0;
				statisticsLists[(int) difficulty].Add(l);
			}

			// Open a container.
			StorageManagerRequest request = new StorageManagerRequest(StorageManagerRequest.RequestType.Load, "_" + developer + "-" + name + "-" + difficulty + ".xml", typeof(List<LevelStatistics>), new StorageManagerRequest.StorageCallback( StorageComplete ));
			game.storageManager.Request(request);
			return request;
		}
		
		// requests saving of the statistics to the savegame file
		// the result is delivered to StorageComplete
		public StorageManagerRequest SaveLevelStatistics(GameMain.Difficulty difficulty)
		{
			// open a container
			StorageManagerRequest request = new StorageManagerRequest(StorageManagerRequest.RequestType.Save, "_" + developer + "-" + name + "-" + difficulty + ".xml", statisticsLists[(int) difficulty], typeof(List<LevelStatistics>), new StorageManagerRequest.StorageCallback( StorageComplete ));
			game.storageManager.Request(request);
			return request;
		}
		
		public void StorageComplete(StorageManagerRequest result)
		{
			if (result == null)
				return;
			
			GameMain.Difficulty difficulty;
			// Any suffix other than Easy or Normal is treated as Hard.
			if (result.Filename.EndsWith("-Easy.xml"))
				difficulty =  GameMain.Difficulty.Easy;
			else if (result.Filename.EndsWith("-Normal.xml"))
				difficulty = GameMain.Difficulty.Normal;
			else
				difficulty = GameMain.Difficulty.Hard;
			
			// Save completions arrive here too but change nothing.
			if (result.Type == StorageManagerRequest.RequestType.Load)
			{
				switch (result.Progress)
				{
				case StorageManagerRequest.RequestProgress.Success:
					Console.WriteLine("Loaded " + difficulty + " statistics data from file");
					// assign the stats data
					statisticsLists[(int) difficulty] = (List<LevelStatistics>) result.Data;
					break;
				case StorageManagerRequest.RequestProgress.Failure:
					Console.WriteLine("Using defaults for " + difficulty + " and saving to file");
					// save our good work
					SaveLevelStatistics(difficulty);
					break;
				case StorageManagerRequest.RequestProgress.NoStorageDevice:
					Console.WriteLine("No storage device was selected");
					game.menuScreen.storageLoadFailure = true;
					break;
				}
			}
		}

		public LevelAwards GetAwards(GameMain.Difficulty difficulty, int level)
		{
			// Awards is indexed by difficulty, and level must be a valid index into levels.
			return levels[level].Awards[(int)difficulty];
		}
	}
}
