/*
 * Hosts the game loop and owns every manager, screen and renderer, each built in the constructor
 * with a reference back to this object, which is also published through a static field. Initialize
 * readies audio, lets the framework load content and then sends the state machine to the main
 * menu. Each frame Update ticks the managers in a fixed order and then the current screen through
 * the state machine. Draw lets the state machine draw before the awardment manager. Helpers map
 * scores and times to medals and medals to colours, and LoadMapData builds the level sets and
 * their highscore tables.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Environment;
using Sce.PlayStation.Core.Input;

namespace Aqualibrium
{
    public class GameMain : Game
    {
        public enum Difficulty {Easy, Normal, Hard, End};

        private const int TargetFrameRate = 60;
        public const int BackBufferWidth = (480*2);
        public const int BackBufferHeight = (272*2);

        public const int NumberOfAliensToKill = 500;
        public const int NumberOfDropletsToCollect = 500000;
        public const int NumberOfInitialGoldMedals = 40;
        public const int NumberOfAllGoldMedals = 240;

        public const int DefaultScore = 0;
        public const double DefaultTime = 1000.0;

        /// <summary>
        /// Set by the constructor so static members such as IsTrialMode can reach the running
        /// instance.
        /// </summary>
        private static GameMain game;
        public List<LevelSet> LevelSets { get { return levelSets; } }  

        /// <summary>
        /// Reports trial mode whenever no purchase manager exists, so trial behaviour is the
        /// default without one.
        /// </summary>
        public static bool IsTrialMode { get { return (game.purchaseManager != null) ? game.purchaseManager.IsTrialMode : true; } }

        public GraphicsDeviceManager graphics;
        public SpriteBatch spriteBatch;
        public Viewport defaultViewport;
        public Viewport gameViewport;

        public System.Random random;

        public AudioManager audioManager;
        public InputManager inputManager;
        public TileManager tileManager;
        public StorageManager storageManager;
        public AwardmentManager awardmentManager;
        public PurchaseManager purchaseManager;
        public NetworkManager networkManager;
        public PlayerManager playerManager;
        public HighscoreManager highscoreManager;

        public GameState gameState;
        public GameIntro gameIntro;
        public MenuScreen menuScreen;
        public GameEngine gameEngine;
        public GameComplete gameComplete;

        public TextRenderer textRenderer;
        public BoxRenderer boxRenderer;

        public LevelSet trainingLevelSet;
        private List<LevelSet> levelSets;

        public Color GoldColor = Color.Gold;
        public Color SilverColor = Color.Silver;
        public Color BronzeColor = Color.Chocolate;
        public Color NoneColor = Color.LightSkyBlue;

        public GamePadButtonMeaning buttonMeaning = SystemParameters.GamePadButtonMeaning;

        private PlayerIndex playerIndex;
        private bool useKeyboard;

        private bool pendingKickback;

        public GameMain()
        {
            game = this;
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
            Components.Add(new GamerServicesComponent(this));

            graphics.PreferredBackBufferWidth = BackBufferWidth;
            graphics.PreferredBackBufferHeight = BackBufferHeight;

            random = new System.Random();

            // A second is 10,000,000 ticks, so each frame targets 10,000,000 / 60 = 166,666 ticks,
            // about 16.67 ms, with the remainder dropped by integer division.
            TargetElapsedTime = TimeSpan.FromTicks((1000L * 1000L * 10L) / TargetFrameRate);

            audioManager = new AudioManager(this);
            inputManager = new InputManager(this);
            tileManager = new TileManager(this);
            storageManager = new StorageManager(this);
            awardmentManager = new AwardmentManager(this);
            purchaseManager = new PurchaseManager(this);
            networkManager = new NetworkManager(this);
            playerManager = new PlayerManager(this);
            highscoreManager = new HighscoreManager(this);

            gameState = new GameState(this);
            gameIntro = new GameIntro(this);
            menuScreen = new MenuScreen(this);
            gameEngine = new GameEngine(this);
            gameComplete = new GameComplete(this);

            textRenderer = new TextRenderer(this);
            boxRenderer = new BoxRenderer(this);

            levelSets = new List<LevelSet>();

            Content.RootDirectory = "Content";

            playerIndex = PlayerIndex.One;
            useKeyboard = false;

            pendingKickback = false;
        }

        protected override void Initialize()
        {
            // Audio is initialized before base.Initialize, which in XNA calls LoadContent, so
            // audioManager.LoadContent runs on an already initialized audio manager.
            audioManager.Initialize();
            base.Initialize();
            // The state starts at None, so this transition completes at once and the main menu
            // starts directly, without passing through the intro screen.
            gameState.SetState(GameState.MainMenu);
        }

        /// <summary>
        /// Set on the intro screen from the pad that pressed A or Start; GetGamertag and
        /// GetOnlineGamertag match signed-in gamers against it.
        /// </summary>
        public PlayerIndex PlayerIndex
        {
            set
            {
                playerIndex = value;
            }
            get
            {
                return playerIndex;
            }
        }

        public bool UseKeyboard
        {
            set
            {
                useKeyboard = value;
            }
            get
            {
                return useKeyboard;
            }
        }

        /// <summary>
        /// Always returns a name: first the gamertag of the gamer signed in at PlayerIndex, then
        /// the player manager's stored name when its data exists, and otherwise the literal Player.
        /// </summary>
        public string GetGamertag()
        {
            string name = null;
            foreach (SignedInGamer signedInGamer in Gamer.SignedInGamers)
            {
                if (signedInGamer.PlayerIndex == PlayerIndex)
                {
                    name = signedInGamer.Gamertag;
                    break;
                }
            }

            if (name == null)
            {
                if (game.playerManager != null &&
                    game.playerManager.Data != null)
                {
                    name = game.playerManager.Data.name;
                }
            }

            if (name == null)
            {
                name = "Player";
            }

            return name;
        }

        /// <summary>
        /// Unlike GetGamertag this has no fallback and returns null when no gamer at PlayerIndex is
        /// signed in with online-session privileges.
        /// </summary>
        public string GetOnlineGamertag()
        {
            string name = null;
            foreach (SignedInGamer signedInGamer in Gamer.SignedInGamers)
            {
                if (signedInGamer.PlayerIndex == PlayerIndex &&
                    signedInGamer.Privileges.AllowOnlineSessions)
                {
                    name = signedInGamer.Gamertag;
                    break;
                }
            }
            return name;
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);

            // Each load is logged to the console before it runs, and the sprite batch exists
            // before any of them.
            System.Console.WriteLine("audioManager.LoadContent()");
            audioManager.LoadContent();

            System.Console.WriteLine("tileManager.LoadContent()");
            tileManager.LoadContent();

            System.Console.WriteLine("menuScreen.LoadContent()");
            menuScreen.LoadContent();

            System.Console.WriteLine("gameEngine.LoadContent()");
            gameEngine.LoadContent();

            System.Console.WriteLine("gameComplete.LoadContent()");
            gameComplete.LoadContent();
        }

        public void LoadMapData()
        {
            // A retried load after a storage failure builds the sets again.
            levelSets.Clear();
            // The training set is kept apart and not added to levelSets, so the loop below gives
            // it no highscore tables.
            trainingLevelSet = new LevelSet(this, "Velnolio", "Training");
            // PercentLoaded is raised to 5 and then 20 as the sets are built, reporting progress
            // to the menu screen.
            game.menuScreen.PercentLoaded = 5;

            LevelSet levelSet = new LevelSet(this, "Velnolio", "Orcna");
            game.menuScreen.PercentLoaded = 20;
            levelSets.Add(levelSet);

            // Only Easy and Hard get tables: one pair for each listed level set, plus one pair
            // through the overload that takes no level set; Normal gets none.
            foreach (LevelSet ls in LevelSets)
            {
                highscoreManager.CreateHighscoreTable(ls, Difficulty.Easy);
                highscoreManager.CreateHighscoreTable(ls, Difficulty.Hard);
            }
            highscoreManager.CreateHighscoreTable(Difficulty.Easy);
            highscoreManager.CreateHighscoreTable(Difficulty.Hard);
        }

        public Color GetColorFromAward(Award award)
        {
            switch (award)
            {
                case Award.None: return NoneColor;
                case Award.Bronze: return BronzeColor;
                case Award.Silver: return SilverColor;
                case Award.Gold: return GoldColor;
                default: throw new Exception("Unexpected award");
            }
        }

        public Award GetAwardFromScore(int level, int score)
        {
            // Thresholds are looked up for the engine's current level set and difficulty rather
            // than being passed in by the caller.
            AqualibriumLevelData.LevelAwards levelAwards = gameEngine.LevelSet.GetAwards(gameEngine.Difficulty, level);
            Award award = Award.None;
            // Higher scores are better and the checks run from gold down, index 3 to 1, with index
            // 0 unread. With thresholds 100, 200 and 300 at indexes 1 to 3, a score of 250 fails
            // gold but passes silver, giving Silver; a score of 99 gives None.
            if (score >= levelAwards.scores[3])
            {
                award = Award.Gold;
            }
            else if (score >= levelAwards.scores[2])
            {
                award = Award.Silver;
            }
            else if (score >= levelAwards.scores[1])
            {
                award = Award.Bronze;
            }
            return award;
        }

        public Award GetAwardFromTime(int level, double time)
        {
            AqualibriumLevelData.LevelAwards levelAwards = gameEngine.LevelSet.GetAwards(gameEngine.Difficulty, level);
            Award award = Award.None;
            // Lower times are better, so each check is less-or-equal. With times 90, 60 and 30 at
            // indexes 1 to 3, a time of 45 misses gold at 30 and meets silver at 60, giving
            // Silver.
            if (time <= levelAwards.times[3])
            {
                award = Award.Gold;
            }
            else if (time <= levelAwards.times[2])
            {
                award = Award.Silver;
            }
            else if (time <= levelAwards.times[1])
            {
                award = Award.Bronze;
            }
            return award;
        }

        protected override void UnloadContent()
        {
        }

        protected override void Update(GameTime gameTime)
        {
            // A pending kickback waits until no purchase is in progress. It then returns the menu
            // to its signed-out state and the game to the main menu before anything else updates
            // this frame.
            if (pendingKickback && !purchaseManager.InProgress)
            {
                pendingKickback = false;
                menuScreen.SetMenuState(MenuScreen.MenuState.SignedOut);
                gameState.SetState(GameState.MainMenu);
            }

            // Input is updated first and the current screen last, after every manager has ticked.
            inputManager.Update();
            audioManager.Update();
            storageManager.Update();
            purchaseManager.Update();
            networkManager.Update();
            awardmentManager.Update(gameTime);
            gameState.Update(gameTime);
            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            // The awardment manager draws after the current screen, so its output lands over the
            // screen's.
            gameState.Draw(gameTime);
            awardmentManager.Draw(gameTime);
            base.Draw(gameTime);
        }
    }
}
