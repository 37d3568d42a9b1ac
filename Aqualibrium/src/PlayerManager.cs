/*
 * Keeps the player's progress and options in one PlayerData tree and moves it to and from
 * Player.xml through the storage manager. LoadPlayerData builds defaults from game.LevelSets, then
 * queues a load whose completion, StorageComplete, merges the file over those defaults. data is
 * null until LoadPlayerData runs, and Data, GetPlayerSetFromLevelSet, UpdateCompleteState and
 * SavePlayerData all read it. A failed load saves the defaults instead, and a missing storage
 * device is flagged to the menu screen. UpdateCompleteState turns on the completed credits once
 * one particular set is fully complete on some difficulty.
 */
using System;
using System.Collections.Generic;

namespace Aqualibrium
{
    public class PlayerManager
    {
        /// <summary>
        /// The defaults unlock up to the first five levels of each set and lock the rest.
        /// </summary>
        public enum PlayerLevelState
        {
            Locked,
            Unlocked,
            Complete
        }

        /// <summary>
        /// Chooses the stick mapping in Player.CheckMovement: New gives half and full speeds, Old
        /// only full speed. None, the zero value, is treated on load as unset and leaves the
        /// default New in place.
        /// </summary>
        public enum PlayerMovement
        {
            None = 0,
            Old,
            New
        }

        /// <summary>
        /// Every award starts with unlocked false. A loaded award replaces the default only when
        /// the file has one.
        /// </summary>
        public class PlayerAwardment
        {
            public bool unlocked;
            public int number;
        }

        /// <summary>
        /// time and score start at GameMain.DefaultTime and GameMain.DefaultScore.
        /// </summary>
        public class PlayerLevel
        {
            public PlayerLevelState state;
            public double time;
            public int score;
        }

        /// <summary>
        /// levels follows the level set's levels by index and is sized from the set's Length when
        /// the defaults are built.
        /// </summary>
        public class PlayerDifficulty
        {
            public PlayerLevel[] levels;
        }

        /// <summary>
        /// Matched to a LevelSet by the pair of name and developer, both in lookups and when
        /// merging a loaded file.
        /// </summary>
        public class PlayerLevelSet
        {
            public string developer;
            public string name;
            public PlayerDifficulty[] difficulties;
        }

        /// <summary>
        /// Passed as typeof(PlayerData) in both the load and the save request for Player.xml.
        /// </summary>
        public class PlayerData
        {
            public List<PlayerLevelSet> sets;
            public PlayerAwardment completeFirstLevel;
            public PlayerAwardment completeFirstFiveLevels;
            public PlayerAwardment completeLevel12NoGun;
            public PlayerAwardment completeGame;
            public PlayerAwardment fortyGoldMedals;
            public PlayerAwardment completeGameAllDifficulties;
            public PlayerAwardment killLotsAliens;
            public PlayerAwardment collectLotsDroplets;
            public PlayerAwardment allGoldMedals;
            public string name;
            public bool vibrate;
            public bool gameoverHighscores;
            public PlayerMovement movement;
            public PurchasedState purchased;
        }

        /// <summary>
        /// Built fresh in LoadPlayerData, then patched field by field by StorageComplete.
        /// </summary>
        private PlayerData data;
        public PlayerData Data
        {
            get { return data; }
        }

        private GameMain game;

        public PlayerManager(GameMain game)
        {
            this.game = game;
        }

        /// <summary>
        /// The defaults are built before the request is queued, so data is complete whether or not
        /// the load succeeds.
        /// </summary>
        public StorageManagerRequest LoadPlayerData()
        {
            // Prepare the default data
            data = new PlayerData();
            data.sets = new List<PlayerLevelSet>();
            foreach (LevelSet set in game.LevelSets)
            {
                PlayerLevelSet playerSet = new PlayerLevelSet();
                playerSet.name = set.Name;
                playerSet.developer = set.Developer;
                playerSet.difficulties = new PlayerDifficulty[3];
                // A 12-level set unlocks indices 0 to 4 and locks 5 to 11; a 3-level set unlocks
                // all three.
                int count = set.Length > 5 ? 5 : set.Length;
                // Three difficulty slots, each with its own copy of every level, so progress is
                // kept separately per slot.
                for (int i = 0; i < 3; i++)
                {
                    playerSet.difficulties[i] = new PlayerDifficulty();
                    playerSet.difficulties[i].levels = new PlayerLevel[set.Length];
                    for (int j = 0; j < set.Length; j++)
                    {
                        playerSet.difficulties[i].levels[j] = new PlayerLevel();
                        playerSet.difficulties[i].levels[j].score = GameMain.DefaultScore;
                        playerSet.difficulties[i].levels[j].time = GameMain.DefaultTime;
                    }
                    for (int j = 0; j < count; j ++)
                        playerSet.difficulties[i].levels[j].state = PlayerLevelState.Unlocked;
                    for (int j = count; j < set.Length; j++)
                        playerSet.difficulties[i].levels[j].state = PlayerLevelState.Locked;
                }
                data.sets.Add(playerSet);
            }
            data.completeFirstLevel = new PlayerAwardment();
            data.completeFirstLevel.unlocked = false;
            data.completeFirstFiveLevels = new PlayerAwardment();
            data.completeFirstFiveLevels.unlocked = false;
            data.completeLevel12NoGun = new PlayerAwardment();
            data.completeLevel12NoGun.unlocked = false;
            data.completeGame = new PlayerAwardment();
            data.completeGame.unlocked = false;
            data.fortyGoldMedals = new PlayerAwardment();
            data.fortyGoldMedals.unlocked = false;
            data.completeGameAllDifficulties = new PlayerAwardment();
            data.completeGameAllDifficulties.unlocked = false;
            data.killLotsAliens = new PlayerAwardment();
            data.killLotsAliens.unlocked = false;
            data.collectLotsDroplets = new PlayerAwardment();
            data.collectLotsDroplets.unlocked = false;
            data.allGoldMedals = new PlayerAwardment();
            data.allGoldMedals.unlocked = false;
            data.vibrate = true;
            data.gameoverHighscores = true;
            data.movement = PlayerMovement.New;
            data.name = null;
            data.purchased = PurchasedState.Unknown;

            // Find out the gamertag name
            string tag = game.GetGamertag();
            
            // Request to load the player data from the device
            StorageManagerRequest request = new StorageManagerRequest(StorageManagerRequest.RequestType.Load, "Player.xml", typeof(PlayerData), StorageComplete);
            game.storageManager.Request(request);
            return request;
        }
        
        /// <summary>
        /// Writes the whole current data to Player.xml. Its completion also reaches
        /// StorageComplete, which acts only on load results.
        /// </summary>
        public StorageManagerRequest SavePlayerData()
        {
            StorageManagerRequest request;
            
            // Find out the gamertag name to save to
            string name = game.GetGamertag();
            
            // Prepare save request
            request = new StorageManagerRequest(StorageManagerRequest.RequestType.Save, "Player.xml", data, typeof(PlayerData), StorageComplete);
            
            // Save player data to device
            game.storageManager.Request(request);
            return request;
        }

        /// <summary>
        /// Linear search returning the first entry with the same name and developer. It returns
        /// null for a set that was not in game.LevelSets when LoadPlayerData ran.
        /// </summary>
        public PlayerLevelSet GetPlayerSetFromLevelSet(LevelSet set)
        {
            foreach (PlayerLevelSet playerSet in data.sets)
                if (playerSet.name == set.Name && playerSet.developer == set.Developer)
                    return playerSet;
            return null;
        }

        /// <summary>
        /// Only one set, picked by fixed name and developer strings, counts. A difficulty is
        /// complete when every one of its levels is Complete. One such difficulty sets the credits
        /// to Complete, and nothing here sets them back.
        /// </summary>
        public void UpdateCompleteState()
        {
            foreach (PlayerLevelSet set in data.sets)
            {
                if (set.name == "Orcna" && set.developer == "Velnolio")
                {
                    bool anyDifficultyComplete = false;
                    foreach (PlayerDifficulty difficulty in set.difficulties)
                    {
                        bool allLevelsComplete = true;
                        foreach (PlayerLevel level in difficulty.levels)
                            if (level.state != PlayerLevelState.Complete)
                                allLevelsComplete = false;
                        if (allLevelsComplete == true)
                            anyDifficultyComplete = true;
                    }
                    if (anyDifficultyComplete == true)
                        game.menuScreen.SetCreditsState(MenuScreen.CreditsState.Complete);
                }
            }
        }

        public void StorageComplete(StorageManagerRequest result)
        {
            // A null result is ignored, as are save results.
            if (result == null)
            {
            }
            else if (result.Type == StorageManagerRequest.RequestType.Load)
            {
                switch (result.Progress)
                {
                    case StorageManagerRequest.RequestProgress.Success:
                        // Merging works per set, matched on name and developer. A loaded set's
                        // difficulties array replaces the default whole, even if its level count
                        // differs from the current set. Sets only in memory keep their defaults,
                        // and sets only in the file are dropped.
                        PlayerData playerDataLoad = (PlayerData)result.Data;
                        Console.WriteLine("Loaded player data from file");
                        // Copy input player data to memory
                        foreach (PlayerLevelSet outerSet in this.data.sets)
                            foreach (PlayerLevelSet innerSet in playerDataLoad.sets)
                                if (innerSet.name == outerSet.name && innerSet.developer == outerSet.developer)
                                    outerSet.difficulties = innerSet.difficulties;
                        // An award missing from the file keeps its default.
                        data.completeFirstLevel = playerDataLoad.completeFirstLevel != null ? playerDataLoad.completeFirstLevel : data.completeFirstLevel;
                        data.completeFirstFiveLevels = playerDataLoad.completeFirstFiveLevels != null ? playerDataLoad.completeFirstFiveLevels : data.completeFirstFiveLevels;
                        data.completeLevel12NoGun = playerDataLoad.completeLevel12NoGun != null ? playerDataLoad.completeLevel12NoGun : data.completeLevel12NoGun;
                        data.completeGame = playerDataLoad.completeGame != null ? playerDataLoad.completeGame : data.completeGame;
                        data.fortyGoldMedals = playerDataLoad.fortyGoldMedals != null ? playerDataLoad.fortyGoldMedals : data.fortyGoldMedals;
                        data.completeGameAllDifficulties = playerDataLoad.completeGameAllDifficulties != null ? playerDataLoad.completeGameAllDifficulties : data.completeGameAllDifficulties;
                        data.killLotsAliens = playerDataLoad.killLotsAliens != null ? playerDataLoad.killLotsAliens : data.killLotsAliens;
                        data.collectLotsDroplets = playerDataLoad.collectLotsDroplets != null ? playerDataLoad.collectLotsDroplets : data.collectLotsDroplets;
                        data.allGoldMedals = playerDataLoad.allGoldMedals != null ? playerDataLoad.allGoldMedals : data.allGoldMedals;
                        // Name, vibration, highscore and purchase settings are taken as loaded,
                        // with no fallback to the defaults.
                        data.name = playerDataLoad.name;
                        data.vibrate = playerDataLoad.vibrate;
                        data.gameoverHighscores = playerDataLoad.gameoverHighscores;
                        if (playerDataLoad.movement != PlayerMovement.None)
                            data.movement = playerDataLoad.movement;
                        else
                            Console.WriteLine("Movement wasn't defined!");
                        data.purchased = playerDataLoad.purchased;
                        // In trial mode, each successful load starts a purchase query.
                        if (GameMain.IsTrialMode)
                            game.purchaseManager.StartQuery();
                        break;
                    case StorageManagerRequest.RequestProgress.Failure:
                        // Save player data to device
                        Console.WriteLine("Using defaults, saving player data to file");
                        // Writes the defaults built in LoadPlayerData. That save's completion
                        // comes back here but is not a load, so it triggers nothing further.
                        this.SavePlayerData();
                        break;
                    case StorageManagerRequest.RequestProgress.NoStorageDevice:
                        // Remember that no storage device was found
                        Console.WriteLine("No storage device was selected");
                        // Only the flag is set; data keeps its defaults.
                        game.menuScreen.storageLoadFailure = true;
                        break;
                }
            }
        }
    }
}
