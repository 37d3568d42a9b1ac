/*
 * Keeps highscore table sets in memory, one for each developer, level-set name and difficulty, and
 * each set holds per-level local and online lists of scores and times. Loading first creates an
 * empty default set and then asks the storage manager for the set's XML file. The StorageComplete
 * callback merges the file's entries into that set, and a successful save clears the set's
 * savePending flag. New results enter through AddScore, which ranks them with InsertHighscore,
 * marks the set for saving and, for local play, sends online records to the network manager.
 * Players keep their online lists in step by exchanging checksums, then requests, then single
 * records, which come back in through NetworkAddScore.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Net;

namespace Aqualibrium
{
    public class HighscoreManager
    {
        /// <summary>
        /// Supplies the storage manager, network manager, menu screen and gamertags used below.
        /// </summary>
        private GameMain game;

        /// <summary>
        /// Every set created so far. Lookups scan it in order and take the first set that matches
        /// developer, name and difficulty. Creation never checks for an existing match.
        /// </summary>
        private List<HighscoreTableSet> sets;

        /// <summary>
        /// Caps the entries in each list; InsertHighscore trims a list back to this many after each
        /// insert.
        /// </summary>
        public static int HighscoreLengthLimit = 50; // if this is changed, remember to change in HighscoreScreen!

        /// <summary>
        /// Sets how InsertHighscore treats entries with the same name. OnlyOneName keeps one entry
        /// per name, as the online lists do. UniqueAll lets a name appear many times but skips
        /// exact copies of an entry already listed.
        /// </summary>
        public enum InsertType
        {
            OnlyOneName,
            UniqueAll
        }

        public HighscoreManager(GameMain game)
        {
            this.game = game;

            sets = new List<HighscoreTableSet>();
        }

        public HighscoreTableSet RetrieveHighscoreTableSet(GameMain.Difficulty difficulty)
        {
            // A null level set selects the default set, whose developer and name are both null.
            return RetrieveHighscoreTableSet(null, difficulty);
        }

        private HighscoreTableSet RetrieveHighscoreTableSet(string developer, string name, GameMain.Difficulty difficulty)
        {
            // String == compares contents, and a null developer or name matches only null.
            foreach (HighscoreTableSet set in sets)
            {
                if (set.developer == developer &&
                    set.name == name &&
                    set.difficulty == difficulty)
                {
                    return set;
                }
            }

            // Null when no set has this key; every caller here tests for that.
            return null;
        }

        public HighscoreTableSet RetrieveHighscoreTableSet(LevelSet levelSet, GameMain.Difficulty difficulty)
        {
            string developer = null;
            string name = null;

            // Without a level set both key parts stay null, which matches the default set made by
            // CreateHighscoreTable(difficulty).
            if (levelSet != null)
            {
                developer = levelSet.Developer;
                name = levelSet.Name;
            }

            return RetrieveHighscoreTableSet(developer, name, difficulty);
        }

        public HighscoreTable RetrieveHighscoreTable(LevelSet levelSet, GameMain.Difficulty difficulty, int level)
        {
            HighscoreTableSet set = RetrieveHighscoreTableSet(levelSet, difficulty);

            if (set != null) {
                // The level indexes the tables array directly, so it must lie between 0 and the
                // set's table count minus one.
                return set.tables[level];
            } else {
                return null;
            }
        }

        public HighscoreTable RetrieveHighscoreTable(GameMain.Difficulty difficulty)
        {
            HighscoreTableSet set = RetrieveHighscoreTableSet(difficulty);

            if (set != null) {
                return set.tables[0]; // only level 0
            } else {
                return null;
            }
        }

        private StorageManagerRequest InitiateLoadRequest(string filename)
        {
            // The request carries only a file name and the expected type. The set that the loaded
            // data belongs to is found later from the data's own developer, name and difficulty.
            StorageManagerRequest request = new StorageManagerRequest(StorageManagerRequest.RequestType.Load, filename, typeof(HighscoreTableSet), new StorageManagerRequest.StorageCallback(StorageComplete));
            game.storageManager.Request(request);

            return request;
        }

        public StorageManagerRequest LoadHighscoreTable(GameMain.Difficulty difficulty)
        {
            return LoadHighscoreTable(null, difficulty);
        }

        public void CreateHighscoreTable(LevelSet levelSet, GameMain.Difficulty difficulty)
        {
            HighscoreTableSet newSet = new HighscoreTableSet();
            newSet.developer = null;
            newSet.name = null;
            int length = 1;     // length is 1 because unrecognized levelsets come with one level
            if (levelSet != null)
            {
                newSet.developer = levelSet.Developer;
                newSet.name = levelSet.Name;
                // One table per level, so valid level indexes run from 0 to Length minus one.
                length = levelSet.Length;
            }
            newSet.difficulty = difficulty;
            newSet.savePending = false;
            // -1 in the last-checksum fields means no network request has been recorded yet for
            // any remote checksum.
            newSet.lastScoreOnlineHighscoresChecksum = -1;
            newSet.lastTimeOnlineHighscoresChecksum = -1;

            newSet.tables = new HighscoreTable[length];

            for (int i = 0; i < length; i++)
            {
                newSet.tables[i] = new HighscoreTable();
                newSet.tables[i].scoreHighscores = new List<Highscore>();
                newSet.tables[i].scoreOnlineHighscores = new List<Highscore>();
                newSet.tables[i].lastScoreOnlineHighscoresChecksum = -1;
                newSet.tables[i].timeHighscores = new List<Highscore>();
                newSet.tables[i].timeOnlineHighscores = new List<Highscore>();
                newSet.tables[i].lastTimeOnlineHighscoresChecksum = -1;
            }

            // Added without checking for an existing set with the same key; LoadHighscoreTable
            // calls this only when lookup found none.
            sets.Add(newSet);
        }

        public void CreateHighscoreTable(GameMain.Difficulty difficulty)
        {
            CreateHighscoreTable(null, difficulty);
        }

        /// <summary>
        /// The default set is created before the load request, so LoadHighscoreData, run later from
        /// the callback, has a set to merge into. If the load fails, the empty default stays in
        /// use.
        /// </summary>
        public StorageManagerRequest LoadHighscoreTable(LevelSet levelSet, GameMain.Difficulty difficulty)
        {
            // if not in list, initialize it as a default one
            HighscoreTableSet tableSet = RetrieveHighscoreTableSet(levelSet, difficulty);

            if (tableSet == null)
            {
                CreateHighscoreTable(levelSet, difficulty);
            }

            string developer = null;
            string name = null;

            if (levelSet != null)
            {
                developer = levelSet.Developer;
                name = levelSet.Name;
            }

            // Null key parts add nothing to the concatenation, so the default set's file name
            // starts with three underscores before the difficulty. SaveHighscoreTable builds the
            // same name, so load and save use the same file.
            return InitiateLoadRequest("_" + developer + "_" + name + "_" + difficulty + "_highscores.xml");
        }

        public StorageManagerRequest SaveHighscoreTable(HighscoreTableSet set)
        {
            // Unlike a load, a save puts the set itself in the request, so the callback can clear
            // its savePending flag.
            StorageManagerRequest request = new StorageManagerRequest(StorageManagerRequest.RequestType.Save, "_" + set.developer + "_" + set.name + "_" + set.difficulty + "_highscores.xml", set, typeof(HighscoreTableSet), new StorageManagerRequest.StorageCallback(StorageComplete));
            game.storageManager.Request(request);
            return request;
        }

        private void StorageComplete(StorageManagerRequest result)
        {
            // A null result is ignored.
            if (result == null)
            {
                return;
            }

            if (result.Type == StorageManagerRequest.RequestType.Load)
            {
                switch (result.Progress)
                {
                    case StorageManagerRequest.RequestProgress.Success:
                        // The loaded data is merged rather than assigned, so results added before
                        // the load finished are kept.
                        HighscoreTableSet loadedSet = (HighscoreTableSet)result.Data;

                        LoadHighscoreData(loadedSet);

                        Console.WriteLine("Loaded highscores from file");

                        break;
                    // The empty default set made by LoadHighscoreTable stays in place.
                    case StorageManagerRequest.RequestProgress.Failure:
                        Console.WriteLine("Using default highscores");

                        break;
                        
                    case StorageManagerRequest.RequestProgress.NoStorageDevice:
                        Console.WriteLine("No storage device was selected");
                        // Only the menu screen's flag is set here; the in-memory set can still be
                        // used.
                        game.menuScreen.storageLoadFailure = true;
                        break;
                }                    
            }
            
            if (result.Type == StorageManagerRequest.RequestType.Save)
            {
                switch (result.Progress)
                {
                    case StorageManagerRequest.RequestProgress.Success:

                        // Only success clears the flag. After a failed save the set stays pending
                        // and is written again by the next SavePendingHighscoreTables call.
                        HighscoreTableSet savedSet = (HighscoreTableSet)result.Data;

                        savedSet.savePending = false;
                        break;
                }
            } 

        }

        /// <summary>
        /// Returns index of new highscore, if set. Not good enough/save to disk -> -1
        /// </summary>
        private int InsertHighscore(List<Highscore> highscores, Highscore highscore, InsertType insertType)
        {
            // Lists are kept best first: higher score first for score entries, lower time first
            // for time entries. keepPos ends as the first index whose entry the new one equals or
            // beats. For example, scores 900, 700, 500 and a new 700 give keepPos 1, so a tie goes
            // above the older entry.
            int keepPos = -1;
            // Index of the last entry with the same name; only OnlyOneName uses it.
            int nameOccurencePos = -1;

            for (int i = 0; i < highscores.Count; i++)
            {
                // it is already in the list. don't add it
                if (insertType == InsertType.UniqueAll &&
                    highscore.dateTime == highscores[i].dateTime &&
                    highscore.score == highscores[i].score &&
                    highscore.time == highscores[i].time &&
                    highscore.name == highscores[i].name)
                {
                    keepPos = -2; // "-2" Doesn't mean anything actual, just so that the value doesn't match to something the ranking system can react to
                    // An exact copy stops the scan, and the method returns -2. Callers here only
                    // test results with >= 0, so -2 acts like -1.
                    break;
                }

                // remember placement of same name. later used for keeping only same name record
                if (insertType == InsertType.OnlyOneName && highscore.name == highscores[i].name)
                {
                    // The loop keeps running, so this ends as the last matching index. In a list
                    // that holds one entry per name, that is the only match.
                    nameOccurencePos = i;
                }

                // A zero or negative score never claims a slot here. Score entries are built with
                // time 0, so the time test below skips them.
                if (highscore.score > 0 && highscore.score >= highscores[i].score && keepPos == -1) {
                    keepPos = i;
                }

                // Time entries are built with score 0 and use only this test; a time of 40 in 30,
                // 45.5, 60 takes index 1.
                if (highscore.time > 0 && highscore.time <= highscores[i].time && keepPos == -1) {
                    keepPos = i;
                }
            }

            // set position of new score, when the list isn't sorted (ie. there's new null slots)
            if (keepPos == -1 && highscores.Count < HighscoreLengthLimit) {
                // A result that beats nothing is appended only while the list has room. In a full
                // list keepPos stays -1 and nothing is inserted.
                keepPos = highscores.Count;
            }

            if (keepPos >= 0)
            {
                // if one name is of interest, remove its other entries that are of more insignificant value
                if (insertType == InsertType.OnlyOneName)
                {
                    // This branch runs for OnlyOneName when the name is already listed. If the old
                    // entry sits above the new slot, it is better and the new result is dropped
                    // with -1. Otherwise the old entry is removed; it lies at or after keepPos, so
                    // removing it does not shift the insertion slot.
                    if (nameOccurencePos != -1)
                    {
                        // no need to do it
                        if (keepPos > nameOccurencePos)
                        {
                            keepPos = -1;
                        }
                        else
                        {
                            highscores.RemoveAt(nameOccurencePos);
                        }
                    }
                }

                // decide whether it should be added
                if (keepPos >= 0)
                {
                    // insert
                    highscores.Insert(keepPos, highscore);

                    // if list is full
                    if (highscores.Count > HighscoreLengthLimit)
                    {
                        // An insert can push the count one past the limit. keepPos is always below
                        // the limit, so removing index HighscoreLengthLimit drops the old last
                        // entry and never the new one.
                        highscores.RemoveAt(HighscoreLengthLimit);
                    }
                }
            }

            // Returns the new entry's index, -1 when it was not added, or -2 for an exact copy.
            return keepPos;
        }

        /// <summary>
        /// Finds the in-memory set with the same key as the loaded one and merges each level's
        /// lists into it entry by entry.
        /// </summary>
        private void LoadHighscoreData(HighscoreTableSet loadedSet)
        {
            HighscoreTableSet set = null;

            foreach (HighscoreTableSet tableSet in sets)
            {
                if (tableSet.developer == loadedSet.developer &&
                    tableSet.name == loadedSet.name &&
                    tableSet.difficulty == loadedSet.difficulty)
                {
                    set = tableSet;
                    break;
                }
            }

            if (set == null)
            {
                // This is reached only when no set with this key was created before the load;
                // LoadHighscoreTable creates one first.
                throw new Exception("Something weird happened");
            }

            if (set.tables.Length != loadedSet.tables.Length)
            {
                // The level count in the file must equal the count the set was created with, which
                // comes from LevelSet.Length at creation.
                throw new Exception("Lengths don't match");
            }

            for (int i = 0; i < loadedSet.tables.Length; i++)
            {
                HighscoreTable loadedTable = loadedSet.tables[i];
                HighscoreTable table = set.tables[i];

                // insert the score into the correct position in the existing highscore table
                foreach (Highscore highscore in loadedTable.scoreHighscores)
                {
                    // UniqueAll skips entries that are already present, so loading the same file
                    // twice does not double them.
                    InsertHighscore(table.scoreHighscores, highscore, InsertType.UniqueAll);
                }

                // insert the score into the correct position in the existing highscore table
                foreach (Highscore highscore in loadedTable.timeHighscores)
                {
                    InsertHighscore(table.timeHighscores, highscore, InsertType.UniqueAll);
                }

                // insert the score into the correct position in the existing highscore table
                foreach (Highscore highscore in loadedTable.scoreOnlineHighscores)
                {
                    // OnlyOneName keeps the better of each name's in-memory and loaded entries.
                    InsertHighscore(table.scoreOnlineHighscores, highscore, InsertType.OnlyOneName);
                }

                // recalculate checksum
                RecalculateScoreChecksum(table);

                // insert the score into the correct position in the existing highscore table
                foreach (Highscore highscore in loadedTable.timeOnlineHighscores)
                {
                    InsertHighscore(table.timeOnlineHighscores, highscore, InsertType.OnlyOneName);
                }

                // recalculate checksum
                RecalculateTimeChecksum(table);
            }

            // Set totals are summed from the per-level checksums just recomputed, so these calls
            // must come after the loop.
            RecalculateSetScoreChecksum(set);
            RecalculateSetTimeChecksum(set);

            // Announces the set totals with gamer null and level -1, so other players can compare
            // them and request the levels that differ.
            NetworkSendChecksums(null, set, -1);
        }

        private Highscore CreateHighscore(string gamerTag, int score, double time, DateTime dateTime)
        {
            Highscore highscore = new Highscore();
            highscore.name = gamerTag;
            highscore.score = score;
            highscore.time = time;
            highscore.dateTime = dateTime;

            return highscore;
        }

        private void RecalculateScoreChecksum(HighscoreTable table)
        {
            // Each entry's dateTime ticks are cast to int, which keeps only the low 32 bits. In an
            // unchecked context the sum wraps on overflow. The result does not depend on entry
            // order.
            int checksum = 0;

            foreach (Highscore highscore in table.scoreOnlineHighscores)
            {
                checksum += (int)highscore.dateTime.Ticks;
            }

            table.scoreOnlineHighscoresChecksum = checksum;
        }

        private void RecalculateTimeChecksum(HighscoreTable table)
        {
            // Same sum as the score checksum, taken over the online time list.
            int checksum = 0;

            foreach (Highscore highscore in table.timeOnlineHighscores)
            {
                checksum += (int)highscore.dateTime.Ticks;
            }

            table.timeOnlineHighscoresChecksum = checksum;
        }

        private void RecalculateSetScoreChecksum(HighscoreTableSet set)
        {
            // The set checksum is the sum of its tables' checksums, so it changes only after the
            // per-table values are recomputed.
            int checksum = 0;

            foreach (HighscoreTable table in set.tables)
            {
                checksum += table.scoreOnlineHighscoresChecksum;
            }

            set.scoreOnlineHighscoresChecksum = checksum;
        }

        private void RecalculateSetTimeChecksum(HighscoreTableSet set)
        {
            // Same summing as the set score checksum, using the tables' time checksums.
            int checksum = 0;

            foreach (HighscoreTable table in set.tables)
            {
                checksum += table.timeOnlineHighscoresChecksum;
            }

            set.timeOnlineHighscoresChecksum = checksum;
        }

        /// <summary>
        /// Writes every set whose savePending is set, including sets marked by network records that
        /// were not saved when they arrived.
        /// </summary>
        public void SavePendingHighscoreTables()
        {
            foreach (HighscoreTableSet set in sets)
            {
                if (set.savePending)
                {
                    SaveHighscoreTable(set);
                }
            }
        }

        /// <summary>
        /// Central entry point for a finished result. A score other than 0 goes to the score lists,
        /// and a time above 0 goes to the time lists. Each goes to the local list under gamerTag
        /// and the online list under onlineGamerTag; a null tag skips that list. The out values
        /// give the new entries' positions for highlighting, or a negative value when nothing was
        /// added.
        /// </summary>
        public void AddScore(string developer, string name, GameMain.Difficulty difficulty, string gamerTag, string onlineGamerTag, int level, int score, DateTime dateTime, double time, bool fromNetwork, out int scoreHighlight, out int onlineScoreHighlight, out int timeHighlight, out int onlineTimeHighlight)
        {
            scoreHighlight = -1;
            onlineScoreHighlight = -1;
            timeHighlight = -1;
            onlineTimeHighlight = -1;

            Highscore highscore;

            HighscoreTableSet set = RetrieveHighscoreTableSet(developer, name, difficulty);
            // An unknown set or an out-of-range level leaves all four highlights at -1 and changes
            // nothing.
            if (set == null || !IsLevelInRange(set, level))
            {
                return;
            }
            HighscoreTable table = set.tables[level];

            if (score != 0)
            {
                if (gamerTag != null)
                {
                    // Score entries carry time 0, so InsertHighscore ranks them by score alone.
                    highscore = CreateHighscore(gamerTag, score, 0, dateTime);
                    scoreHighlight = InsertHighscore(table.scoreHighscores, highscore, InsertType.UniqueAll);
                }

                if (onlineGamerTag != null)
                {
                    highscore = CreateHighscore(onlineGamerTag, score, 0, dateTime);
                    onlineScoreHighlight = InsertHighscore(table.scoreOnlineHighscores, highscore, InsertType.OnlyOneName);

                    // Checksums are recomputed after every online insert, even when nothing was
                    // added, so they always match the current list.
                    RecalculateScoreChecksum(table);
                    RecalculateSetScoreChecksum(set);

                    // Records that came from the network are not sent on again.
                    if (!fromNetwork)
                    {
                        game.networkManager.SendRecord(null, set.developer, set.name, set.difficulty, level, highscore.name, highscore.score, highscore.dateTime, highscore.time);
                    }
                }
            }

            if (time > 0)
            {
                if (gamerTag != null)
                {
                    // Time entries carry score 0, so InsertHighscore ranks them by time alone.
                    highscore = CreateHighscore(gamerTag, 0, time, dateTime);
                    timeHighlight = InsertHighscore(table.timeHighscores, highscore, InsertType.UniqueAll);
                }

                if (onlineGamerTag != null)
                {
                    highscore = CreateHighscore(onlineGamerTag, 0, time, dateTime);
                    onlineTimeHighlight = InsertHighscore(table.timeOnlineHighscores, highscore, InsertType.OnlyOneName);

                    RecalculateTimeChecksum(table);
                    RecalculateSetTimeChecksum(set);

                    if (!fromNetwork)
                    {
                        game.networkManager.SendRecord(null, set.developer, set.name, set.difficulty, level, highscore.name, highscore.score, highscore.dateTime, highscore.time);
                    }
                }
            }

            // if any highscores were added, save to file
            if (scoreHighlight >= 0 || onlineScoreHighlight >= 0 || timeHighlight >= 0 || onlineTimeHighlight >= 0)
            {
                // A -2 duplicate does not count as added.
                set.savePending = true;
                
            }

            // don't trigger saving upon incoming highscore
            if (!fromNetwork)
            {
                // Only local results trigger saving, and the save covers every pending set, not
                // just this one.
                SavePendingHighscoreTables();
            }
        }

        /// <summary>
        /// Fills in the key from the level set, or nulls for the default set, and adds the player's
        /// local and online gamertags.
        /// </summary>
        public void AddScore(LevelSet levelSet, GameMain.Difficulty difficulty, int level, int score, DateTime dateTime, double time, out int scoreHighlight, out int onlineScoreHighlight, out int timeHighlight, out int onlineTimeHighlight)
        {
            string developer = null;
            string name = null;

            if (levelSet != null)
            {
                developer = levelSet.Developer;
                name = levelSet.Name;
            }

            AddScore(developer, name, difficulty, game.GetGamertag(), game.GetOnlineGamertag(), level, score, dateTime, time, false, out scoreHighlight, out onlineScoreHighlight, out timeHighlight, out onlineTimeHighlight);
        }

        public void AddScore(LevelSet levelSet, GameMain.Difficulty difficulty, int level, int score, double time, out int scoreHighlight, out int onlineScoreHighlight, out int timeHighlight, out int onlineTimeHighlight)
        {
            // Timestamps use UTC.
            AddScore(levelSet, difficulty, level, score, DateTime.UtcNow, time, out scoreHighlight, out onlineScoreHighlight, out timeHighlight, out onlineTimeHighlight);
        }

        public void AddScore(LevelSet levelSet, GameMain.Difficulty difficulty, int level, int score)
        {
            int scoreHighlight, onlineScoreHighlight, timeHighlight, onlineTimeHighlight;
            // Time 0 skips the time lists.
            AddScore(levelSet, difficulty, level, score, 0, out scoreHighlight, out onlineScoreHighlight, out timeHighlight, out onlineTimeHighlight);
        }

        public void AddScore(GameMain.Difficulty difficulty, int score, out int scoreHighlight, out int onlineScoreHighlight)
        {
            int timeHighlight, onlineTimeHighlight;
            // Score-only entry into level 0 of the default set.
            AddScore(null, difficulty, 0, score, 0, out scoreHighlight, out onlineScoreHighlight, out timeHighlight, out onlineTimeHighlight);
        }

        public void AddTime(LevelSet levelSet, GameMain.Difficulty difficulty, int level, double time)
        {
            int scoreHighlight, onlineScoreHighlight, timeHighlight, onlineTimeHighlight;
            // Score 0 skips the score lists, so only the time lists are touched.
            AddScore(levelSet, difficulty, level, 0, time, out scoreHighlight, out onlineScoreHighlight, out timeHighlight, out onlineTimeHighlight);
        }

        public void WipeRecords()
        {
            // Empties the lists in memory only. Checksums and savePending flags are not changed
            // here.
            foreach (HighscoreTableSet set in sets)
            {
                foreach (HighscoreTable table in set.tables)
                {
                    table.scoreHighscores = new List<Highscore>();
                    table.scoreOnlineHighscores = new List<Highscore>();
                    table.timeHighscores = new List<Highscore>();
                    table.timeOnlineHighscores = new List<Highscore>();
                }
            }
        }

        public void NetworkSendChecksums(NetworkGamer gamer, HighscoreTableSet set, int level)
        {
            // With no network manager, nothing is sent.
            if (game.networkManager != null)
            {
                // send checksums of all levels
                if (level == -1)
                {
                    // Level -1 sends the set-wide totals; NetworkReceiveChecksum reads -1 the same
                    // way on receipt.
                    game.networkManager.SendChecksum(gamer, set.developer, set.name, set.difficulty, level, set.scoreOnlineHighscoresChecksum, set.timeOnlineHighscoresChecksum);
                }
                else
                {
                    // Sends a single level's checksums; the level must be a valid table index.
                    game.networkManager.SendChecksum(gamer, set.developer, set.name, set.difficulty, level, set.tables[level].scoreOnlineHighscoresChecksum, set.tables[level].timeOnlineHighscoresChecksum);
                }
            }
        }

        public void NetworkSendChecksums(NetworkGamer gamer)
        {
            foreach (HighscoreTableSet set in sets)
            {
                NetworkSendChecksums(gamer, set, -1);
            }   
        }

        /// <summary>
        /// Also rejects a set that has no tables array.
        /// </summary>
        private bool IsLevelInRange(HighscoreTableSet set, int level)
        {
            return set.tables != null && level >= 0 && level < set.tables.Length;
        }

        public void NetworkReceiveChecksum(NetworkGamer gamer, string developer, string name, GameMain.Difficulty difficulty, int level, int scoreChecksum, int timeChecksum)
        {
            HighscoreTableSet set = RetrieveHighscoreTableSet(developer, name, difficulty);

            // Checksums for sets this player does not have are ignored.
            if (set == null || set.tables == null)
            {
                return;
            }

            if (level != -1 && !IsLevelInRange(set, level))
            {
                return;
            }

            // When a set-wide total differs, this side replies with its per-level checksums for
            // every level. The sender's own per-level branch of this method then requests the
            // levels that differ.
            if (level == -1)
            {
                // don't do any if no checksum diff
                if (set.scoreOnlineHighscoresChecksum != scoreChecksum ||
                    set.timeOnlineHighscoresChecksum != timeChecksum)
                {
                    // don't request if already requested once for all levels (probably won't happen though, but added anyway)
                    if (set.lastScoreOnlineHighscoresChecksum != scoreChecksum ||
                        set.lastTimeOnlineHighscoresChecksum != timeChecksum)
                    {

                        // trigger check for all levels
                        for (int i = 0; i < set.tables.Length; i++)
                        {
                            NetworkSendChecksums(gamer, set, i);
                        }
                    }
                }
            }
            else
            {
                // A request is sent only when the remote checksum differs from the local one and
                // has not been requested before. Storing it in the last field stops repeated
                // requests for the same remote state, while a new remote checksum triggers a fresh
                // request.
                if (set.tables[level].scoreOnlineHighscoresChecksum != scoreChecksum &&
                    set.tables[level].lastScoreOnlineHighscoresChecksum != scoreChecksum)
                {
                    set.tables[level].lastScoreOnlineHighscoresChecksum = scoreChecksum;       // remember request
                    game.networkManager.SendRequest(gamer, developer, name, difficulty, level, NetworkManager.RequestType.Scores);
                }

                if (set.tables[level].timeOnlineHighscoresChecksum != timeChecksum &&
                    set.tables[level].lastTimeOnlineHighscoresChecksum != timeChecksum)
                {
                    set.tables[level].lastTimeOnlineHighscoresChecksum = timeChecksum;       // remember request
                    game.networkManager.SendRequest(gamer, developer, name, difficulty, level, NetworkManager.RequestType.Times);
                }
            }
        }

        /// <summary>
        /// Answers a request by sending the asking gamer one SendRecord for each entry of that
        /// level's online score or time list.
        /// </summary>
        public void NetworkReceiveRequest(NetworkGamer gamer, string developer, string name, GameMain.Difficulty difficulty, int level, NetworkManager.RequestType type)
        {
            HighscoreTableSet set = RetrieveHighscoreTableSet(developer, name, difficulty);

            if (set == null || !IsLevelInRange(set, level))
            {
                return;
            }

            switch (type)
            {
                case NetworkManager.RequestType.Scores:
                    foreach (Highscore highscore in set.tables[level].scoreOnlineHighscores)
                    {
                        game.networkManager.SendRecord(gamer, developer, name, difficulty, level, highscore.name, highscore.score, highscore.dateTime, highscore.time);
                    }
                    break;
                case NetworkManager.RequestType.Times:
                    foreach (Highscore highscore in set.tables[level].timeOnlineHighscores)
                    {
                        game.networkManager.SendRecord(gamer, developer, name, difficulty, level, highscore.name, highscore.score, highscore.dateTime, highscore.time);
                    }
                    break;
            }
            

        }

        /// <summary>
        /// A record from another player goes to AddScore with fromNetwork true. It is ranked and
        /// checksummed but neither sent back out nor saved at once; it only marks its set pending.
        /// </summary>
        public void NetworkAddScore(string developer, string name, GameMain.Difficulty difficulty, string gamerTag, string onlineGamerTag, int level, int score, DateTime dateTime, double time)
        {
            int scoreHighlight, onlineScoreHighlight, timeHighlight, onlineTimeHighlight;
            AddScore(developer, name, difficulty, gamerTag, onlineGamerTag, level, score, dateTime, time, true, out scoreHighlight, out onlineScoreHighlight, out timeHighlight, out onlineTimeHighlight);
        }
    }
}
