/*
 * Plain data classes for highscores. An entry holds a name, score, date and time. A table keeps
 * local and online lists for score and for time, plus two checksum pairs. A table set groups an
 * array of tables under a developer, name and difficulty, with a flag marking a pending save.
 */
using System;
using System.Collections.Generic;

namespace Aqualibrium
{
    public class Highscore
    {
        public string name;
        public int score;
        public DateTime dateTime;
        public double time;
    }

    public class HighscoreTable
    {
        public List<Highscore> scoreHighscores;
        public List<Highscore> timeHighscores;

        public List<Highscore> scoreOnlineHighscores;
        public List<Highscore> timeOnlineHighscores;

        public int scoreOnlineHighscoresChecksum;
        public int timeOnlineHighscoresChecksum;

        public int lastScoreOnlineHighscoresChecksum;
        public int lastTimeOnlineHighscoresChecksum;
    }

    public class HighscoreTableSet
    {
        public string developer;
        public string name;

        public GameMain.Difficulty difficulty;

        public int scoreOnlineHighscoresChecksum;
        public int timeOnlineHighscoresChecksum;

        public int lastScoreOnlineHighscoresChecksum;
        public int lastTimeOnlineHighscoresChecksum;

        public HighscoreTable[] tables;

        public bool savePending;
    }



}
