/*
 * Runs the front-end menu as a state machine. Update sends each tick to one UpdateX method for the
 * current MenuState, and Draw sends it to the matching DrawX. SetMenuState and SwitchState change
 * the state and run each state's entry setup. The screen starts in LoadData, where a background
 * thread loads levels, statistics, highscores and player data; it then moves to PreLoad to wait
 * for a pad or keyboard press, and on to the main menu and its sub-screens. All draw methods and
 * the Startup and Shutdown fade logic in Update share alphaFade, and the level-info pages and the
 * highscore tables share statsDisplay. Startup records the last game's score and may jump straight
 * to the highscore table; Shutdown makes Update wait for storage to go idle before reporting
 * completion.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Sce.PlayStation.Core.Environment;

using Aqualibrium;

namespace Aqualibrium
{
    public class MenuScreen
    {
		/// <summary>
		/// Step added to or taken from alphaFade on each update while fading; a full fade between 0
		/// and 1 takes about 20 updates.
		/// </summary>
		const float AlphaFadeSpeed = 0.05f;

		/// <summary>
		/// Move acts at once on a fresh press, then waits KeyFirstTicks calls before the first
		/// repeat and KeyRepeatTicks calls between later repeats.
		/// </summary>
		const int KeyFirstTicks = 30;
		const int KeyRepeatTicks = 8;

		/// <summary>
		/// Number of updates each info page stays on the level-choice screen before statsDisplay
		/// moves to the next page.
		/// </summary>
		const int StatsDisplayTicks = 300;

		const int TitleLogoY = 16;

		const int FooterTextY = 504;

		const int TitleTextY = 120;

		/// <summary>
		/// Column x positions shared by the awardments, highscore and hints screens: left label
		/// column, name column and right-aligned column.
		/// </summary>
		const int LeftTextX = 256;
		const int NameTextX = 320;
		const int RightTextX = 704;

		/// <summary>
		/// x positions of the settings row: the label, then the two option words, whose colours
		/// show which option is active.
		/// </summary>
		const int SettingTextX = 328;
		const int SettingOnTextX = 488;
		const int SettingOffTextX = 588;

		/// <summary>
		/// Menu entries use SelectedColor at the cursor and DefaultColor elsewhere; UnselectedColor
		/// marks the inactive choice of a two-way setting.
		/// </summary>
		Color DefaultColor = Color.LightGreen;
		Color SelectedColor = Color.White;
		Color UnselectedColor = Color.Gray;

		Color TitleTextColor = Color.LightSalmon;
		Color SubtitleTextColor = Color.LightCoral;
		Color FooterTextColor = Color.LightSalmon;

		/// <summary>
		/// Level status colours on the level-choice screen; LockedColor also tints the number of a
		/// locked level when the cursor is not on it.
		/// </summary>
		Color UnlockedColor = new Color(255, 255, 115);
		Color LockedColor = new Color(255, 49, 115);
		Color CompleteColor = new Color(115, 255, 49);

		/// <summary>
		/// Shown as the loading percentage. The loader loop in LoadGameData and the PercentLoaded
		/// setter write it, and DrawLoadData reads it.
		/// </summary>
		int percentLoaded = 0;

		/// <summary>
		/// Spinner dots shown while loading. They are created only when the list is empty, so
		/// clearing the list makes the WaitForStorage step start the load again.
		/// </summary>
		List<Particle> particles = new List<Particle>();

		/// <summary>
		/// Kept across updates while the name dialog is open; null means no dialog is open, and the
		/// next ChooseName update opens one.
		/// </summary>
		TextInputDialog chooseNameDialog = null;
		/// <summary>
		/// Sub-step of the LoadData state. UpdateLoadData advances it, and LoadGameData sets it
		/// from the loader thread once storage work finishes.
		/// </summary>
		PreLoadState preloadState = PreLoadState.None;

		bool started = false;

		/// <summary>
		/// Prompt glyph strings placed in front of the footer hints; the constructor sets them.
		/// </summary>
		string actionText, backText;
		string recordsText;

		/// <summary>
		/// Pixel width of the widest loading text, measured once in Startup, so the loading line
		/// keeps a fixed left edge while the percentage changes width.
		/// </summary>
		int loadingTextWidth;

		GameMain game;

        /// <summary>
        /// Screens of the menu. Update and Draw each switch on the current value, and SwitchState
        /// runs the entry setup for a new one.
        /// </summary>
        public enum MenuState
        {
            PreLoad,
			LoadData,
			ChooseName,
            MenuScreen,
            PlayGameChooseSet,
            PlayGameChooseLevel,
            Awardments,
            Settings,
            Highscores,
			LevelHighscores,
			HintsAndTips,
            Credits,
            OtherGames,
            SignedOut,
        };

		MenuState prevMenuState, menuState, nextMenuState;

        /// <summary>
        /// Main-menu cursor entries. Move steps the cursor with ++ and --, so the declared order is
        /// the on-screen order.
        /// </summary>
        public enum MenuPosition
        {
            PlayGame,
            Awardments,
            Settings,
            HighScores,
            HintsAndTips,
			BuyFullGame,
            Credits,
            OtherGames,
            Quit
        }

		MenuPosition menuPosition;

		/// <summary>
		/// Direction whose key is being held. Move rejects other directions until the matching
		/// Check method sees every key for it released and sets this back to None.
		/// </summary>
		Direction keyHeld = Direction.None;
		/// <summary>
		/// Calls to Move left before the held direction repeats.
		/// </summary>
		int downTicks = 0;

		/// <summary>
		/// Set by Shutdown. From then on Update only waits for storage to go idle, and the
		/// background and logo fade with alphaFade.
		/// </summary>
		bool shuttingDown = false;

		/// <summary>
		/// setPosition indexes the mission list: 0 is the tutorial, and 1 to LevelSets.Count*3 pick
		/// a level set and difficulty. levelPosition is the zero-based level in the chosen set.
		/// </summary>
		int setPosition = 0, levelPosition = 0;
		/// <summary>
		/// Completed levels at the current difficulty; UpdateForLevelPosition recomputes it, and
		/// the locked-level message uses it.
		/// </summary>
		int levelsCompleted = 0;

		/// <summary>
		/// True while a purchase started from the level grid is under way; grid input is suspended
		/// until it clears.
		/// </summary>
		bool purchasing = false;

		/// <summary>
		/// statsTick counts down the updates before the next info page. statsDisplay has two uses:
		/// pages 1 to 3 on the level grid (medals, best entries, statistics) and tables 1 to 4 on
		/// the highscore screens (see RetrieveHighscoresFromDisplay).
		/// </summary>
		int statsTick = 0;
		int statsDisplay = 0;

		/// <summary>
		/// Current hint page, 0 to 9, and the page drawn underneath it in the crossfade.
		/// </summary>
		int hintScreen = 0, prevHintScreen = 0;

		/// <summary>
		/// Index of the first highscore row shown, kept a multiple of 5 because each page shows
		/// five rows. The two highlights are the row indexes of the player's new local and online
		/// entries, or -1 for none.
		/// </summary>
		int highscoreDisplayStart = 0;
		int highscoreHighlight = 0;
		int onlineHighscoreHighlight = 0;

		/// <summary>
		/// Settings cursor, cast to SettingState in UpdateSettings and DrawSettings.
		/// </summary>
		int settingPosition = 0;
		/// <summary>
		/// Pending save of player data. While it is not null, the settings screen shows progress or
		/// a storage prompt instead of the options; the save after a purchase reuses it.
		/// </summary>
		StorageManagerRequest saveSettingsRequest = null;
		/// <summary>
		/// Read by the WaitForStorageComplete step; cleared before each loader thread starts.
		/// </summary>
		public bool storageLoadFailure = false;

		/// <summary>
		/// Settings rows, in the same order as the settingPosition values.
		/// </summary>
		enum SettingState
		{
			HighscoresView,
			WipeRecords,
			UnlockGame
		};

		/// <summary>
		/// Fade phase that Update handles before any per-state update. Startup fades in and holds
		/// back input until alphaFade is 1; Shutdown fades out and then enters nextMenuState.
		/// </summary>
		enum MenuStateTransition
		{
			None,
			Shutdown,
			Startup
		};

		/// <summary>
		/// Sub-steps of LoadData in the order UpdateLoadData can pass through them: optional
		/// sign-in checks, then the storage load, then Complete, which hands over to PreLoad.
		/// </summary>
		enum PreLoadState
		{
			None,
			Controller,
			WaitForSignIn,
			WaitForSignInDialog,
			WaitForStorage,
			WaitForStorageComplete,
			WaitForStorageDialog,
			Complete
		};

		MenuStateTransition stateTransition = MenuStateTransition.None;

		/// <summary>
		/// Highscore tables for the shown difficulty, either for the whole game or for one level
		/// set, depending on which RetrieveHighscoreTableSet overload filled it.
		/// </summary>
		HighscoreTableSet highscoreSet = null;

		/// <summary>
		/// A highscoreLevel of -1 selects the overall table (table 0); any other value is the level
		/// index whose tables are shown.
		/// </summary>
		GameMain.Difficulty highscoreDifficulty = GameMain.Difficulty.Easy;
		int highscoreLevel = -1;
		/// <summary>
		/// Top local and online entries for the level under the cursor, or placeholder entries when
		/// a table is empty; UpdateForLevelPosition fills them.
		/// </summary>
		Highscore highscoreScore, highscoreTime;
		Highscore onlineHighscoreScore, onlineHighscoreTime;

		Texture2D titlescreen, gamecomplete, aqualogo, infernoad;

		/// <summary>
		/// Shared fade factor from 0 to 1, used as the alpha for most drawing.
		/// </summary>
		float alphaFade;

		/// <summary>
		/// Write-only hook that sets the loading percentage from outside; the loader loop in
		/// LoadGameData overwrites it while storage is busy.
		/// </summary>
		public int PercentLoaded
		{
			set
			{
				percentLoaded = value;
			}
		}

		/// <summary>
		/// Async handle for whichever Guide message box is open. The sign-in, storage and
		/// signed-out prompts all use it, and it goes back to null once the box is ended.
		/// </summary>
		IAsyncResult result = null;

		/// <summary>
		/// gamecompleteY is the screen y of the first credits line and moves up one pixel per
		/// update. gamecompleteendY is the y below the last line DrawCredits handled, used to
		/// restart the scroll.
		/// </summary>
		int gamecompleteY, gamecompleteendY;

		/// <summary>
		/// Lines of the credits file. Each non-empty line starts with a one-character marker that
		/// DrawCredits reads and strips.
		/// </summary>
		List<String> credits;

		/// <summary>
		/// Whether the credits follow a completed game; SetCreditsState chooses it.
		/// </summary>
		public enum CreditsState
		{
			NotComplete,
			Complete
		}

		/// <summary>
		/// Complete switches the credits background, plays the end tune, and ties the tune volume
		/// to the fade.
		/// </summary>
		CreditsState creditsState;

//-----------------------------------------------------------------------

		private void IncrementAlphaHelper()
		{
			// At the very start of a fade-in after end-of-game credits, the end tune that
			// DecrementAlphaHelper faded out is stopped and normal volume is restored before the
			// new screen appears.
			if (alphaFade == 0f)
			{
				if (prevMenuState == MenuState.Credits &&
					creditsState == CreditsState.Complete)
				{
					game.audioManager.StopOverrideTune();
					game.audioManager.SetTuneVolume(1f);
				}
			}
			// Clamped so the value lands exactly on 1f, whatever float rounding does over the
			// steps; Update tests it with == 1f to end the Startup phase.
			if (alphaFade < 1f)
			{
				alphaFade += AlphaFadeSpeed;
				if (alphaFade > 1f)
					alphaFade = 1f;
			}
		}

		/// <summary>
		/// Steps alphaFade toward 0, clamped so Update's == 0f test fires. During end-of-game
		/// credits the tune volume follows the fade, so the music dies out with the picture.
		/// </summary>
		private void DecrementAlphaHelper()
		{
			if (alphaFade > 0f)
			{
				alphaFade -= AlphaFadeSpeed;
				if (alphaFade < 0f)
					alphaFade = 0f;
				if (menuState == MenuState.Credits &&
					creditsState == CreditsState.Complete)
				{
					game.audioManager.SetTuneVolume(alphaFade);
				}
			}
		}

		/// <summary>
		/// SwitchState reads this when entering Credits to pick the tune, and DrawCredits reads it
		/// to pick the background, so set it before switching to Credits.
		/// </summary>
		public void SetCreditsState(CreditsState state)
		{
			creditsState = state;
		}

//-----------------------------------------------------------------------

        public MenuScreen(GameMain game)
        {
            this.game = game;
            // The menu starts in LoadData so the first updates run the loading sequence; alphaFade
            // starts at 1 so the loading screen is fully visible.
            menuState = MenuState.LoadData;
			creditsState = CreditsState.NotComplete;
            alphaFade = 1f;

            stateTransition = MenuStateTransition.None;

            setPosition = 0;

            // The two prompt glyphs are swapped according to the platform's button-meaning
            // setting, so the footer prompts follow it.
            if (game.buttonMeaning == GamePadButtonMeaning.CrossIsEnter)
            {
                actionText = "]";
                backText = "[";
            }
            else
            {
                actionText = "[";
                backText = "]";
            }

            // recordsText goes in front of the View records and Next table prompts.
            recordsText = "{";
        }

        /// <summary>
        /// Loads the backgrounds and logo and reads the whole credits file into memory. It must run
        /// before Draw, since the default background, logo and credits drawing use these.
        /// </summary>
        public void LoadContent()
        {
            titlescreen = game.Content.Load<Texture2D>("Graphics/titlescreen");
			gamecomplete = game.Content.Load<Texture2D>("Graphics/gamecomplete");
			aqualogo = game.Content.Load<Texture2D>("Graphics/aqualogo");

            credits = new List<string>();
            Stream creditsStream = TitleContainer.OpenStream("Content/credits.txt");
            StreamReader creditsStreamReader = new StreamReader(creditsStream);
            // Reads line by line until the end of the stream and keeps empty lines, which become
            // blank rows in the credits.
            while (!creditsStreamReader.EndOfStream)
                credits.Add(creditsStreamReader.ReadLine());
            creditsStreamReader.Close();
            creditsStream.Close();
        }

        /// <summary>
        /// Restarts the level-info cycle at page 1 with a full StatsDisplayTicks wait.
        /// </summary>
        private void ResetStatsTick()
        {
            statsDisplay = 1;
            statsTick = StatsDisplayTicks;
        }

        /// <summary>
        /// Called from Startup and when leaving the credits. When the setting allows it, or no
        /// player data exists, it jumps to the highscore table that holds the new entry, preferring
        /// the online one. Otherwise, or when there is no new entry, the pending score is cleared.
        /// </summary>
        private void GotoHighscores()
        {
            if (game.playerManager.Data == null ||
                game.playerManager.Data.gameoverHighscores == true)
            {
                // statsDisplay is set first, because entering Highscores opens the page of the
                // highlight in the table it names.
                if (onlineHighscoreHighlight >= 0)
                {
                    statsDisplay = 2;
                    SetMenuState(MenuState.Highscores);
                }
                else if (highscoreHighlight >= 0)
                {
                    statsDisplay = 1;
                    SetMenuState(MenuState.Highscores);
                }
            }

            // The score stays nonzero only when the table is shown, because the highscore screen
            // uses a nonzero score to keep the difficulty fixed and to return to the level grid.
            if (menuState != MenuState.Highscores)
            {
                game.gameEngine.Score = 0;
            }
        }

        /// <summary>
        /// Called when the menu takes control again. It resumes the tune unless the credits control
        /// the music, resets key repeat, enters the Startup fade, and records the last score in the
        /// highscore tables before possibly showing them.
        /// </summary>
        public void Startup()
        {
            if (menuState != MenuState.Credits)
                game.audioManager.ResumeTune();

            // A tutorial run is passed on with a score of 0.
            if (game.gameEngine.LevelSet == game.trainingLevelSet)
            {
                game.gameEngine.Score = 0;
            }

            // Measured with the widest percentage, so the loading line can be left-aligned at a
            // fixed x that centres the 100 percent text.
            loadingTextWidth = game.textRenderer.MeasureText("Loading... Please wait ( 100% )");

            downTicks = 0;

            ResetStatsTick();

            keyHeld = Direction.None;
            shuttingDown = false;

            stateTransition = MenuStateTransition.Startup;
            
            // highscoreDifficulty follows the game's last difficulty, so the table shown next
            // matches the game just played.
            highscoreDifficulty = game.gameEngine.Difficulty;	// might as well

            // Skipped when signed out. The out parameters give the new rows in the local and
            // online tables, and GotoHighscores reads them.
            if (menuState != MenuState.SignedOut)
            {
                game.highscoreManager.AddScore(highscoreDifficulty,
                    game.gameEngine.Score,
                    out highscoreHighlight,
                    out onlineHighscoreHighlight);
            }

            // The credits handle the return themselves: UpdateCredits calls GotoHighscores when
            // the player leaves them.
            if (menuState != MenuState.Credits)
            {
                GotoHighscores();
            }
        }

		/// <summary>
		/// Pauses the menu tune and sets shuttingDown; after that, Update only waits for storage
		/// work to finish before reporting ShutdownComplete.
		/// </summary>
		public void Shutdown()
		{
            game.audioManager.PauseTune();
			shuttingDown = true;
		}

		/// <summary>
		/// Lets the caller move the level cursor, but only while the level grid is showing; in
		/// other states the value is ignored.
		/// </summary>
		public void SetLevel(int level)
		{
			if (menuState == MenuState.PlayGameChooseLevel)
				levelPosition = level;
		}

        /// <summary>
        /// Points the highscore view at the page holding the new entry of the table that
        /// statsDisplay selects, or at the first page if there is none. Subtracting the remainder
        /// rounds down to a multiple of 5: a highlight at row 7 gives a start of 5, and row 12
        /// gives 10.
        /// </summary>
        private void SetDisplayStartFromHighscoreSettings()
        {
            List<Highscore> list = RetrieveHighscoresFromDisplay(highscoreLevel);

            highscoreDisplayStart = 0;
            if (statsDisplay == 1)
            {
                if (highscoreHighlight != -1)
                    highscoreDisplayStart = highscoreHighlight;
            }
            if (statsDisplay == 2)
            {
                if (onlineHighscoreHighlight != -1)
                    highscoreDisplayStart = onlineHighscoreHighlight;
            }
            highscoreDisplayStart -= (highscoreDisplayStart % 5);
        }

        /// <summary>
        /// Changes the screen: records the old state, sets alphaFade to 1, runs SwitchState's entry
        /// work at once and cancels any fade phase. SwitchState can refuse the change, so menuState
        /// may stay as it was.
        /// </summary>
        public void SetMenuState(MenuState state)
        {
			prevMenuState = menuState;
			nextMenuState = state;
			alphaFade = 1f;
            SwitchState(nextMenuState);
			stateTransition = MenuStateTransition.None;
        }

		/// <summary>
		/// Runs the entry setup of the requested state and sets menuState. Two guards can refuse
		/// the change first, and a state with no case throws.
		/// </summary>
		public void SwitchState(MenuState state)
		{
			// A sign-out is ignored while still loading or at the start screen.
			if ((state == MenuState.SignedOut) &&
				((menuState == MenuState.PreLoad) || (menuState == MenuState.LoadData)))
				return;

			// Once signed out, only PreLoad is accepted, so only UpdateSignedOut's return to the
			// start screen can leave the signed-out prompt.
			if ((menuState == MenuState.SignedOut) && (state != MenuState.PreLoad))
				return;

			switch (state)
			{
			case MenuState.PreLoad:
				menuState = MenuState.PreLoad;
				break;
			case MenuState.LoadData:
				menuState = MenuState.LoadData;
				break;
			case MenuState.ChooseName:
				menuState = MenuState.ChooseName;
				break;
			case MenuState.MenuScreen:
				menuState = MenuState.MenuScreen;
				break;
            case MenuState.PlayGameChooseSet:
                menuState = MenuState.PlayGameChooseSet;
                break;
            case MenuState.PlayGameChooseLevel:
		        // The grid's highscore summary comes from the selected level set and difficulty.
		        // UpdateForLevelPosition reads it, so the set must be fetched first, and
		        // levelPosition must already be a valid index.
		        highscoreDifficulty = game.gameEngine.Difficulty;
                highscoreSet = game.highscoreManager.RetrieveHighscoreTableSet(game.gameEngine.LevelSet,
                    highscoreDifficulty);
                UpdateForLevelPosition();

                ResetStatsTick();
                menuState = MenuState.PlayGameChooseLevel;
                break;
            case MenuState.Awardments:
                menuState = MenuState.Awardments;
                break;
            case MenuState.Settings:
                // The cursor goes to the first row and any old save request is dropped, so the
                // screen opens on the options rather than a save message.
                settingPosition = 0;
                saveSettingsRequest = null;
                menuState = MenuState.Settings;
                break;
            case MenuState.Highscores:
                // Overall tables for the chosen difficulty. highscoreLevel -1 selects table 0, and
                // the start row moves to the new entry's page.
                highscoreSet = game.highscoreManager.RetrieveHighscoreTableSet(highscoreDifficulty);

                highscoreLevel = -1;

                highscoreDisplayStart = 0;
                SetDisplayStartFromHighscoreSettings();

                menuState = MenuState.Highscores;
                break;
			case MenuState.LevelHighscores:
				// Level tables always open on local scores, at the first row, for the level under
				// the grid cursor.
				statsDisplay = 1;
				highscoreDifficulty = game.gameEngine.Difficulty;
                highscoreSet = game.highscoreManager.RetrieveHighscoreTableSet(game.gameEngine.LevelSet, highscoreDifficulty);

				highscoreLevel = levelPosition;

                highscoreDisplayStart = 0;

				menuState = MenuState.LevelHighscores;
				break;
			case MenuState.HintsAndTips:
				hintScreen = 0;
				prevHintScreen = 0;
				menuState = MenuState.HintsAndTips;
				break;
            case MenuState.Credits:
                // The player's completion state is refreshed before the credits show.
                game.playerManager.UpdateCompleteState();
                menuState = MenuState.Credits;
                // After a completed game the normal tune is paused and the end tune plays instead;
                // otherwise the normal tune carries on.
                if (creditsState == CreditsState.Complete)
                {
                    game.audioManager.PauseTune();
                    game.audioManager.PlayOverrideTune(AudioManager.Tune.EndMusic);
                }
                else
                {
                    game.audioManager.ResumeTune();
                }
                // Both scroll values start at the screen bottom, so the first credits line rises
                // in from below and the loop test in UpdateCredits does not fire at once.
                gamecompleteY = GameMain.BackBufferHeight;
				gamecompleteendY = GameMain.BackBufferHeight;
                break;
            case MenuState.OtherGames:
                menuState = MenuState.OtherGames;
                break;
			case MenuState.SignedOut:
				menuState = MenuState.SignedOut;
				break;
			default:
				throw new Exception("Unhandled state transition");
			}
		}

		/// <summary>
		/// Caches the top entry of the four tables for the level under the cursor. An empty table
		/// gives a nameless placeholder with the default score or time. It then counts completed
		/// levels at the current difficulty. Needs highscoreSet for the current level set and a
		/// levelPosition inside the set.
		/// </summary>
		private void UpdateForLevelPosition()
		{
			if (highscoreSet.tables[levelPosition].scoreHighscores.Count > 0)
				highscoreScore = highscoreSet.tables[levelPosition].scoreHighscores[0];
			else
			{
				highscoreScore = new Highscore();
				highscoreScore.name = null;
				highscoreScore.score = GameMain.DefaultScore;
			}

			if (highscoreSet.tables[levelPosition].timeHighscores.Count > 0)
				highscoreTime = highscoreSet.tables[levelPosition].timeHighscores[0];
			else
			{
				highscoreTime = new Highscore();
				highscoreTime.name = null;
				highscoreTime.time = GameMain.DefaultTime;
			}

			if (highscoreSet.tables[levelPosition].scoreOnlineHighscores.Count > 0)
				onlineHighscoreScore = highscoreSet.tables[levelPosition].scoreOnlineHighscores[0];
			else
			{
				onlineHighscoreScore = new Highscore();
				onlineHighscoreScore.name = null;
				onlineHighscoreScore.score = GameMain.DefaultScore;
			}

			if (highscoreSet.tables[levelPosition].timeOnlineHighscores.Count > 0)
				onlineHighscoreTime = highscoreSet.tables[levelPosition].timeOnlineHighscores[0];
			else
			{
				onlineHighscoreTime = new Highscore();
				onlineHighscoreTime.name = null;
				onlineHighscoreTime.time = GameMain.DefaultTime;
			}

            PlayerManager.PlayerLevelSet  levelSet = game.playerManager.GetPlayerSetFromLevelSet(game.gameEngine.LevelSet);
			levelsCompleted = 0;
			for (int i = 0;i < game.gameEngine.LevelSet.Length;i++)
				if (levelSet.difficulties[(int)game.gameEngine.Difficulty].levels[i].state ==
                    PlayerManager.PlayerLevelState.Complete)
					levelsCompleted++;
		}

		/// <summary>
		/// Maps statsDisplay to a table of the given level: 1 local scores, 2 online scores, 3
		/// local times, 4 online times; any other value returns null. A level index of -1 reads
		/// table 0, the overall table.
		/// </summary>
		private List<Highscore> RetrieveHighscoresFromDisplay(int levelIndex)
		{
			List<Highscore> list = null;
			if (levelIndex == -1)
				levelIndex = 0;

			switch (statsDisplay)
			{
				case 1:
					list = highscoreSet.tables[levelIndex].scoreHighscores;
					break;
				case 2:
					list = highscoreSet.tables[levelIndex].scoreOnlineHighscores;
					break;
				case 3:
					list = highscoreSet.tables[levelIndex].timeHighscores;
					break;
				case 4:
					list = highscoreSet.tables[levelIndex].timeOnlineHighscores;
					break;
			}
			return list;
		}

        /// <summary>
        /// Applies one direction to the active screen after key-repeat filtering. A new press acts
        /// at once and sets the 30-call delay. While the same key stays down, each call counts down
        /// and acts only at zero, then resets the count to 8; holding Down moves on the 1st, 31st
        /// and 39th calls and every 8th after. Another direction pressed while one is held is
        /// dropped.
        /// </summary>
        private void Move(Direction direction)
        {
            if (keyHeld == direction)
            {
                downTicks--;
                if (downTicks == 0)
                    downTicks = KeyRepeatTicks;
                else
                    return;
            }
            else if (keyHeld == Direction.None)
            {
                downTicks = KeyFirstTicks;
                keyHeld = direction;
            }
            else
                return;

			// Up and Down step the main-menu cursor, hop over BuyFullGame outside trial mode, and
			// wrap between PlayGame and Credits, so the entries after Credits are not reached
			// here. Outside trial mode, Up from Credits lands on BuyFullGame and is moved on to
			// HintsAndTips.
			if (menuState == MenuState.MenuScreen)
			{
				switch (direction)
				{
					case Direction.Up:
						menuPosition--;
                        if ((menuPosition == MenuPosition.BuyFullGame) && (!GameMain.IsTrialMode))
                            menuPosition--;
						if (menuPosition < 0)
							menuPosition = MenuPosition.Credits;
						break;
					case Direction.Down:
						menuPosition++;
                        if ((menuPosition == MenuPosition.BuyFullGame) && (!GameMain.IsTrialMode))
                            menuPosition++;
						if (menuPosition > MenuPosition.Credits)
							menuPosition = MenuPosition.PlayGame;
						break;
				}
			}

            // The mission list wraps between 0 and LevelSets.Count*3: with two level sets, Up from
            // 0 goes to 6 and Down from 6 returns to 0.
            if (menuState == MenuState.PlayGameChooseSet)
            {
                switch (direction)
                {
                    case Direction.Up:
                        setPosition--;
                        if (setPosition < 0)
                            setPosition = game.LevelSets.Count * 3;
                        break;
                    case Direction.Down:
                        setPosition++;
                        if (setPosition == game.LevelSets.Count * 3 + 1)
                            setPosition = 0;
                        break;
					case Direction.Left:
					case Direction.Right:
						break;
                }
            }

			// The level grid is five columns wide. Left and Right move by one, Up and Down by a
			// row of five, and going past either end wraps by the set length: with 30 levels, Up
			// from index 2 gives -3, then 27, and Down from 27 gives 32, then 2.
			if (menuState == MenuState.PlayGameChooseLevel)
			{
				switch (direction)
				{
					case Direction.Left:
					case Direction.Up:
						if (direction == Direction.Left)
							levelPosition--;
						else
							levelPosition -= 5;
						if (levelPosition < 0)
						{
							levelPosition += game.gameEngine.LevelSet.Length;
							if (levelPosition >= game.gameEngine.LevelSet.Length)
								levelPosition = game.gameEngine.LevelSet.Length - 1;
						}
						break;
					case Direction.Down:
					case Direction.Right:
						if (direction == Direction.Right)
							levelPosition++;
						else
							levelPosition += 5;
						if (levelPosition >= game.gameEngine.LevelSet.Length)
						{
							levelPosition -= game.gameEngine.LevelSet.Length;
							if (levelPosition < 0)
								levelPosition = 0;
						}
						break;
				}

				// Each cursor move restarts the info pages at page 1 and refreshes the cached
				// records for the new level.
				ResetStatsTick();
				UpdateForLevelPosition();
			}

			// Highscore pages scroll five rows at a time, clamped at the top and at the page
			// holding the last row. With 12 entries, Down from 10 gives 15, which becomes 11 and
			// rounds down to 10. With an empty list it becomes -1, and -1 minus (-1 % 5) is 0.
			if (menuState == MenuState.Highscores || menuState == MenuState.LevelHighscores)
			{
				List<Highscore> list = null;
				
				list = RetrieveHighscoresFromDisplay(highscoreLevel);

	            switch (direction)
	            {
	                case Direction.Up:
	                    highscoreDisplayStart -= 5;
	                    if (highscoreDisplayStart < 0)
	                        highscoreDisplayStart = 0;
	                    break;
	                case Direction.Down:
	                    highscoreDisplayStart += 5;
	                    if (highscoreDisplayStart >= list.Count)
	                    {
	                        highscoreDisplayStart = (list.Count - 1);
	                        highscoreDisplayStart -= (highscoreDisplayStart % 5);
	                    }
	                    break;
					case Direction.Left:
					case Direction.Right:
						break;
	            }
			}

			// max is the highest settings row index; with it at 0, both directions wrap back to
			// the one row.
			if (menuState == MenuState.Settings)
			{
                int max = 0;

				switch (direction)
                {
                    case Direction.Up:
                        settingPosition--;
                        if (settingPosition < 0)
							settingPosition = max;
                        break;
                    case Direction.Down:
                        settingPosition++;
						if (settingPosition > max)
							settingPosition = 0;
                        break;
					case Direction.Left:
					case Direction.Right:
						break;
                }
			}

			// Any direction turns the hint page and wraps over the ten pages. It also sets
			// alphaFade to 1 and keeps the old page for the crossfade in DrawHintsAndTips.
			if (menuState == MenuState.HintsAndTips)
			{
                switch (direction)
                {
                    case Direction.Left:
                    case Direction.Up:
						prevHintScreen = hintScreen;
						alphaFade = 1f;
                        hintScreen--;
                        if (hintScreen == -1)
                            hintScreen = 9;
                        break;
                    case Direction.Down:
                    case Direction.Right:
						prevHintScreen = hintScreen;
						alphaFade = 1f;
                        hintScreen++;
                        if (hintScreen == 10)
                            hintScreen = 0;
                        break;
                }
			}
        }
		
		/// <summary>
		/// Passes Up to Move while any of its keys or the stick is down, and clears the held
		/// direction only when all of them are up. Down, Left and Right below follow the same
		/// pattern with their own keys.
		/// </summary>
		private void CheckUp()
		{
			if (game.inputManager.IsKeyDown(Keys.OemTilde) ||
				game.inputManager.IsKeyDown(Keys.Up) ||
				game.inputManager.IsButtonDown(Buttons.LeftThumbstickUp))
            {
                Move(Direction.Up);
            }
            // Move never sets keyHeld back to None; without this reset keyHeld would stay set, and
            // Move would reject every other direction.
            if (game.inputManager.IsKeyUp(Keys.OemTilde) &&
				game.inputManager.IsKeyUp(Keys.Up) &&
				game.inputManager.IsButtonUp(Buttons.LeftThumbstickUp))
            {
                if (keyHeld == Direction.Up)
                    keyHeld = Direction.None;
            }
		}
		
		private void CheckDown()
		{
			if (game.inputManager.IsKeyDown(Keys.OemQuestion) ||
				game.inputManager.IsKeyDown(Keys.Down) ||
				game.inputManager.IsButtonDown(Buttons.LeftThumbstickDown))
			{
				Move(Direction.Down);
			}
			if (game.inputManager.IsKeyUp(Keys.OemQuestion) &&
				game.inputManager.IsKeyUp(Keys.Down) &&
				game.inputManager.IsButtonUp(Buttons.LeftThumbstickDown))
			{
				if (keyHeld == Direction.Down)
					keyHeld = Direction.None;
			}
		}
		
		private void CheckLeft()
		{
			if (game.inputManager.IsKeyDown(Keys.Z) ||
				game.inputManager.IsKeyDown(Keys.Left) ||
				game.inputManager.IsButtonDown(Buttons.LeftThumbstickLeft))
			{
				Move(Direction.Left);
			}
			if (game.inputManager.IsKeyUp(Keys.Z) &&
				game.inputManager.IsKeyUp(Keys.Left) &&
				game.inputManager.IsButtonUp(Buttons.LeftThumbstickLeft))
			{
				if (keyHeld == Direction.Left)
					keyHeld = Direction.None;
			}
		}
		
		private void CheckRight()
		{
			if (game.inputManager.IsKeyDown(Keys.X) ||
				game.inputManager.IsKeyDown(Keys.Right) ||
				game.inputManager.IsButtonDown(Buttons.LeftThumbstickRight))
			{
				Move(Direction.Right);
			}
			if (game.inputManager.IsKeyUp(Keys.X) &&
				game.inputManager.IsKeyUp(Keys.Right) &&
				game.inputManager.IsButtonUp(Buttons.LeftThumbstickRight))
			{
				if (keyHeld == Direction.Right)
					keyHeld = Direction.None;
			}
		}

        /// <summary>
        /// Start-screen wait. Polls the keyboard and all four pads directly, then hands over to
        /// name entry or the main menu and stores the pressing controller in game.PlayerIndex.
        /// </summary>
        private void UpdatePreLoad(GameTime gameTime)
        {
            // check for controller 1 pressing start to enable

			GamePadState[] padStates = new GamePadState[4];
			padStates[0] = GamePad.GetState(PlayerIndex.One);
			padStates[1] = GamePad.GetState(PlayerIndex.Two);
			padStates[2] = GamePad.GetState(PlayerIndex.Three);
			padStates[3] = GamePad.GetState(PlayerIndex.Four);

			// Enter on a keyboard turns on keyboard control and goes to the main menu as player
			// one, unless a pad press in the same update overrides it below.
			if (Keyboard.GetState().IsKeyDown(Keys.Enter))
			{
				game.UseKeyboard = true;
                preloadState = PreLoadState.None;
                SetMenuState(MenuState.MenuScreen);
				game.PlayerIndex = PlayerIndex.One;
			}

			// All four pads are checked in the same update. If several press at once, later ones
			// overwrite the state change and game.PlayerIndex, so the highest-numbered pad wins.
			for (int i = 0;i < 4;i++)
			{
            // The pad's confirm button depends on buttonMeaning: A when circle confirms, B when
            // cross confirms. Start and X are accepted as well.
            if ((game.buttonMeaning == GamePadButtonMeaning.CircleIsEnter && padStates[i].IsButtonDown(Buttons.A)) ||
                (game.buttonMeaning == GamePadButtonMeaning.CrossIsEnter && padStates[i].IsButtonDown(Buttons.B)) ||
				(padStates[i].IsButtonDown(Buttons.Start)) ||
				(padStates[i].IsButtonDown(Buttons.X)))
            {
				// X always opens name entry, so the stored name can be changed; any press also
				// opens it when no name is stored.
				if ((game.playerManager.Data.name == null) ||
					(padStates[i].IsButtonDown(Buttons.X)))
				{
	                // then change to ready
	                SetMenuState(MenuState.ChooseName);
				}
				else
				{
					preloadState = PreLoadState.None;
	                SetMenuState(MenuState.MenuScreen);
				}

				// also take note of which controller was used to start this
				switch (i)
				{
					case 0: game.PlayerIndex = PlayerIndex.One; break;
					case 1: game.PlayerIndex = PlayerIndex.Two; break;
					case 2: game.PlayerIndex = PlayerIndex.Three; break;
					case 3: game.PlayerIndex = PlayerIndex.Four; break;
					default: throw new Exception("Unknown player index");
				}
            }}
        }

		/// <summary>
		/// True when a signed-in gamer is on the controller stored in game.PlayerIndex.
		/// </summary>
		private bool IsCurrentPlayerSignedIn()
		{
			foreach (SignedInGamer gamer in Gamer.SignedInGamers)
			{
				if (gamer.PlayerIndex == game.PlayerIndex)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Runs on the background thread that UpdateLoadData starts. It queues loading of maps,
		/// per-difficulty statistics and highscore tables for every level set, tutorial statistics,
		/// player data and the overall tables, then blocks until the storage manager is idle. Only
		/// then does it move preloadState on, so the main thread stays in WaitForStorage until this
		/// point.
		/// </summary>
		private void LoadGameData()
		{
			game.LoadMapData();
			foreach (LevelSet set in game.LevelSets)
			{
				set.LoadLevelStatistics(GameMain.Difficulty.Easy);
				set.LoadLevelStatistics(GameMain.Difficulty.Normal);
				set.LoadLevelStatistics(GameMain.Difficulty.Hard);

				game.highscoreManager.LoadHighscoreTable(set, GameMain.Difficulty.Easy);
				game.highscoreManager.LoadHighscoreTable(set, GameMain.Difficulty.Normal);
				game.highscoreManager.LoadHighscoreTable(set, GameMain.Difficulty.Hard);
			}

			game.trainingLevelSet.LoadLevelStatistics(GameMain.Difficulty.Easy);

			game.playerManager.LoadPlayerData();
			game.highscoreManager.LoadHighscoreTable(GameMain.Difficulty.Easy);
			game.highscoreManager.LoadHighscoreTable(GameMain.Difficulty.Normal);
			game.highscoreManager.LoadHighscoreTable(GameMain.Difficulty.Hard);

			// Progress is estimated from the storage manager's queue: each pending item counts as
			// 8 percent, so 5 pending shows 60 percent. The thread sleeps 100 ms between checks.
			while (game.storageManager.IsBusy)
			{
				percentLoaded = (100 - (game.storageManager.Count * 8));		// out of a possible 12 storage managers used at four steps each
				System.Threading.Thread.Sleep(TimeSpan.FromMilliseconds(100));
			}
			
			preloadState = PreLoadState.WaitForStorageComplete;
		}
		
		/// <summary>
		/// Advances the loading sub-state by one step per update. None goes straight to the storage
		/// load, and the sign-in steps run only when entered through Controller. A storage failure
		/// leads to a prompt and a retry; success ends in Complete, which moves to the start
		/// screen.
		/// </summary>
		private void UpdateLoadData(GameTime gameTime)
		{
			bool signedIn = false;
			List<String> options;
			int? buttonIndex;

			switch (preloadState)
			{
				case PreLoadState.None:
					preloadState = PreLoadState.WaitForStorage;
					break;
				case PreLoadState.Controller:

					// go to sign in mode (if not signed in)

					signedIn = IsCurrentPlayerSignedIn();
					// If the controller's player is already signed in, the load starts; otherwise
					// the system sign-in panel opens and the next step waits for it to close.
					if (signedIn == true)
					{
						preloadState = PreLoadState.WaitForStorage;
					}
					else
					{
						preloadState = PreLoadState.WaitForSignIn;
						Guide.ShowSignIn(1, false);
					}
					break;

				case PreLoadState.WaitForSignIn:

					// check if signed in now
					
					if (!Guide.IsVisible)
					{
						// Checked only once the Guide has closed. Not signed in, or signed in
						// without an online gamertag outside trial mode, brings up a two-choice
						// warning.
						signedIn = IsCurrentPlayerSignedIn();
						if (!signedIn)
						{
							options = new List<String>();
							options.Add("Sign in this controller");
							options.Add("Continue anyway");

							result = Guide.BeginShowMessageBox(
								game.PlayerIndex,
								"Aqualibrium",
								"This controller is not currently signed in. A signed in Gold profile is required in order to be involved in online highscores.", 
								options,
								0,
								MessageBoxIcon.Warning,
								null,
								null);

							preloadState = PreLoadState.WaitForSignInDialog;
						}
						else if (GameMain.IsTrialMode)
						{
							preloadState = PreLoadState.WaitForStorage;
						}
						else if (game.GetOnlineGamertag() == null)
						{
							options = new List<String>();
							options.Add("Sign into a different account");
							options.Add("Continue anyway");

							result = Guide.BeginShowMessageBox(
								game.PlayerIndex,
								"Aqualibrium",
								"This controller is not signed in to a Gold profile. A Gold profile is required in order to be involved in online highscores.", 
								options,
								0,
								MessageBoxIcon.Warning,
								null,
								null);

							preloadState = PreLoadState.WaitForSignInDialog;
						}
						else
						{
							preloadState = PreLoadState.WaitForStorage;
						}
					}

					break;

				case PreLoadState.WaitForSignInDialog:

					// wait for the sign in button
					// if chosen, sign in

					if (result != null && result.IsCompleted == true && !Guide.IsVisible)
					{
					    buttonIndex = Guide.EndShowMessageBox(result);
					    result = null;

					    // HasValue is checked because a dismissed box returns no button. Only an
					    // explicit first choice reopens sign-in; anything else goes on to storage.
					    if (buttonIndex.GetValueOrDefault() == 0 && buttonIndex.HasValue)
					    {
							preloadState = PreLoadState.WaitForSignIn;
							Guide.ShowSignIn(1, false);
					    }
						else
						{
							preloadState = PreLoadState.WaitForStorage;
						}
					}
					break;

				// The first WaitForStorage update builds the spinner and starts the loader thread;
				// later updates only animate the spinner until LoadGameData changes preloadState.
				case PreLoadState.WaitForStorage:
					// load level data
					if (particles.Count == 0)
					{
                        // The spinner sits 24 px left of the loading text. The four black dots are
                        // drawn 2 px left and 2 px lower as a shadow, and each colour has dots a
                        // quarter turn apart.
                        int x = (GameMain.BackBufferWidth - loadingTextWidth) / 2 - 24, y = 282;
                        int rx = x - 2, ry = y + 2;

                        particles.Add(new IndicatorParticle(game, rx, ry, 0, 12, Particle.Type.LargeDot, Color.Black));
                        particles.Add(new IndicatorParticle(game, rx, ry, Math.PI / 2.0, 12, Particle.Type.LargeDot, Color.Black));
                        particles.Add(new IndicatorParticle(game, rx, ry, Math.PI, 12, Particle.Type.LargeDot, Color.Black));
                        particles.Add(new IndicatorParticle(game, rx, ry, Math.PI * 3.0 / 2.0, 12, Particle.Type.LargeDot, Color.Black));
                        particles.Add(new IndicatorParticle(game, x, y, 0, 12, Particle.Type.LargeDot, Color.LightGreen));
                        particles.Add(new IndicatorParticle(game, x, y, Math.PI / 2.0, 12, Particle.Type.LargeDot, Color.LightGreen));
                        particles.Add(new IndicatorParticle(game, x, y, Math.PI, 12, Particle.Type.LargeDot, Color.LightGreen));
                        particles.Add(new IndicatorParticle(game, x, y, Math.PI * 3.0 / 2.0, 12, Particle.Type.LargeDot, Color.LightGreen));

						// Cleared before the thread starts, so a failure from an earlier attempt
						// does not bring the prompt back.
						storageLoadFailure = false;
						System.Threading.Thread thread = new System.Threading.Thread(LoadGameData);
						thread.Start();
					}
					else
					{
						foreach (Particle particle in particles)
						{
							particle.Update(gameTime);
						}
					}

					break;

				case PreLoadState.WaitForStorageComplete:
					// The storage-device prompt has a single choice, so its answer is not
					// inspected.
					if (storageLoadFailure == true)
					{
						options = new List<String>();
						options.Add("Select a storage device");

						result = Guide.BeginShowMessageBox(
							game.PlayerIndex,
							"Aqualibrium",
							"A storage device must be selected to save your game progress.", 
							options,
							0,
							MessageBoxIcon.Warning,
							null,
							null);

						preloadState = PreLoadState.WaitForStorageDialog;
					}
					else if (!game.storageManager.IsBusy)
					{
						preloadState = PreLoadState.Complete;
					}
					break;

				case PreLoadState.WaitForStorageDialog:
					if (result != null && result.IsCompleted == true && !Guide.IsVisible)
					{
						buttonIndex = Guide.EndShowMessageBox(result);
						result = null;

						// Storage is re-enabled before the retry, so the next load attempt can use
						// it again.
						game.storageManager.Enable();
						// An empty spinner makes WaitForStorage start the loader thread again.
						particles.Clear();
						preloadState = PreLoadState.WaitForStorage;
					}
					break;
					
				// Waits for storage to settle, puts the main-menu cursor on Play Game, and moves
				// to the start screen.
				case PreLoadState.Complete:
					if (!game.storageManager.IsBusy)
					{
						// finished
						menuPosition = MenuPosition.PlayGame;
						SetMenuState(MenuState.PreLoad);
					}
						
                    break;
			}
		}

		/// <summary>
		/// Opens the platform text dialog on the first update with "Player" as the default text,
		/// then polls it each update. On OK, a non-empty name is stored, an empty one becomes null,
		/// and player data is saved; any other result keeps the old name. The dialog is disposed
		/// and cleared so the next visit opens a new one.
		/// </summary>
		private void UpdateChooseName(GameTime gameTime)
		{
			if (chooseNameDialog == null)
			{
				chooseNameDialog = new TextInputDialog();
				chooseNameDialog.Mode = TextInputMode.Alphabet;
				chooseNameDialog.Text = "Player";
	            chooseNameDialog.Open();
			}
			else if (chooseNameDialog.State == CommonDialogState.Finished)
			{
				Console.WriteLine("Result is " + chooseNameDialog.Result);
				if (chooseNameDialog.Result == CommonDialogResult.OK)
				{
					string name = chooseNameDialog.Text;
					Console.WriteLine("Got name '" + name + "'");
					if (name.Length > 0)
					{
                        game.playerManager.Data.name = chooseNameDialog.Text;
					}
					else
					{
                        game.playerManager.Data.name = null;
					}

                    game.playerManager.SavePlayerData();
				}
				chooseNameDialog.Dispose();
				chooseNameDialog = null;
				// SwitchState is called directly, so prevMenuState and alphaFade keep their
				// current values.
				SwitchState(MenuState.MenuScreen);
			}
        }

		/// <summary>
		/// Main-menu input is taken only when no purchase is running, and, if the game has
		/// components, only while the Guide is hidden.
		/// </summary>
		private void UpdateMenuScreen(GameTime gameTime)
		{
			if (!game.purchaseManager.InProgress && 
				(game.Components.Count == 0 || !Guide.IsVisible))
			{
                // Reaching this means the cursor is on the buy entry after the game stopped being
                // a trial, so UpdateBuyFullGame saves player data and moves the cursor back.
                if (menuPosition == MenuPosition.BuyFullGame &&
                    !GameMain.IsTrialMode)
				{
					UpdateBuyFullGame(gameTime);
				}

				CheckUp();
				CheckDown();
	
				if (game.inputManager.IsKeyPressed(Keys.Enter) ||
					game.inputManager.IsEnterButtonPressed())
				{
					switch (menuPosition)
					{
						case MenuPosition.PlayGame:
							SetMenuState(MenuState.PlayGameChooseSet);
							break;
						case MenuPosition.Awardments:
							SetMenuState(MenuState.Awardments);
							break;
						case MenuPosition.Settings:
							SetMenuState(MenuState.Settings);
							break;
						// The highscore view always opens on the overall local table for Easy,
						// with nothing highlighted.
						case MenuPosition.HighScores:
							highscoreDifficulty = GameMain.Difficulty.Easy;
							statsDisplay = 1;
							highscoreHighlight = -1;
							onlineHighscoreHighlight = -1;
							SetMenuState(MenuState.Highscores);
							break;
						case MenuPosition.HintsAndTips:
							SetMenuState(MenuState.HintsAndTips);
							break;
						case MenuPosition.Credits:
							SetMenuState(MenuState.Credits);
							break;
                        case MenuPosition.BuyFullGame:
                            game.purchaseManager.StartPurchase();
                            break;
                        case MenuPosition.OtherGames:
                            SetMenuState(MenuState.OtherGames);
                            break;
						// Pending highscore tables are saved before the game state is set to exit.
						case MenuPosition.Quit:
							game.highscoreManager.SavePendingHighscoreTables();
							game.gameState.SetState(GameState.Exit);
							break;
					}
				}
			}
		}
		
		/// <summary>
		/// Mission choice. Slot 0 starts the tutorial at once, on Easy from level 0; other slots
		/// pick a level set and difficulty and open the level grid. With index = setPosition - 1,
		/// index / 3 is the set and index % 3 the difficulty, so setPosition 5 gives index 4: set
		/// 1, Normal.
		/// </summary>
		private void UpdatePlayGameChooseSet(GameTime gameTime)
		{
			CheckUp();
			CheckDown();

            if (game.inputManager.IsBackButtonPressed() ||
                game.inputManager.IsKeyPressed(Keys.Escape))
            {
                SetMenuState(MenuState.MenuScreen);
            }

			if (game.inputManager.IsEnterButtonPressed() ||
				game.inputManager.IsKeyPressed(Keys.Enter))
            {
                if (setPosition == 0)
                {
                    game.gameEngine.LevelSet = game.trainingLevelSet;
                    game.gameEngine.Difficulty = GameMain.Difficulty.Easy;

                    game.gameEngine.StartLevel = 0;
                    game.gameEngine.Level = 0;
                    game.gameEngine.Score = 0;

                    game.gameState.SetState(GameState.GameEngine);
                }
                else
                {
                    int index = setPosition - 1;

                    game.gameEngine.LevelSet = game.LevelSets[index / 3];
                    if (index % 3 == 0)
                        game.gameEngine.Difficulty = GameMain.Difficulty.Easy;
                    else if (index % 3 == 1)
                        game.gameEngine.Difficulty = GameMain.Difficulty.Normal;
                    else
                        game.gameEngine.Difficulty = GameMain.Difficulty.Hard;

                    // The grid opens on the first level; SwitchState needs a valid levelPosition
                    // before it reads the tables.
                    levelPosition = 0;

                    SetMenuState(MenuState.PlayGameChooseLevel);
				}
            }
		}

		/// <summary>
		/// Level grid. Arrows move the cursor, the info page changes every StatsDisplayTicks
		/// updates, Enter plays an unlocked level, Tab or X opens its tables, and Back returns to
		/// mission choice. In trial mode, levels from index 5 start a purchase instead, and input
		/// waits until it finishes.
		/// </summary>
		private void UpdatePlayGameChooseLevel(GameTime gameTime)
		{
			bool done = false;

			if (purchasing == false)
			{
				CheckUp();
				CheckDown();
				CheckLeft();
				CheckRight();

				// Pages cycle 1, 2, 3, 1, staying StatsDisplayTicks updates on each.
				if (statsTick > 0)
				{
					statsTick--;
				}
				else
				{
					if (statsDisplay == 3)
						statsDisplay = 1;
					else
						statsDisplay++;

					statsTick = StatsDisplayTicks;
				}

	            if (game.inputManager.IsBackButtonPressed() ||
	                game.inputManager.IsKeyPressed(Keys.Escape))
				{
	                SetMenuState(MenuState.PlayGameChooseSet);
				}
	
				if (game.inputManager.IsEnterButtonPressed() ||
					game.inputManager.IsKeyPressed(Keys.Enter))
				{
                    PlayerManager.PlayerLevelSet levelSet = game.playerManager.GetPlayerSetFromLevelSet(game.gameEngine.LevelSet);
					// Locked levels ignore Enter; the state comes from the player's record for the
					// current set and difficulty.
					if (levelSet.difficulties[(int)game.gameEngine.Difficulty].levels[levelPosition].state != PlayerManager.PlayerLevelState.Locked)
					{
						if (levelPosition >= 5 && GameMain.IsTrialMode)
						{
							purchasing = true;
							game.purchaseManager.StartPurchase();
						}
						else
						{
							done = true;
						}
					}
				}

				// The level tables open for the current cursor level, which SwitchState copies
				// into highscoreLevel.
				if (game.inputManager.IsButtonPressed(Buttons.X) ||
					game.inputManager.IsKeyPressed(Keys.Tab))
				{
					SetMenuState(MenuState.LevelHighscores);
				}
			}

			// Once the Guide has closed, a purchase that left trial mode starts the level. A
			// purchase that ended without that just clears the flag, so the grid takes input
			// again.
			if (purchasing == true)
			{
				if (game.Components.Count == 0 || !Guide.IsVisible)
				{
					if (GameMain.IsTrialMode == false)
					{
						purchasing = false;
						done = true;
					}

					if (game.purchaseManager.InProgress == false)
					{
						purchasing = false;
					}
				}
			}

			// StartLevel and Level both take the cursor index, and the score starts at 0 before
			// the game engine takes over.
			if (done)
			{
				game.gameEngine.StartLevel = levelPosition;
				game.gameEngine.Level = levelPosition;
                game.gameEngine.Score = 0;
				game.gameState.SetState(GameState.GameEngine);
			}
		}

		/// <summary>
		/// Any confirm or back input returns to the main menu.
		/// </summary>
		private void UpdateAwardments(GameTime gameTime)
		{
			if (game.inputManager.IsEnterButtonPressed() ||
				game.inputManager.IsBackButtonPressed() ||
				game.inputManager.IsKeyPressed(Keys.Enter) ||
				game.inputManager.IsKeyPressed(Keys.Escape))
			{
				SetMenuState(MenuState.MenuScreen);
			}
		}
		
		/// <summary>
		/// While a save is pending, save handling replaces the settings input. With no storage
		/// device, Enter re-enables storage and starts a new save; on success the main menu
		/// returns.
		/// </summary>
		private void UpdateSettings(GameTime gameTime)
		{
			if (saveSettingsRequest != null)
			{
				if (saveSettingsRequest.Progress == StorageManagerRequest.RequestProgress.NoStorageDevice)
				{
					if (game.inputManager.IsEnterButtonPressed() ||
						game.inputManager.IsKeyPressed(Keys.Enter))
					{
						game.storageManager.Enable();
						saveSettingsRequest = game.playerManager.SavePlayerData();
					}
				}
				else
				{
					if (saveSettingsRequest.Progress == StorageManagerRequest.RequestProgress.Success)
					{
						saveSettingsRequest = null;
						SetMenuState(MenuState.MenuScreen);
					}
				}
			}
			else
			{
				CheckUp();
				CheckDown();

	            // Back does not leave directly: it starts the save, and the pending-save branch
	            // above moves to the main menu when the save succeeds.
	            if (game.inputManager.IsBackButtonPressed() ||
	                game.inputManager.IsKeyPressed(Keys.Escape))
	            {
					saveSettingsRequest = game.playerManager.SavePlayerData();
	            }

				if (game.inputManager.IsEnterButtonPressed() ||
					game.inputManager.IsKeyPressed(Keys.Enter))
				{
					// Only HighscoresView has an action: Enter flips whether the highscore table
					// follows a game.
					switch ((SettingState)settingPosition)
					{
						case SettingState.HighscoresView:
							game.playerManager.Data.gameoverHighscores = !game.playerManager.Data.gameoverHighscores;
							break;
					}
				}
			}
		}
		
		/// <summary>
		/// Overall highscore screen: Up and Down page the list, Tab or X changes table, and Enter
		/// or Back leaves.
		/// </summary>
		private void UpdateHighscores(GameTime gameTime)
		{
			CheckUp();
			CheckDown();

			if (game.inputManager.IsButtonPressed(Buttons.X) ||
				game.inputManager.IsKeyPressed(Keys.Tab))
			{
				int lastStatsDisplay = statsDisplay;
				GameMain.Difficulty lastDifficulty = highscoreDifficulty;

				// From local, Tab goes to online when the full game has an online gamertag.
				// Otherwise it returns to local and, when no game score is pending, moves to the
				// next difficulty (Easy, Normal, Hard, then Easy again) and fetches its tables. A
				// pending score keeps the difficulty of the game just played.
				if (statsDisplay == 1 && !GameMain.IsTrialMode && game.GetOnlineGamertag() != null)
				{
					statsDisplay = 2;
				}
				else
				{
					statsDisplay = 1;

	                if (game.gameEngine.Score == 0)
					{
						switch (highscoreDifficulty)
						{
							case GameMain.Difficulty.Easy:
								highscoreDifficulty = GameMain.Difficulty.Normal;
								break;
							case GameMain.Difficulty.Normal:
								highscoreDifficulty = GameMain.Difficulty.Hard;
								break;
							case GameMain.Difficulty.Hard:
								highscoreDifficulty = GameMain.Difficulty.Easy;
								break;
						}

                        highscoreSet = game.highscoreManager.RetrieveHighscoreTableSet(highscoreDifficulty);
					}
				}

				// The start row is recomputed only when the table changed, so an unchanged table
				// keeps its scroll position.
				if (lastStatsDisplay != statsDisplay || lastDifficulty != highscoreDifficulty)
				{
					SetDisplayStartFromHighscoreSettings();
				}
			}

			if (game.inputManager.IsEnterButtonPressed() ||
				game.inputManager.IsKeyPressed(Keys.Enter) ||
	            game.inputManager.IsBackButtonPressed() ||
	            game.inputManager.IsKeyPressed(Keys.Escape))
			{
				// A pending score means the view came from a finished game, so the score and
				// highlight are cleared and the level grid is shown; otherwise the main menu
				// returns.
				if (game.gameEngine.Score != 0)
				{
					game.gameEngine.Score = 0;
					highscoreHighlight = -1;
					SetMenuState(MenuState.PlayGameChooseLevel);
				}
				else
				{
					SetMenuState(MenuState.MenuScreen);
				}
			}
		}
		
		/// <summary>
		/// Tab or X steps through the four level tables and skips the online ones without online
		/// access. With access the order is 1, 2, 3, 4, 1; without it, 1, 3, 1, because 2 and 4 are
		/// stepped over and 5 wraps to 1. Enter or Back returns to the level grid.
		/// </summary>
		private void UpdateLevelHighscores(GameTime gameTime)
		{
			CheckUp();
			CheckDown();

			if (game.inputManager.IsButtonPressed(Buttons.X) ||
				game.inputManager.IsKeyPressed(Keys.Tab))
			{
				int lastStatsDisplay = statsDisplay;
				GameMain.Difficulty lastDifficulty = highscoreDifficulty;

				statsDisplay++;
				
				if ((statsDisplay % 2) == 0 &&
					(GameMain.IsTrialMode || game.GetOnlineGamertag() == null))
				{
					statsDisplay++;
				}
				
				if (statsDisplay == 5)
				{
					statsDisplay = 1;
				}
			}

			if (game.inputManager.IsEnterButtonPressed() ||
				game.inputManager.IsKeyPressed(Keys.Enter) ||
	            game.inputManager.IsBackButtonPressed() ||
	            game.inputManager.IsKeyPressed(Keys.Escape))
			{
				SetMenuState(MenuState.PlayGameChooseLevel);
			}
		}

		/// <summary>
		/// Any direction or Enter turns the hint page, and Enter only goes forward. Back returns to
		/// the main menu.
		/// </summary>
		private void UpdateHintsAndTips(GameTime gameTime)
		{
			CheckLeft();
			CheckRight();
			CheckUp();
			CheckDown();

            if (game.inputManager.IsBackButtonPressed() ||
                game.inputManager.IsKeyPressed(Keys.Escape))
            {
                SetMenuState(MenuState.MenuScreen);
            }

		    if (game.inputManager.IsEnterButtonPressed() ||
		        game.inputManager.IsKeyPressed(Keys.Enter))
		    {
				prevHintScreen = hintScreen;
				alphaFade = 1f;
				hintScreen++;
		        if (hintScreen == 10)
		            hintScreen = 0;
		    }
			prevHintScreen = hintScreen;
		}

        /// <summary>
        /// Confirm or Back stops the end tune and resumes the normal one. It then returns to the
        /// level grid if a game score is pending, or to the main menu otherwise, and GotoHighscores
        /// may then switch to the highscore table.
        /// </summary>
        private void UpdateCredits(GameTime gameTime)
        {
			if (game.inputManager.IsEnterButtonPressed() ||
				game.inputManager.IsBackButtonPressed() ||
				game.inputManager.IsKeyPressed(Keys.Enter) ||
				game.inputManager.IsKeyPressed(Keys.Escape))
			{
				game.audioManager.StopOverrideTune();
				game.audioManager.ResumeTune();
				if (game.gameEngine.Score == 0)
					SetMenuState(MenuState.MenuScreen);
				else
					SetMenuState(MenuState.PlayGameChooseLevel);
				GotoHighscores();
			}

			// Scroll loop: once the last drawn line has passed above -38, the whole list is off
			// screen and restarts from the bottom; otherwise everything moves up one pixel per
			// update.
			if (gamecompleteendY < -38)
				gamecompleteY = GameMain.BackBufferHeight;
			else
				gamecompleteY -= 1;
        }

		/// <summary>
		/// Runs while the main-menu cursor rests on the buy entry after the game left trial mode.
		/// It starts a save of player data, or, if a request already exists, handles a missing
		/// device or a successful save. It then puts the cursor on Play Game, because the buy entry
		/// is hidden outside trial mode.
		/// </summary>
		private void UpdateBuyFullGame(GameTime gameTime)
		{
			if (!game.purchaseManager.InProgress)
			{
				if (!GameMain.IsTrialMode)
				{
					if (saveSettingsRequest != null)
					{
						if (saveSettingsRequest.Progress == StorageManagerRequest.RequestProgress.NoStorageDevice)
						{
							if (game.inputManager.IsEnterButtonPressed() ||
								game.inputManager.IsKeyPressed(Keys.Enter))
							{
								game.storageManager.Enable();
								saveSettingsRequest = game.playerManager.SavePlayerData();
							}
						}
						else
						{
							if (saveSettingsRequest.Progress == StorageManagerRequest.RequestProgress.Success)
							{
								saveSettingsRequest = null;
								SetMenuState(MenuState.MenuScreen);
							}
						}
					}
					else
					{
						saveSettingsRequest = game.playerManager.SavePlayerData();
					}
                    menuPosition = MenuPosition.PlayGame;
                }
			}
		}

		/// <summary>
		/// Any confirm or back input returns to the main menu.
		/// </summary>
		private void UpdateOtherGames(GameTime gameTime)
		{
			if (game.inputManager.IsEnterButtonPressed() ||
				game.inputManager.IsBackButtonPressed() ||
				game.inputManager.IsKeyPressed(Keys.Enter) ||
				game.inputManager.IsKeyPressed(Keys.Escape))
			{
				SetMenuState(MenuState.MenuScreen);
			}
		}

		/// <summary>
		/// Opens a one-button warning that the profile changed, only when no Guide UI is showing.
		/// Once it is answered, returns to the start screen and resets the loading sub-state and
		/// the storage manager.
		/// </summary>
		private void UpdateSignedOut(GameTime gameTime)
		{
			if (result == null && Guide.IsVisible == false)
			{
				List<String> options = new List<String>();
				options.Add("OK");

				result = Guide.BeginShowMessageBox(
					"Aqualibrium",
					"The profile that was playing has changed or been signed out. Returning to the start screen.", 
					options,
					0,
					MessageBoxIcon.Warning,
					null,
					null);
			}
			else
			{
				if (result != null)
				{
					if (result.IsCompleted == true)
					{
						Guide.EndShowMessageBox(result);
						result = null;

						// PreLoad is the one state SwitchState accepts out of SignedOut.
						SetMenuState(MenuState.PreLoad);
						preloadState = PreLoadState.None;
				        game.storageManager.Reset();
					}
				}
			}
		}

		/// <summary>
		/// Per-update entry point. During shutdown only the storage check runs. Otherwise an active
		/// fade phase takes the whole update, and the current state's update runs only when no fade
		/// is active, so input is ignored while fading.
		/// </summary>
		public void Update(GameTime gameTime)
        {
			if (shuttingDown)
			{
				if (!game.storageManager.IsBusy)
					game.gameState.ShutdownComplete();
			}
			else
			{
				// Fade-in: one step per update, handing control back to the state updates once
				// alphaFade is exactly 1.
				if (stateTransition == MenuStateTransition.Startup)
				{
					IncrementAlphaHelper();
					if (alphaFade == 1f)
						stateTransition = MenuStateTransition.None;
				}
				else if (stateTransition == MenuStateTransition.Shutdown)
				{
					// When the fade-out reaches 0, the pending state is entered in the same update
					// and the following updates fade it in.
					DecrementAlphaHelper();
					if (alphaFade == 0f)
					{
						stateTransition = MenuStateTransition.Startup;
	                    SwitchState(nextMenuState);
					}
				}
				else
				{
					switch (menuState)
					{
						case MenuState.PreLoad:
							UpdatePreLoad(gameTime);
							break;
						case MenuState.LoadData:
							UpdateLoadData(gameTime);
							break;
						case MenuState.ChooseName:
							UpdateChooseName(gameTime);
							break;
						case MenuState.MenuScreen:
							UpdateMenuScreen(gameTime);
							break;
						case MenuState.PlayGameChooseSet:
							UpdatePlayGameChooseSet(gameTime);
							break;
						case MenuState.PlayGameChooseLevel:
							UpdatePlayGameChooseLevel(gameTime);
							break;
						case MenuState.Awardments:
							UpdateAwardments(gameTime);
							break;
						case MenuState.Settings:
							UpdateSettings(gameTime);
							break;
						case MenuState.Highscores:
							UpdateHighscores(gameTime);
							break;
						case MenuState.LevelHighscores:
							UpdateLevelHighscores(gameTime);
							break;
						case MenuState.HintsAndTips:
							UpdateHintsAndTips(gameTime);
							break;
						case MenuState.Credits:
							UpdateCredits(gameTime);
							break;
                        case MenuState.OtherGames:
                            UpdateOtherGames(gameTime);
                            break;
						case MenuState.SignedOut:
							UpdateSignedOut(gameTime);
							break;
					}
				}
			}
        }
        
        private void DrawPreLoad(GameTime gameTime)
        {
            SpriteBatch spriteBatch = game.spriteBatch;

            DrawDefaultBackground(gameTime);
			DrawDefaultTitle(gameTime);
            DrawCopyright(gameTime);

			spriteBatch.Begin();

			if (game.playerManager.Data.name != null)
			{
				game.textRenderer.DrawText(Color.LightGreen, 480, 272, "Press Start to play as " + game.playerManager.Data.name, TextRenderer.Alignment.Centre, alphaFade);
				game.textRenderer.DrawText(Color.LightGreen, 480, 312, "or { to change name", TextRenderer.Alignment.Centre, alphaFade);
			}
			else
			{
            	game.textRenderer.DrawText(Color.LightGreen, 480, 272, "Press Start to choose a name", TextRenderer.Alignment.Centre, alphaFade);
			}

            spriteBatch.End();
        }

        /// <summary>
        /// Loading screen: spinner particles and the progress line, whose left edge is fixed at the
        /// x that centres the 100 percent text.
        /// </summary>
        private void DrawLoadData(GameTime gameTime)
        {
            SpriteBatch spriteBatch = game.spriteBatch;

            DrawDefaultBackground(gameTime);
			DrawDefaultTitle(gameTime);
            DrawCopyright(gameTime);

			spriteBatch.Begin();

			foreach (Particle p in particles)
				p.Draw(gameTime, spriteBatch, 0, 0);

            // The percentage is added as an integer, so the text gains a digit at 10 and at 100
            // percent; the fixed left edge stops the line from jumping when that happens.
            game.textRenderer.DrawText(Color.LightGreen, (GameMain.BackBufferWidth - loadingTextWidth) / 2, 272, "Loading... Please wait ( " + percentLoaded + "% )", TextRenderer.Alignment.Left, alphaFade);

            spriteBatch.End();
        }

		/// <summary>
		/// Only the backdrop layers are drawn while the text dialog is open.
		/// </summary>
		private void DrawChooseName(GameTime gameTime)
		{
			SpriteBatch spriteBatch = game.spriteBatch;
	
			DrawDefaultBackground(gameTime);
			DrawDefaultTitle(gameTime);
			DrawCopyright(gameTime);
		}

        /// <summary>
        /// Main-menu entries sit 40 px apart from y 120. The buy entry and its row appear only in
        /// trial mode, so outside it Credits moves up one row.
        /// </summary>
        private void DrawMenuScreen(GameTime gameTime)
        {
            SpriteBatch spriteBatch = game.spriteBatch;

            DrawDefaultBackground(gameTime);
            DrawDefaultTitle(gameTime);
			DrawCopyright(gameTime);

            spriteBatch.Begin();

            int x = 432, y = 120;

			// Each entry is white under the cursor and green elsewhere, all at x 432.
			game.textRenderer.DrawText(menuPosition == MenuPosition.PlayGame ? SelectedColor : DefaultColor, x, y, "Play Game", alphaFade);

			y += 40;
			game.textRenderer.DrawText(menuPosition == MenuPosition.Awardments ? SelectedColor : DefaultColor, x, y, "Awardments", alphaFade);

            y += 40;
			game.textRenderer.DrawText(menuPosition == MenuPosition.Settings ? SelectedColor : DefaultColor, x, y, "Settings", alphaFade);

			y += 40;
			game.textRenderer.DrawText(menuPosition == MenuPosition.HighScores ? SelectedColor : DefaultColor, x, y, "High Scores", alphaFade);

			y += 40;
			game.textRenderer.DrawText(menuPosition == MenuPosition.HintsAndTips ? SelectedColor : DefaultColor, x, y, "Hints and Tips", alphaFade);

			y += 40;
            if (GameMain.IsTrialMode)
            {
				game.textRenderer.DrawText(menuPosition == MenuPosition.BuyFullGame ? SelectedColor : DefaultColor, x, y, "Buy Full Game", alphaFade);
    			y += 40;
            }

			game.textRenderer.DrawText(menuPosition == MenuPosition.Credits ? SelectedColor : DefaultColor, x, y, "Credits", alphaFade);

			y += 40;

            spriteBatch.End();
        }

		/// <summary>
		/// Mission list with the tutorial in slot 0 and three rows per level set, matching
		/// setPosition, followed by a description of the selected choice.
		/// </summary>
		private void DrawPlayGameChooseSet(GameTime gameTime)
		{
            SpriteBatch spriteBatch = game.spriteBatch;
			int slot = 0;

			DrawDefaultBackground(gameTime);
            DrawDefaultTitle(gameTime);
			
			spriteBatch.Begin();

			game.textRenderer.DrawText(FooterTextColor, 320, FooterTextY, actionText + " Choose mission", TextRenderer.Alignment.Centre, alphaFade);
			game.textRenderer.DrawText(FooterTextColor, 640, FooterTextY, backText + " Go back", TextRenderer.Alignment.Centre, alphaFade);

            int x = 432;
            int y = 160;

			game.textRenderer.DrawText(TitleTextColor, 480, TitleTextY, "Choose Mission", TextRenderer.Alignment.Centre, alphaFade);
			y += 40;
			game.textRenderer.DrawText(setPosition == slot ? SelectedColor : DefaultColor, x, y, "Tutorial", alphaFade);
			slot++;
			y += 40;

			foreach (LevelSet set in game.LevelSets)
			{
				game.textRenderer.DrawText(setPosition == slot ? SelectedColor : DefaultColor, x, y, set.Name + " (Easy)", alphaFade);
				slot++;
				y += 40;
				game.textRenderer.DrawText(setPosition == slot ? SelectedColor : DefaultColor, x, y, set.Name + " (Normal)", alphaFade);
				slot++;
				y += 40;
				game.textRenderer.DrawText(setPosition == slot ? SelectedColor : DefaultColor, x, y, set.Name + " (Hard)", alphaFade);
				slot++;
				y += 40;
			}

			y += 40;
			string line1 = null, line2 = null;

			// Slot 0 describes the tutorial. For other slots, (setPosition - 1) % 3 selects the
			// Easy, Normal or Hard text, so slot 4 shows the Easy text.
			if (setPosition == 0)
			{
				line1 = "Learn the basics of how to play the game";
			}
			else
			{
				switch ((setPosition - 1) % 3)
				{
					case 0:
						line1 = "Easy mode gives you a protective suit, the time";
						line2 = "remaining will reduce if you take damage";
						break;
					case 1:
						line1 = "Normal mode will kill you instantly if you take damage";
						break;
					case 2:
						line1 = "Hard mode reduces the amount of time available,";
						line2 = "and the guns and nasties are more active";
						break;
				}
			}

			game.textRenderer.DrawText(SubtitleTextColor, 480, y, line1, TextRenderer.Alignment.Centre, alphaFade);
			y += 40;
			game.textRenderer.DrawText(SubtitleTextColor, 480, y, line2, TextRenderer.Alignment.Centre, alphaFade);

			spriteBatch.End();
		}

		/// <summary>
		/// Level grid on the left and details for the cursor level on the right. Icons are laid out
		/// five per row, 50 px across and 46 px down from (192, TitleTextY); index 7 lands in row
		/// 1, column 2, at x 292, y 166.
		/// </summary>
		private void DrawPlayGameChooseLevel(GameTime gameTime)
		{
            SpriteBatch spriteBatch = game.spriteBatch;

			int x = 192, y = TitleTextY;

			PlayerManager.PlayerLevelSet levelSet = game.playerManager.GetPlayerSetFromLevelSet(game.gameEngine.LevelSet);

			DrawDefaultBackground(gameTime);
            DrawDefaultTitle(gameTime);
			
			spriteBatch.Begin();

			// Black frame behind the grid, faded with the screen.
			game.boxRenderer.DrawThinBox(Color.Black * alphaFade, x - 10, y - 10 - 2, 272, 390, alphaFade);

            Rectangle rect;
			int type;
			int i;
			for (i = 0; i < game.gameEngine.LevelSet.Length; i++)
			{
				// Icon type 0, 1 or 2 for locked, unlocked or complete, combined with the medals
				// earned for score and time.
				switch (levelSet.difficulties[(int)game.gameEngine.Difficulty].levels[i].state)
				{
					case PlayerManager.PlayerLevelState.Locked:
						type = 0;
						break;
					case PlayerManager.PlayerLevelState.Unlocked:
						type = 1;
						break;
					case PlayerManager.PlayerLevelState.Complete:
						type = 2;
						break;
					default:
						throw new Exception("Unexpected state");
				}

				PlayerManager.PlayerLevel playerLevel = levelSet.difficulties[(int)game.gameEngine.Difficulty].levels[i];

				Award scoreAward = game.GetAwardFromScore(i, playerLevel.score);
				Award timeAward = game.GetAwardFromTime(i, playerLevel.time);

				Texture2D texture = game.tileManager.GetLevelIconTexture(type, scoreAward, timeAward, out rect);

				spriteBatch.Draw(texture, new Vector2(x, y), rect, Color.White * alphaFade);

				Color color;
				if (levelPosition == i)
				{
					color = this.SelectedColor;
				}
				else
				{
					if (levelSet.difficulties[(int)game.gameEngine.Difficulty].levels[i].state == PlayerManager.PlayerLevelState.Locked)
					{
						color = this.LockedColor;
					}
					else
					{
						color = this.DefaultColor;
					}
				}

				// Level numbers are one-based with three digits, so index 0 shows 001.
				game.textRenderer.DrawText(color, x + 6, y + 4, (i + 1).ToString("000"), alphaFade);

				x += 50;
				if (i % 5 == 4)
				{
					x = 192;
					y += 46;
				}
			}

			game.textRenderer.DrawText(FooterTextColor, 720, FooterTextY, backText + " Go back", TextRenderer.Alignment.Centre, alphaFade);
			game.textRenderer.DrawText(FooterTextColor, 480, FooterTextY, recordsText + " View records", TextRenderer.Alignment.Centre, alphaFade);
			
			// Shows a play prompt for open levels and a purchase prompt for trial levels from
			// index 5; otherwise shows how many more completions unlock the level.
			if (levelSet.difficulties[(int)game.gameEngine.Difficulty].levels[levelPosition].state !=
                PlayerManager.PlayerLevelState.Locked)
			{
				if (levelPosition >= 5 && GameMain.IsTrialMode)
					game.textRenderer.DrawText(FooterTextColor, 240, FooterTextY, actionText + " Purchase game", TextRenderer.Alignment.Centre, alphaFade);
				else
					game.textRenderer.DrawText(FooterTextColor, 240, FooterTextY, actionText + " Play level", TextRenderer.Alignment.Centre, alphaFade);
			}
			else
			{
				// For example, the level at index 9 with 3 levels completed gives 9 - 3 - 4 = 2
				// more.
				int remaining = levelPosition - levelsCompleted - 4;
				if (remaining == 1)
					game.textRenderer.DrawText(FooterTextColor, 240, FooterTextY, "Complete 1 more level to unlock", TextRenderer.Alignment.Centre, alphaFade);
				else
					game.textRenderer.DrawText(FooterTextColor, 240, FooterTextY, "Complete " + remaining + " more levels to unlock", TextRenderer.Alignment.Centre, alphaFade);
			}

			// second column: info

			x = 480;
			int x2 = 700;
			int x3 = 760;
			y = 108;

			// The statistics and the player's record are both indexed by the current difficulty
			// and the cursor level.
			LevelStatistics statistics = game.gameEngine.LevelSet.Statistics[(int)game.gameEngine.Difficulty][levelPosition];
			PlayerManager.PlayerLevel level = levelSet.difficulties[(int)game.gameEngine.Difficulty].levels[levelPosition];

			// Level xxx and Page x of 3
			game.textRenderer.DrawText(TitleTextColor, x, y, "Level " + (levelPosition + 1).ToString("000"), alphaFade);

			game.textRenderer.DrawText(TitleTextColor, x2, y, "Page " + statsDisplay + " of 3", alphaFade);

			y += 80;

			game.textRenderer.DrawText(Color.LightGreen, x, y, "Status", alphaFade);
			switch (level.state)
			{
				case PlayerManager.PlayerLevelState.Unlocked:
					game.textRenderer.DrawText(UnlockedColor, x2, y, "Unlocked", alphaFade);
					break;
				case PlayerManager.PlayerLevelState.Locked:
					game.textRenderer.DrawText(LockedColor, x2, y, "Locked", alphaFade);
					break;
				case PlayerManager.PlayerLevelState.Complete:
					game.textRenderer.DrawText(CompleteColor, x2, y, "Complete", alphaFade);
					break;
			}

			y += 40;

			AqualibriumLevelData.LevelAwards awards = game.gameEngine.LevelSet.GetAwards(game.gameEngine.Difficulty, levelPosition);

			// The medals earned by the player's own best score and time set the colours of those
			// two values.
			Award scoreAwardAchieved = game.GetAwardFromScore(levelPosition, level.score);
			Award timeAwardAchieved = game.GetAwardFromTime(levelPosition, level.time);

			Color scoreColor = game.GetColorFromAward(scoreAwardAchieved);
			Color timeColor = game.GetColorFromAward(timeAwardAchieved);

			// your highest score and your fastest time

			game.textRenderer.DrawText(Color.LightGreen, x, y, "Your highest score", alphaFade);
			game.textRenderer.DrawText(scoreColor, x2, y, level.score.ToString(), alphaFade);

			y += 40;

			game.textRenderer.DrawText(Color.LightGreen, x, y, "Your fastest time", alphaFade);
			game.textRenderer.DrawText(timeColor, x2, y, level.time.ToString("00.00"), alphaFade);

			y += 40;

			// Page 1 shows the medal thresholds, page 2 the best local records (and online ones
			// with online access), and page 3 the attempt statistics.
			switch (statsDisplay)
			{
				case 1:
					y += 40;

					x2 = 600;
					x3 = 700;

					game.textRenderer.DrawText(Color.LightGreen, x2, y, "Medal times", alphaFade);
					game.textRenderer.DrawText(Color.LightGreen, x3, y, "Medal scores", alphaFade);

					y += 40;

					game.textRenderer.DrawText(game.GoldColor, x, y, "Gold", alphaFade);
					// The award arrays are indexed with 3 for gold, 2 for silver and 1 for bronze.
					game.textRenderer.DrawText(game.GoldColor, x2, y, awards.times[3].ToString("00.00"), alphaFade);
					game.textRenderer.DrawText(game.GoldColor, x3, y, awards.scores[3].ToString(), alphaFade);

					y += 40;

					game.textRenderer.DrawText(game.SilverColor, x, y, "Silver", alphaFade);
					game.textRenderer.DrawText(game.SilverColor, x2, y, awards.times[2].ToString("00.00"), alphaFade);
					game.textRenderer.DrawText(game.SilverColor, x3, y, awards.scores[2].ToString(), alphaFade);

					y += 40;

					game.textRenderer.DrawText(game.BronzeColor, x, y, "Bronze", alphaFade);
					game.textRenderer.DrawText(game.BronzeColor, x2, y, awards.times[1].ToString("00.00"), alphaFade);
					game.textRenderer.DrawText(game.BronzeColor, x3, y, awards.scores[1].ToString(), alphaFade);

					y += 40;

					break;

				case 2:
					y += 40;

					x2 = 640;
					x3 = 700;

					game.textRenderer.DrawText(Color.LightGreen, x, y, "Local highest score", alphaFade);
					game.textRenderer.DrawText(Color.White, x2, y, highscoreScore.score.ToString(), alphaFade);
					game.textRenderer.DrawText(Color.LightSkyBlue, x3, y, highscoreScore.name, alphaFade);

					y += 40;

					game.textRenderer.DrawText(Color.LightGreen, x, y, "Local fastest time", alphaFade);
					game.textRenderer.DrawText(Color.White, x2, y, highscoreTime.time.ToString("00.00"), alphaFade);
					game.textRenderer.DrawText(Color.LightSkyBlue, x3, y, highscoreTime.name, alphaFade);

					y += 40;

					if (!GameMain.IsTrialMode && game.GetOnlineGamertag() != null)
					{
						game.textRenderer.DrawText(Color.LightGreen, x, y, "Online highest score", alphaFade);
						game.textRenderer.DrawText(Color.White, x2, y, onlineHighscoreScore.score.ToString(), alphaFade);
						game.textRenderer.DrawText(Color.LightSkyBlue, x3, y, onlineHighscoreScore.name, alphaFade);

						y += 40;

						game.textRenderer.DrawText(Color.LightGreen, x, y, "Online fastest time", alphaFade);
						game.textRenderer.DrawText(Color.White, x2, y, onlineHighscoreTime.time.ToString("00.00"), alphaFade);
						game.textRenderer.DrawText(Color.LightSkyBlue, x3, y, onlineHighscoreTime.name, alphaFade);

						y += 40;
					}

					break;
				
				case 3:
					y += 40;

					game.textRenderer.DrawText(Color.LightGreen, x, y, "Number of times attempted", alphaFade);
					game.textRenderer.DrawText(Color.White, x2, y, statistics.attempts.ToString(), alphaFade);

					y += 40;

					game.textRenderer.DrawText(Color.LightGreen, x, y, "Number of times completed", alphaFade);
					game.textRenderer.DrawText(Color.White, x2, y, statistics.success.ToString(), alphaFade);

					y += 40;

					game.textRenderer.DrawText(Color.LightGreen, x, y, "Success percentage", alphaFade);
					// Integer percentage rounded down: 7 successes in 9 attempts shows 77, and
					// zero attempts shows 0 instead of dividing by zero.
					if (statistics.attempts != 0)
						game.textRenderer.DrawText(Color.White, x2, y, ((statistics.success * 100) / statistics.attempts).ToString(), alphaFade);
					else
						game.textRenderer.DrawText(Color.White, x2, y, "0", alphaFade);

					y += 40;

					break;
			}

			spriteBatch.End();
		}

		/// <summary>
		/// Right-aligned status: green Unlocked when true, red Locked otherwise.
		/// </summary>
		private void WriteStatus(int x, int y, bool status)
		{
			if (status == true)
				game.textRenderer.DrawText(Color.LightGreen, x, y, "Unlocked", TextRenderer.Alignment.Right, alphaFade);
			else
				game.textRenderer.DrawText(Color.Red, x, y, "Locked", TextRenderer.Alignment.Right, alphaFade);
		}

		/// <summary>
		/// Progress form: shows number/total in red until number reaches total, then green
		/// Unlocked; 12 of 40 shows 12/40.
		/// </summary>
		private void WriteStatus(int x, int y, int number, int total)
		{
			if (number >= total)
				game.textRenderer.DrawText(Color.LightGreen, x, y, "Unlocked", TextRenderer.Alignment.Right, alphaFade);
			else
				game.textRenderer.DrawText(Color.Red, x, y, number + "/" + total, TextRenderer.Alignment.Right, alphaFade);
		}

        /// <summary>
        /// Awardments list, with each condition on the left and its status right-aligned at
        /// RightTextX, one row every 40 px.
        /// </summary>
        private void DrawAwardments(GameTime gameTime)
        {
            SpriteBatch spriteBatch = game.spriteBatch;

            DrawDefaultBackground(gameTime);
            DrawDefaultTitle(gameTime);

            spriteBatch.Begin();
            
			game.textRenderer.DrawText(FooterTextColor, 480, FooterTextY, actionText + "/" + backText + " Go back", TextRenderer.Alignment.Centre, alphaFade);

			int x = LeftTextX;
			int x2 = RightTextX;
         	int y = TitleTextY;

			game.textRenderer.DrawText(Color.LightGreen, x, y, "Complete the first level on any difficulty", alphaFade);
			WriteStatus(x2, y, game.playerManager.Data.completeFirstLevel.unlocked);
			y += 40;

			game.textRenderer.DrawText(Color.LightGreen, x, y, "Complete the first 5 levels in one go", alphaFade);
			WriteStatus(x2, y, game.playerManager.Data.completeFirstFiveLevels.unlocked);
			y += 40;

			game.textRenderer.DrawText(Color.LightGreen, x, y, "Complete level 12 without using the gun", alphaFade);
			WriteStatus(x2, y, game.playerManager.Data.completeLevel12NoGun.unlocked);
			y += 40;

			game.textRenderer.DrawText(Color.LightGreen, x, y, "Complete the game on any difficulty", alphaFade);
			WriteStatus(x2, y, game.playerManager.Data.completeGame.unlocked);
			y += 40;

			game.textRenderer.DrawText(Color.LightGreen, x, y, "Get 40 gold medals", alphaFade);
			WriteStatus(x2, y, game.playerManager.Data.fortyGoldMedals.number, GameMain.NumberOfInitialGoldMedals);
			y += 40;

			game.textRenderer.DrawText(Color.LightGreen, x, y, "Complete the game on all difficulties", alphaFade);
			WriteStatus(x2, y, game.playerManager.Data.completeGameAllDifficulties.unlocked);
			y += 40;

			game.textRenderer.DrawText(Color.LightGreen, x, y, "Kill " + GameMain.NumberOfAliensToKill + " aliens", alphaFade);
			WriteStatus(x2, y, game.playerManager.Data.killLotsAliens.number, GameMain.NumberOfAliensToKill);
			y += 40;

			game.textRenderer.DrawText(Color.LightGreen, x, y, "Collect " + GameMain.NumberOfDropletsToCollect + " droplets", alphaFade);
			WriteStatus(x2, y, game.playerManager.Data.collectLotsDroplets.number, GameMain.NumberOfDropletsToCollect);
			y += 40;

			game.textRenderer.DrawText(Color.LightGreen, x, y, "Get all gold medals", alphaFade);
			WriteStatus(x2, y, game.playerManager.Data.allGoldMedals.number, GameMain.NumberOfAllGoldMedals);

            spriteBatch.End();
        }
        
        /// <summary>
        /// While a save is pending, or during a fade-out, a save message or storage prompt replaces
        /// the options. Otherwise the setting row shows both choices with the active one
        /// highlighted, plus help text for the selected row.
        /// </summary>
        private void DrawSettings(GameTime gameTime)
        {
            SpriteBatch spriteBatch = game.spriteBatch;

            DrawDefaultBackground(gameTime);
            DrawDefaultTitle(gameTime);

            spriteBatch.Begin();

			int y = TitleTextY;
            
			game.textRenderer.DrawText(TitleTextColor, 480, y, "Settings", TextRenderer.Alignment.Centre, alphaFade);

			// Also covers a fade-out, so the options are not drawn again while the screen is
			// leaving after a save.
			if (saveSettingsRequest != null || stateTransition == MenuStateTransition.Shutdown)
			{
				if (saveSettingsRequest != null && saveSettingsRequest.Progress == StorageManagerRequest.RequestProgress.NoStorageDevice)
				{
					game.textRenderer.DrawText(DefaultColor, 480, 232, "The previously selected storage device is unavailable.", TextRenderer.Alignment.Centre, alphaFade);
					game.textRenderer.DrawText(DefaultColor, 480, 272, "Please ensure it is connected correctly.", TextRenderer.Alignment.Centre, alphaFade);
					game.textRenderer.DrawText(FooterTextColor, 480, FooterTextY, actionText + " Reselect device", TextRenderer.Alignment.Centre, alphaFade);
				}
				else
				{
	            	game.textRenderer.DrawText(DefaultColor, 480, 272, "Saving settings... please wait", TextRenderer.Alignment.Centre, alphaFade);
				}
			}
			else
			{
				y += 80;
				game.textRenderer.DrawText(settingPosition == (int)SettingState.HighscoresView ? SelectedColor : DefaultColor, SettingTextX, y, "After game, show", alphaFade);
				game.textRenderer.DrawText(game.playerManager.Data.gameoverHighscores ? SelectedColor : UnselectedColor, SettingOnTextX, y, "Highscores", alphaFade);
				game.textRenderer.DrawText(game.playerManager.Data.gameoverHighscores ? UnselectedColor : SelectedColor, SettingOffTextX, y, "Levels", alphaFade);

				y += TitleTextY;

				switch ((SettingState)settingPosition)
				{
					case SettingState.HighscoresView:
						game.textRenderer.DrawText(SubtitleTextColor, NameTextX, y, "Highscores", alphaFade);
						game.textRenderer.DrawText(SubtitleTextColor, NameTextX, y + 40, "Levels", alphaFade);
						game.textRenderer.DrawText(FooterTextColor, 640, y, "Show highscores after game end", TextRenderer.Alignment.Right, alphaFade);
						y += 40;
						game.textRenderer.DrawText(FooterTextColor, 640, y, "Show level screen after game end", TextRenderer.Alignment.Right, alphaFade);
						break;
				}

				game.textRenderer.DrawText(FooterTextColor, NameTextX, FooterTextY, actionText + " Change setting", TextRenderer.Alignment.Centre, alphaFade);
				game.textRenderer.DrawText(FooterTextColor, 640, FooterTextY, backText + " Go back", TextRenderer.Alignment.Centre, alphaFade);
			}

            spriteBatch.End();
        }
        
        /// <summary>
        /// Shared by both highscore screens. The title comes from statsDisplay: odd is local and
        /// even online, 1 and 2 are scores and 3 and 4 times; a level number is added when one is
        /// selected, then the difficulty. statsDisplay 4 for level index 2 on Hard gives Online
        /// best times for level 003 (Hard).
        /// </summary>
        private void DrawHighscores(GameTime gameTime)
        {
            SpriteBatch spriteBatch = game.spriteBatch;

            DrawDefaultBackground(gameTime);
            DrawDefaultTitle(gameTime);

            spriteBatch.Begin();

			// The next-table prompt appears when Tab can change something: with online access, or
			// when no score is pending so the difficulty can cycle.
			if ((!GameMain.IsTrialMode && game.GetOnlineGamertag() != null) || game.gameEngine.Score == 0)
			{
				game.textRenderer.DrawText(FooterTextColor, NameTextX, FooterTextY, recordsText + " Next table", TextRenderer.Alignment.Centre, alphaFade);
				game.textRenderer.DrawText(FooterTextColor, 640, FooterTextY, actionText + "/" + backText + " to go back", TextRenderer.Alignment.Centre, alphaFade);
			}
			else
			{
				game.textRenderer.DrawText(FooterTextColor, 480, FooterTextY, actionText + "/" + backText + " to go back", TextRenderer.Alignment.Centre, alphaFade);
			}
            
			int x = LeftTextX;
			int namex = NameTextX;
			int scorex = 512;
			int datex = RightTextX;
			int y = TitleTextY;

			String title = "";

			if (statsDisplay % 2 == 1)
				title = "Local";
			else
				title = "Online";

			if (statsDisplay == 1 || statsDisplay == 2)
				title += " highscores";
			else
				title += " best times";

			if (highscoreLevel != -1)
				title = title + " for level " + (highscoreLevel + 1).ToString("000");

			title += " (" + highscoreDifficulty + ")";
			
			game.textRenderer.DrawText(TitleTextColor, 480, y, title, TextRenderer.Alignment.Centre, alphaFade);
			
			y += 76;
			
			if (statsDisplay == 1 || statsDisplay == 2)
			{
				game.textRenderer.DrawText(SubtitleTextColor, namex, y, "Name", TextRenderer.Alignment.Left, alphaFade);
				game.textRenderer.DrawText(SubtitleTextColor, scorex, y, "Highscore", TextRenderer.Alignment.Centre, alphaFade);
				game.textRenderer.DrawText(SubtitleTextColor, datex, y, "Date", TextRenderer.Alignment.Right, alphaFade);
			}
			else
			{
				game.textRenderer.DrawText(SubtitleTextColor, namex, y, "Name", TextRenderer.Alignment.Left, alphaFade);
				game.textRenderer.DrawText(SubtitleTextColor, scorex, y, "Best time", TextRenderer.Alignment.Centre, alphaFade);
				game.textRenderer.DrawText(SubtitleTextColor, datex, y, "Date", TextRenderer.Alignment.Right, alphaFade);
            }
            			
			List<Highscore> list = null;
			int highlight = -1;
			
			list = RetrieveHighscoresFromDisplay(highscoreLevel);
			// The new entry is highlighted only in the overall score tables, the ones for which
			// AddScore reported rows in Startup.
			if (highscoreLevel == -1)
			{
				switch (statsDisplay)
				{
					case 1:
						highlight = highscoreHighlight;
						break;
					case 2:
						highlight = onlineHighscoreHighlight;
						break;
				}
			}
			
			// Draws up to five rows from highscoreDisplayStart, with a marker above or below when
			// more rows lie in that direction.
			int finish = highscoreDisplayStart + 5;
			if (finish > list.Count)
				finish = list.Count;

			if (highscoreDisplayStart > 0)
				game.textRenderer.DrawText(SubtitleTextColor, x, y, "^", alphaFade);

			y += 40;
			for (int i = highscoreDisplayStart;i < finish;i++)
			{
				game.textRenderer.DrawText(SubtitleTextColor, x, y, (i + 1) + ".", alphaFade);

				game.textRenderer.DrawText(i == highlight ? SelectedColor : Color.LightGreen, namex, y, list[i].name, alphaFade);

				if (statsDisplay == 3 || statsDisplay == 4)
				{
					game.textRenderer.DrawText(i == highlight ? SelectedColor : game.NoneColor, scorex, y, list[i].time.ToString("00.00"), TextRenderer.Alignment.Centre, alphaFade);
                }
				else
				{
					game.textRenderer.DrawText(i == highlight ? SelectedColor : game.NoneColor, scorex, y, list[i].score.ToString("0000"), TextRenderer.Alignment.Centre, alphaFade);
				}

				game.textRenderer.DrawText(i == highlight ? SelectedColor : Color.Violet, datex, y, list[i].dateTime.ToShortDateString(), TextRenderer.Alignment.Right, alphaFade);

				y += 40;
			}
			
			if (finish < list.Count)
				game.textRenderer.DrawText(SubtitleTextColor, x, y, "\\", alphaFade);

            spriteBatch.End();
        }
        
        /// <summary>
        /// The level tables use the overall table layout; highscoreLevel selects the level's tables
        /// and adds its number to the title.
        /// </summary>
        private void DrawLevelHighscores(GameTime gameTime)
        {
			DrawHighscores(gameTime);
        }

		/// <summary>
		/// Draws one hint page of centred lines, 38 px apart from y, at the given alpha; pages 0 to
		/// 9 match the range the hint input wraps over.
		/// </summary>
		private void DrawHintHelper(GameTime gameTime, int y, int hintScreen, float alpha)
		{
			switch (hintScreen)
			{
				case 0:
					game.textRenderer.DrawText(Color.LightGreen, 480, y, "It is often useful to just explore a level the first few", TextRenderer.Alignment.Centre, alpha); y += 38;
                    game.textRenderer.DrawText(Color.LightGreen, 480, y, "times it is played, and try to formulate a route for the", TextRenderer.Alignment.Centre, alpha); y += 38;
					game.textRenderer.DrawText(Color.LightGreen, 480, y, "fluid to follow. Take careful note of the initial number", TextRenderer.Alignment.Centre, alpha); y += 38;
					game.textRenderer.DrawText(Color.LightGreen, 480, y, "of blocks which are provided, and use as few as possible", TextRenderer.Alignment.Centre, alpha); y += 38;
					game.textRenderer.DrawText(Color.LightGreen, 480, y, "when solving a particular problem.", TextRenderer.Alignment.Centre, alpha);
					break;
				case 1:
					game.textRenderer.DrawText(Color.LightGreen, 480, y, "It may prove tricky if fluid is trapped in the same", TextRenderer.Alignment.Centre, alpha); y += 38;
					game.textRenderer.DrawText(Color.LightGreen, 480, y, "area as you, a block needs to be dropped, and you are", TextRenderer.Alignment.Centre, alpha); y += 38;
					game.textRenderer.DrawText(Color.LightGreen, 480, y, "simultaneously, for example, holding a column of fluid", TextRenderer.Alignment.Centre, alpha); y += 38;
					game.textRenderer.DrawText(Color.LightGreen, 480, y, "above yourself. In order to overcome this, move towards", TextRenderer.Alignment.Centre, alpha); y += 38;
					game.textRenderer.DrawText(Color.LightGreen, 480, y, "the main source of the fluid and wait until the fluid has", TextRenderer.Alignment.Centre, alpha); y += 38;
					game.textRenderer.DrawText(Color.LightGreen, 480, y, "left the area in which the block is to be dropped.", TextRenderer.Alignment.Centre, alpha); y += 38;
					break;
				case 2:
					game.textRenderer.DrawText(Color.LightGreen, 480, y, "In order to maximise the score, it may be useful to sink", TextRenderer.Alignment.Centre, alpha); y += 38;
					game.textRenderer.DrawText(Color.LightGreen, 480, y, "certain valves, collect particular objects etc., even if", TextRenderer.Alignment.Centre, alpha); y += 38;
					game.textRenderer.DrawText(Color.LightGreen, 480, y, "it is not necessary to complete the level.", TextRenderer.Alignment.Centre, alpha); y += 38;
					break;
				case 3:
					game.textRenderer.DrawText(Color.LightGreen, 480, y, "The amount of fluid to be collected and the rate at", TextRenderer.Alignment.Centre, alpha); y += 38;
					game.textRenderer.DrawText(Color.LightGreen, 480, y, "which the external pressure is rising is not the same", TextRenderer.Alignment.Centre, alpha); y += 38;
                    game.textRenderer.DrawText(Color.LightGreen, 480, y, "for each level. On some levels where the pressure is", TextRenderer.Alignment.Centre, alpha); y += 38;
					game.textRenderer.DrawText(Color.LightGreen, 480, y, "rising rapidly, it may be necessary to have the route", TextRenderer.Alignment.Centre, alpha); y += 38;
					game.textRenderer.DrawText(Color.LightGreen, 480, y, "planned out in advance, and to execute it quickly and", TextRenderer.Alignment.Centre, alpha); y += 38;
					game.textRenderer.DrawText(Color.LightGreen, 480, y, "efficiently, with minimum time-loss.", TextRenderer.Alignment.Centre, alpha); y += 38;
					break;
				case 4:
					game.textRenderer.DrawText(Color.LightGreen, 480, y, "Bullet firing nasties may always be passed in", TextRenderer.Alignment.Centre, alpha); y += 38;
					game.textRenderer.DrawText(Color.LightGreen, 480, y, "a narrow, vertical passage safely.", TextRenderer.Alignment.Centre, alpha); y += 38;
					break;
				case 5:
					game.textRenderer.DrawText(Color.LightGreen, 480, y, "The blocks are not only useful for manipulating fluid.", TextRenderer.Alignment.Centre, alpha); y += 38;
					game.textRenderer.DrawText(Color.LightGreen, 480, y, "They can be dropped to shield you from guns, and to", TextRenderer.Alignment.Centre, alpha); y += 38;
					game.textRenderer.DrawText(Color.LightGreen, 480, y, "protect you from nasties. If a nasty is incessantly", TextRenderer.Alignment.Centre, alpha); y += 38;
					game.textRenderer.DrawText(Color.LightGreen, 480, y, "following you, dropping a block may divert it.", TextRenderer.Alignment.Centre, alpha); y += 38;
					break;
				case 6:
					game.textRenderer.DrawText(Color.LightGreen, 480, y, "When attempting to solve a level involving acid, it is", TextRenderer.Alignment.Centre, alpha); y += 38;
					game.textRenderer.DrawText(Color.LightGreen, 480, y, "particularly important that all the metal stoppers", TextRenderer.Alignment.Centre, alpha); y += 38;
					game.textRenderer.DrawText(Color.LightGreen, 480, y, "along the intended route which the acid is to take", TextRenderer.Alignment.Centre, alpha); y += 38;
					game.textRenderer.DrawText(Color.LightGreen, 480, y, "are removed. This should often be done before the", TextRenderer.Alignment.Centre, alpha); y += 38;
					game.textRenderer.DrawText(Color.LightGreen, 480, y, "acid is released from the confining containers,", TextRenderer.Alignment.Centre, alpha); y += 38;
					game.textRenderer.DrawText(Color.LightGreen, 480, y, "which is often done using remote-control doors.", TextRenderer.Alignment.Centre, alpha); y += 38;
					break;
				case 7:
					game.textRenderer.DrawText(Color.LightGreen, 480, y, "A finite amount of fluid is present in the level at", TextRenderer.Alignment.Centre, alpha); y += 38;
					game.textRenderer.DrawText(Color.LightGreen, 480, y, "any one time. Once this reaches its total amount,", TextRenderer.Alignment.Centre, alpha); y += 38;
					game.textRenderer.DrawText(Color.LightGreen, 480, y, "further liquid will only be pumped in after some has", TextRenderer.Alignment.Centre, alpha); y += 38;
					game.textRenderer.DrawText(Color.LightGreen, 480, y, "been removed from the playing area by reaching", TextRenderer.Alignment.Centre, alpha); y += 38;
					game.textRenderer.DrawText(Color.LightGreen, 480, y, "the base of the level.", TextRenderer.Alignment.Centre, alpha); y += 38;
					break;
				case 8:
                    game.textRenderer.DrawText(Color.LightGreen, 480, y, "All the bullets fired in the game are extremely volatile,", TextRenderer.Alignment.Centre, alpha); y += 38;
					game.textRenderer.DrawText(Color.LightGreen, 480, y, "and will disperse on contact with any object. This means", TextRenderer.Alignment.Centre, alpha); y += 38;
					game.textRenderer.DrawText(Color.LightGreen, 480, y, "that a protective veil of fluid may be used to shield", TextRenderer.Alignment.Centre, alpha); y += 38;
					game.textRenderer.DrawText(Color.LightGreen, 480, y, "you from bullets in some instances.", TextRenderer.Alignment.Centre, alpha); y += 38;
                    break;
				case 9:
					game.textRenderer.DrawText(Color.LightGreen, 480, y, "Nasties may, on rare occasions, prove useful!", TextRenderer.Alignment.Centre, alpha); y += 38;
					break;
			}
		}

		/// <summary>
		/// The title and page count use alphaFade only during a fade phase. Outside a fade, the
		/// previous page is drawn at alphaFade and the current one at 1 - alphaFade in the same
		/// area, so the two alphas always add up to 1. The footer is drawn without fading.
		/// </summary>
		private void DrawHintsAndTips(GameTime gameTime)
		{
            SpriteBatch spriteBatch = game.spriteBatch;

			float alpha;
			if (stateTransition != MenuStateTransition.None)
				alpha = alphaFade;
			else
				alpha = 1f;

			DrawDefaultBackground(gameTime);
            DrawDefaultTitle(gameTime);

            spriteBatch.Begin();
            
			game.textRenderer.DrawText(FooterTextColor, NameTextX, FooterTextY, actionText + " Next hint", TextRenderer.Alignment.Centre);
			game.textRenderer.DrawText(FooterTextColor, 640, FooterTextY, backText + " Go back", TextRenderer.Alignment.Centre);

			int x = LeftTextX;
			int x2 = RightTextX;
			int y = TitleTextY;

            game.textRenderer.DrawText(TitleTextColor, x, y, "Hints and Tips", TextRenderer.Alignment.Left, alpha);
			game.textRenderer.DrawText(TitleTextColor, x2, y, "Page " + (hintScreen + 1) + " of 10", TextRenderer.Alignment.Right, alpha);

			y += 76;

			if (stateTransition != MenuStateTransition.None)
			{
				DrawHintHelper(gameTime, y, hintScreen, alphaFade);
			}
			else
			{
				DrawHintHelper(gameTime, y, prevHintScreen, alphaFade);
				DrawHintHelper(gameTime, y, hintScreen, 1f - alphaFade);
			}

            spriteBatch.End();
        }

		/// <summary>
		/// Clears to black, draws the background at double size, then the scrolling credits in big
		/// text 38 px apart from gamecompleteY. It stores where the list ended for UpdateCredits.
		/// </summary>
		private void DrawCredits(GameTime gameTime)
		{
            SpriteBatch spriteBatch = game.spriteBatch;

			game.GraphicsDevice.Clear(Color.Black);

			// Point sampling keeps the doubled background pixels sharp.
			spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullCounterClockwise);

			Texture2D background;
			if (creditsState == CreditsState.Complete)
			{
				background = gamecomplete;
            }
            else
            {
				background = titlescreen;
            }

			// The end-of-game picture is doubled, centred across and aligned to the bottom, and
			// fades with alphaFade; the title screen is doubled from the top-left corner at full
			// alpha.
			if (background == gamecomplete)
				spriteBatch.Draw(background, new Rectangle((GameMain.BackBufferWidth - background.Width * 2) / 2, GameMain.BackBufferHeight - background.Height * 2, background.Width * 2, background.Height * 2), Color.White * alphaFade);
			else
				spriteBatch.Draw(background, new Rectangle(0, 0, background.Width * 2, background.Height * 2), Color.White);

			int y = gamecompleteY;

            foreach (string line in credits)
            {
				Color color = Color.White;
				string text;

				if (line.Length > 0)
				{
	                // Lines starting with $ are hidden without moving y. Other non-empty lines
	                // lose their first character, which picks the colour: ! or # give LightGreen,
	                // anything else White.
	                if (line[0] == '$')
						continue;

	                text = line.Substring(1);
	                if (line[0] == '!' || line[0] == '#' || line[0] == '$')
	                    color = Color.LightGreen;
	                else
						color = Color.White;
                }
                else
                {
                	text = "";
                }

				// Lines above the screen only move y on. Drawing stops after the first line whose
				// next y falls below the screen, so only visible lines are drawn.
				if (y < -38)
				{
					y += 38;
					continue;
				}
				else
				{
	                game.textRenderer.DrawBigText(color, 480, y, text, TextRenderer.Alignment.Centre, alphaFade);
					y += 38;

					if (y > GameMain.BackBufferHeight)
						break;
				}
            }

			// UpdateCredits reads this on the next update. When every line is above the screen, it
			// equals gamecompleteY plus 38 for each line not starting with $.
			gamecompleteendY = y;

            spriteBatch.End();

		}

        /// <summary>
        /// Only the backdrop layers are drawn for the purchase screen.
        /// </summary>
        private void DrawBuyFullGame(GameTime gameTime)
        {
            SpriteBatch spriteBatch = game.spriteBatch;

            DrawDefaultBackground(gameTime);
            DrawDefaultTitle(gameTime);
            DrawCopyright(gameTime);
        }

		/// <summary>
		/// Full-screen image drawn at the top-left.
		/// </summary>
		private void DrawOtherGames(GameTime gameTime)
		{
            SpriteBatch spriteBatch = game.spriteBatch;

            spriteBatch.Begin();

            spriteBatch.Draw(infernoad, new Vector2(0, 0), Color.White);

            spriteBatch.End();
		}

		private void DrawSignedOut(GameTime gameTime)
		{
			SpriteBatch spriteBatch = game.spriteBatch;
	
			DrawDefaultBackground(gameTime);
			DrawDefaultTitle(gameTime);
			DrawCopyright(gameTime);
		}

		/// <summary>
		/// Title-screen picture scaled to double size from the top-left; it fades only during
		/// shutdown and is opaque otherwise.
		/// </summary>
		private void DrawDefaultBackground(GameTime gameTime)
		{
			SpriteBatch spriteBatch = game.spriteBatch;

			float alpha;
			if (shuttingDown)
				alpha = alphaFade;
			else
				alpha = 1f;

			spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullCounterClockwise);

			spriteBatch.Draw(titlescreen, new Rectangle(0, 0, titlescreen.Width * 2, titlescreen.Height * 2), Color.White * alpha);

			spriteBatch.End();
		}
		
		/// <summary>
		/// The logo is centred across the screen, with a black copy drawn first 2 px left and 4 px
		/// lower as a shadow.
		/// </summary>
		private void DrawDefaultTitle(GameTime gameTime)
        {
			SpriteBatch spriteBatch = game.spriteBatch;
			
			float alpha;
			if (shuttingDown)
				alpha = alphaFade;
			else
				alpha = 1f;
			
			spriteBatch.Begin();
			
	        spriteBatch.Draw(aqualogo, new Vector2((GameMain.BackBufferWidth - aqualogo.Width) / 2 - 2, TitleLogoY + 4), Color.Black * alpha);
			spriteBatch.Draw(aqualogo, new Vector2((GameMain.BackBufferWidth - aqualogo.Width) / 2, TitleLogoY), Color.White * alpha);

            spriteBatch.End();
        }
        
		private void DrawCopyright(GameTime gameTime)
        {
            SpriteBatch spriteBatch = game.spriteBatch;
            
			float alpha;
			if (menuState == MenuState.PreLoad || menuState == MenuState.LoadData || prevMenuState == MenuState.LoadData)
				alpha = 1f;
			else
				alpha = alphaFade;

            spriteBatch.Begin();

            game.textRenderer.DrawText(FooterTextColor, 480, FooterTextY, "(C) Velnolio Software 2015", TextRenderer.Alignment.Centre, alpha);

            spriteBatch.End();
        }

        /// <summary>
        /// Draws the current state's screen. Each DrawX method begins and ends its own sprite
        /// batches, so the caller must not have a batch open.
        /// </summary>
        public void Draw(GameTime gameTime)
        {
            switch (menuState)
            {
                case MenuState.PreLoad:
                    DrawPreLoad(gameTime);
                    break;
				case MenuState.LoadData:
					DrawLoadData(gameTime);
					break;
				case MenuState.ChooseName:
					DrawChooseName(gameTime);
					break;
                case MenuState.MenuScreen:
                    DrawMenuScreen(gameTime);
                    break;
                case MenuState.PlayGameChooseSet:
                    DrawPlayGameChooseSet(gameTime);
                    break;
                case MenuState.PlayGameChooseLevel:
                    DrawPlayGameChooseLevel(gameTime);
                    break;
				case MenuState.Awardments:
                    DrawAwardments(gameTime);
                    break;
                case MenuState.Settings:
                    DrawSettings(gameTime);
                    break;
                case MenuState.Highscores:
                    DrawHighscores(gameTime);
                    break;
				case MenuState.LevelHighscores:
					DrawLevelHighscores(gameTime);
					break;
				case MenuState.HintsAndTips:
					DrawHintsAndTips(gameTime);
					break;
                case MenuState.Credits:
                    DrawCredits(gameTime);
                    break;
                case MenuState.OtherGames:
                    DrawOtherGames(gameTime);
                    break;
				case MenuState.SignedOut:
					DrawSignedOut(gameTime);
					break;
            }
        }
    }
}
