/*
 * Runs the game's screens as a stack and holds the content and services they share. The
 * constructor registers the manager in Game.Services and needs a graphics device service.
 * Initialize builds the fonts, level and animation repositories and the particle Engine, and gets
 * the audio and effects managers from Game1.GameServices. It then calls base.Initialize, which
 * runs LoadContent to load the shared sprite sheet, textures, curves and warp post-process, and
 * each screen's content. Update walks a copy of the screen list from the top down, so only the
 * topmost live screen gets input. Draw paints from the bottom up. The trial-mode handlers chain
 * message boxes into the Guide marketplace or sign-in prompt.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Input;

using SpriteSheetRuntime;

namespace PhysicsDemolition
{
    public class ScreenManager : DrawableGameComponent {

        PlayerIndex? _controllingPlayerLastSeen;
        public PlayerIndex? ControllingPlayerLastSeen
        {
            get
            {
                return _controllingPlayerLastSeen;
            }
            set
            {
                // Prompts for a save device only when no player was seen before, a player is now
                // given, and no device has been chosen yet. Later sets do not prompt again.
                // Setting this before Initialize has created _levelRepository would fail on the
                // null repository.
                if ((_controllingPlayerLastSeen == null) && (value != null) && (!_levelRepository.StorageDeviceHasBeenSelected))
                {
                    _levelRepository.PromptForSaveDevice();
                }
                _controllingPlayerLastSeen = value;
            }
        }

        Engine _engine;
        public Engine Engine { get { return _engine; } }

        AudioManager _audioManager;
        public AudioManager AudioManager { get { return _audioManager; } }

        EffectsManager _effectsManager;
        public EffectsManager EffectsManager { get { return _effectsManager; } }

        /// <summary>
        /// Only stored here; Update and Draw never read it.
        /// </summary>
        bool _paused;
        public bool IsGamePaused { get { return _paused; } set { _paused = value; } }

        public bool DebugAudioEnabled { get; set; }
        public bool DebugAnimationEnabled { get; set; }
        public bool UseMouse { get; set; }

        /// <summary>
        /// Index 0 is the bottom screen and the last entry is the top. Draw paints in list order,
        /// so screens added later appear over earlier ones.
        /// </summary>
        List<GameScreen> _screens = new List<GameScreen>();
        /// <summary>
        /// A work list refilled every Update. RemoveScreen also takes screens out of it, so a
        /// screen removed during this frame's pass is not updated afterwards.
        /// </summary>
        List<GameScreen> _screensToUpdate = new List<GameScreen>();

        /// <summary>
        /// Read once per Update, before any screen sees it.
        /// </summary>
        InputState _input = new InputState();

        IGraphicsDeviceService _graphicsDeviceService;

        /// <summary>
        /// A separate ContentManager built from the game's services. Its assets are loaded by full
        /// "Content/..." paths, while the sprite sheet goes through _game.Content by bare name.
        /// </summary>
        ContentManager _contentManager;
        public ContentManager ContentManager { get { return _contentManager; } }

        AnimationRepository _animationRepository;
        public AnimationRepository AnimationRepository { get { return _animationRepository; } }
            
            
        /// <summary>
        /// Public fields set in LoadContent and null until then. FadeBackBufferToBlack and
        /// FadeBackBufferToSkyColor both draw blankTexture.
        /// </summary>
        public Texture2D blankTexture;
        public Texture2D bombTexture;
        public Texture2D groundTexture;

        SpriteBatch _spriteBatch;

        /// <summary>
        /// Gets the shared SpriteBatch for rendering.
        /// </summary>
        public SpriteBatch SpriteBatch { get { return _spriteBatch; } }

        private SpriteFonts _spriteFonts;
        public SpriteFonts SpriteFonts { get { return _spriteFonts; } }

        /// <summary>
        /// Set at the end of Initialize. AddScreen and RemoveScreen use it to decide whether to
        /// load or unload a screen's content themselves.
        /// </summary>
        private bool isInitialized;

        private bool _traceEnabled;
        public bool TraceEnabled { get { return _traceEnabled; } set { _traceEnabled = value; } }

        Game _game;
        /// <summary>
        /// Recomputed from Game1's screen size on every read.
        /// </summary>
        public Vector2 ScreenCenter { get { return new Vector2(Game1.ScreenX / 2.0f, Game1.ScreenY / 2.0f); } }
        public int ScreenWidth { get { return Game1.ScreenX; } }
        public int ScreenHeight { get { return Game1.ScreenY; } }

        LevelRepository _levelRepository;

        public LevelRepository LevelRepository { get { return _levelRepository; } }

        //
        // Content - Sprite Sheets
        //
        SpriteSheet _globalSpriteSheet;
        public SpriteSheet GlobalSpriteSheet { get { return _globalSpriteSheet; } }

        //
        // Content - Curves
        //
        Curve _curveUp;
        public Curve CurveUp { get { return _curveUp; } }

        Curve _curveDown;
        public Curve CurveDown { get { return _curveDown; } }

        Curve _curveWobble;
        public Curve CurveWobble { get { return _curveWobble; } }

        Curve _curveFuse;
        public Curve CurveFuse { get { return _curveFuse; } }

        Curve _curveBounceWindow;
        public Curve CurveBounceWindow { get { return _curveBounceWindow; } }

        Curve _curveBounceWindow_H;
        public Curve CurveBounceWindow_H { get { return _curveBounceWindow_H; } }

        Curve _curveBounceWindow_V;
        public Curve CurveBounceWindow_V { get { return _curveBounceWindow_V; } }

        Curve _curveBounceWindow_A;
        public Curve CurveBounceWindow_A { get { return _curveBounceWindow_A; } }

        Curve _curveBounceWindow_R;
        public Curve CurveBounceWindow_R { get { return _curveBounceWindow_R; } }

        Effect _shaderNormalMap;
        public Effect ShaderNormalMap { get { return _shaderNormalMap; } }

        //
        // content - effects
        //
        ResolveTexture2D _fullScreenResolveTexture;
        public ResolveTexture2D FullScreenResolveTexture { get { return _fullScreenResolveTexture; } set { _fullScreenResolveTexture = value; } }

        ResolveTexture2D _warpFullScreenTexture;
        public ResolveTexture2D WarpFullScreenTexture { get { return _warpFullScreenTexture; } set { _warpFullScreenTexture = value; } }

        WarpPostProcess _warpPostProcess;
        public WarpPostProcess WarpPostProcess { get { return _warpPostProcess; } }

        RenderTarget2D _offscreenRenderTarget;

        public RenderTarget2D OffscreenRenderTarget { get { return _offscreenRenderTarget; } set { _offscreenRenderTarget = value; } }
        //
        // constructor
        //
        public ScreenManager(Game game) : base(game)
        {
            // Registered first, so anything that can reach Game.Services can find this manager.
            game.Services.AddService(typeof(ScreenManager), this);

            _contentManager = new ContentManager(game.Services);
           
            // The game must already have a graphics device service, such as a
            // GraphicsDeviceManager, or the check below throws after the Exiting handler is
            // attached.
            _graphicsDeviceService = (IGraphicsDeviceService)game.Services.GetService(typeof(IGraphicsDeviceService));

            // unload the screen resources when the game exits
            game.Exiting += Game_Exiting;

            if (_graphicsDeviceService == null)
            {
                throw new InvalidOperationException("No graphics device service.");
            }
            this._game = game;
        }

        /// <summary>
        /// Unloads the screens on exit
        /// </summary>
        void Game_Exiting(object sender, EventArgs e) {

            // unload screen resources
            foreach (GameScreen gameScreen in _screens) {
                // Each screen is disposed before both lists are cleared, so no screen is left
                // referenced after exit.
                gameScreen.Dispose();
            }

            // remove the screens
            _screens.Clear();
            _screensToUpdate.Clear();

        }

        #region Initialisation

        /// <summary>
        /// The ScreenManager initialize
        /// </summary>
        public override void Initialize()
        {
            //
            // default to no UseMouse
            //
            UseMouse = Dashboard.DefaultToUsingMouse;

            _spriteFonts = new SpriteFonts(this.ContentManager);

            // The repository gets this manager and must exist before ControllingPlayerLastSeen is
            // set, because the setter uses it.
            _levelRepository = new LevelRepository(this);
            _levelRepository.Initialize();

            _animationRepository = new AnimationRepository();
            _animationRepository.Initialise();

            // These come from Game1.GameServices rather than Game.Services. The casts give null if
            // nothing was registered, so both managers must be added before Initialize runs.
            _audioManager = (AudioManager)Game1.GameServices.GetService(typeof(AudioManager));
            _effectsManager = (EffectsManager)Game1.GameServices.GetService(typeof(EffectsManager));
         
            //
            // PARTICLES
            //
            _engine = new Engine(this.Game);
            _engine.Initialise();

            // Initializes screens added before the manager was initialized; AddScreen leaves
            // their Initialize to this loop.
            foreach (GameScreen screen in _screens)
                screen.Initialize();

            // DrawableGameComponent.Initialize calls LoadContent, so the shared content and the
            // content of screens already added are loaded here. Only after that does isInitialized
            // become true, so AddScreen loads content itself just for screens added later.
            base.Initialize();

            isInitialized = true;
        }

        #endregion

        #region Content

        /// <summary>
        /// Load graphics content for the screen manager and each of the game screens within
        /// </summary>
        protected override void LoadContent()
        {
            // The sprite sheet comes from the game's own ContentManager; everything else below
            // uses _contentManager.
            ContentManager content = _game.Content;
            this._globalSpriteSheet = content.Load<SpriteSheet>("SpriteSheet");

            _spriteBatch = new SpriteBatch(this.GraphicsDevice);

            blankTexture = _contentManager.Load<Texture2D>("Content/Textures/System/blank");
            bombTexture = _contentManager.Load<Texture2D>("Content/Textures/HUD/bomb");
            groundTexture = _contentManager.Load<Texture2D>("Content/Textures/Menus/menu_ground");

            // Tell each of the screens to load their content.
            foreach (GameScreen screen in _screens)
            {
                // Screens load before the repositories, curves and warp texture below. A screen
                // that reads CurveUp or WarpPostProcess in its own LoadContent at this point gets
                // null.
                screen.LoadContent();
            }

            _levelRepository.LoadContent();
            _animationRepository.LoadContent();

            // pre-load level backgrounds
            _contentManager.Load<Texture2D>("Content/Textures/Levels/cloud_01");

            //
            // Curve
            //
            _curveDown = _contentManager.Load<Curve>("Content/Curves/CurveDown");
            _curveUp = _contentManager.Load<Curve>("Content/Curves/CurveUp");
            _curveWobble = _contentManager.Load<Curve>("Content/Curves/CurveWobble");
            _curveFuse = _contentManager.Load<Curve>("Content/Curves/CurveFuse");

            _curveBounceWindow = _contentManager.Load<Curve>("Content/Curves/CurveBounceWindow");
            _curveBounceWindow_H = _contentManager.Load<Curve>("Content/Curves/CurveBounceWindow_H");
            _curveBounceWindow_V = _contentManager.Load<Curve>("Content/Curves/CurveBounceWindow_V");
            _curveBounceWindow_A = _contentManager.Load<Curve>("Content/Curves/CurveBounceWindow_A");
            _curveBounceWindow_R = _contentManager.Load<Curve>("Content/Curves/CurveBounceWindow_R");

            _warpPostProcess = new WarpPostProcess(this._contentManager, this.GraphicsDevice);
            _warpPostProcess.LoadContent();

            // Sized and formatted to match the back buffer with one mip level, so a full-screen
            // resolve fits it exactly.
            PresentationParameters pp = _game.GraphicsDevice.PresentationParameters;
            SurfaceFormat format = pp.BackBufferFormat;
            int w = pp.BackBufferWidth;
            int h = pp.BackBufferHeight;
            _warpFullScreenTexture = new ResolveTexture2D(this.GraphicsDevice, w, h, 1, format);
        }

        /// <summary>
        /// Unload graphics content for the screen manager and each of the game screens within
        /// </summary>
        protected override void UnloadContent()
        {
            foreach (GameScreen screen in _screens)
            {
                screen.UnloadContent();
            }

            // Each is checked for null because it may never have been assigned: the warp texture
            // is made in LoadContent, the other two are only set from outside.
            if (_warpFullScreenTexture != null) _warpFullScreenTexture.Dispose();
            if (_fullScreenResolveTexture != null) _fullScreenResolveTexture.Dispose();
            if (_offscreenRenderTarget != null) _offscreenRenderTarget.Dispose();
        }

        #endregion


        #region Update and Draw

        /// <summary>
        /// The primary tick method of the World and all of its components
        /// </summary>
        public override void Update(GameTime gameTime)
        {

            // Frame time in seconds, passed to InputState.Update.
            float deltaTime = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // While the window is inactive, nothing runs: input is not read and no screen is
            // updated, so every screen freezes.
            if (!_game.IsActive)
                return;

            // Read the keyboard and gamepad.
            _input.Update(deltaTime);

            // Make a copy of the master screen list, to avoid confusion if
            // the process of updating one screen adds or removes others.
            _screensToUpdate.Clear();

            foreach (GameScreen screen in _screens)
                _screensToUpdate.Add(screen);

            // Because of the early return above, this always starts as false.
            bool otherScreenHasFocus = !base.Game.IsActive;
            bool coveredByOtherScreen = false;

            // Loop as long as there are screens waiting to be updated.
            while (_screensToUpdate.Count > 0)
            {
                // Pop the topmost screen off the waiting list.
                GameScreen screen = _screensToUpdate[_screensToUpdate.Count - 1];

                // Pops from the end, so screens are visited from the top down.
                _screensToUpdate.RemoveAt(_screensToUpdate.Count - 1);

                // Update the screen.
                screen.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

                // Only screens that are on or turning on take input and cover others. For example,
                // with [Gameplay, Pause] the Pause screen gets input and, if it is not a popup,
                // Gameplay is updated with both flags true. With a popup on top, the popup gets
                // input but Gameplay below is still told it is not covered.
                if (screen.ScreenState == ScreenState.TransitionOn || screen.ScreenState == ScreenState.Active)
                {
                    // If this is the first active screen we came across,
                    // give it a chance to handle input.
                    if (!otherScreenHasFocus)
                    {
                        // Only the first such screen from the top gets input this frame; setting
                        // the flag withholds input from every screen below it.
                        screen.HandleInput(_input, gameTime);

                        otherScreenHasFocus = true;
                    }

                    // If this is an active non-popup, inform any subsequent
                    // screens that they are covered by it.
                    if (!screen.IsPopup)
                        coveredByOtherScreen = true;
                }
            }

            // Print debug trace?
            if (_traceEnabled)
                TraceScreens();
        }

        /// <summary>
        /// Prints a list of all the screens, for debugging.
        /// </summary>
        void TraceScreens()
        {
            List<string> screenNames = new List<string>();

            foreach (GameScreen screen in _screens)
                screenNames.Add(screen.GetType().Name);

            // Writes one comma-separated line of screen type names, bottom to top.
            Trace.WriteLine(string.Join(", ", screenNames.ToArray()));
        }

        //
        // trial mode expired
        //
        public void TrialModeExpiredPopupDisplay(PlayerIndex playerIndex)
        {
            // Subscribes to both Accepted and Purchased before pushing the box, so either choice
            // reaches a handler below.
            MessageBoxScreen expiredMessageBox = new MessageBoxScreen("Trial Mode Sites Completed.\nTo demolish all gerbils you\nmust unlock the full game.", true, false, true);

            expiredMessageBox.Accepted += TrialModeExpiredPopupBox_Accepted;
            expiredMessageBox.Purchased += TrialModeExpiredPopupBox_Purchased;

            AddScreen(expiredMessageBox, playerIndex);
        }

        /// <summary>
        /// Accepting does nothing here.
        /// </summary>
        void TrialModeExpiredPopupBox_Accepted(object sender, PlayerIndexEventArgs e)
        {
        }
        void TrialModeExpiredPopupBox_Purchased(object sender, PlayerIndexEventArgs e)
        {
            bool purchaseIsAlreadyPending = false;
            // Takes the marketplace route only when at least one gamer is signed in and
            // MainMenuScreen.CanPlayerBuyGame allows this player to buy.
            if ((Gamer.SignedInGamers.Count > 0) && (MainMenuScreen.CanPlayerBuyGame(e.PlayerIndex)))
            {
                // Set whenever the player can buy, even if the Guide is already showing and the
                // marketplace is not opened, so the sign-in box below is skipped either way.
                purchaseIsAlreadyPending = true;
                if (!Guide.IsVisible)
                {
                    try
                    {
                        // Any exception from opening the marketplace is swallowed, so a failed
                        // attempt just leaves the game where it was.
                        Guide.ShowMarketplace(e.PlayerIndex);
                    }
                    catch { }
                }
            }

            if (!purchaseIsAlreadyPending)
            {
                // Shown when no one is signed in or the player cannot buy. Its Accepted handler
                // opens the sign-in prompt.
                MessageBoxScreen confirmSignInMessagePopup = new MessageBoxScreen("To unlock the full game you will now\nbe asked to sign in with an account\nthat allows purchases to be made.");
                confirmSignInMessagePopup.Accepted += ConfirmPlayerSignInMessageBoxAccepted;

                AddScreen(confirmSignInMessagePopup, e.PlayerIndex);
            }
        }

        //
        // Called even if is already signed in.
        //
        void ConfirmPlayerSignInMessageBoxAccepted(object sender, PlayerIndexEventArgs e)
        {
            try
            {
                // Asks for one sign-in pane and allows local as well as online profiles. Any
                // exception is swallowed.
                Guide.ShowSignIn(1, false);
            }
            catch { }
        }

        /// <summary>
        /// Tells each screen to draw itself.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            foreach (GameScreen screen in _screens)
            {
                // Hidden screens are skipped; every other state is drawn, including screens
                // turning on or off.
                if (screen.ScreenState == ScreenState.Hidden)
                    continue;
                
                screen.Draw(gameTime);
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Adds a new screen to the screen manager.
        /// </summary>
        public void AddScreen(GameScreen screen, PlayerIndex? controllingPlayer)
        {
            // Sets the owner and controlling player before Initialize, so the screen can use
            // ScreenManager while initializing. Before the manager is initialized, its Initialize
            // loop initializes the screen instead, so it is not initialized twice.
            screen.ControllingPlayer = controllingPlayer;
            screen.ScreenManager = this;
            if (isInitialized)
            {
                screen.Initialize();
            }
            // Cleared so that a screen reused after exiting starts out live again.
            screen.IsExiting = false;

            // If we have a graphics device, tell the screen to load content.
            if (isInitialized)
            {
                // Before initialization, content is loaded later by the LoadContent loop instead,
                // which keeps a screen from loading twice.
                screen.LoadContent();
            }

            // Added last, so it becomes the top screen and gets input first on the next Update.
            _screens.Add(screen);
        }

        /// <summary>
        /// Removes a screen from the screen manager. You should normally
        /// use GameScreen.ExitScreen instead of calling this directly, so
        /// the screen can gradually transition off rather than just being
        /// instantly removed.
        /// </summary>
        public void RemoveScreen(GameScreen screen)
        {
            // If we have a graphics device, tell the screen to unload content.
            if (isInitialized)
            {
                screen.UnloadContent();
            }

            _screens.Remove(screen);
            // Also removed from the work list, so a screen removed by a screen above it is not
            // updated again in the same pass.
            _screensToUpdate.Remove(screen);
        }

        /// <summary>
        /// Expose an array holding all the screens. We return a copy rather
        /// than the real master list, because screens should only ever be added
        /// or removed using the AddScreen and RemoveScreen methods.
        /// </summary>
        public GameScreen[] GetScreens()
        {
            // A copy, so changing the returned array does not change the manager's list.
            return _screens.ToArray();
        }

        /// <summary>
        /// Helper draws a translucent black fullscreen sprite, used for fading
        /// screens in and out, and for darkening the background behind popups.
        /// </summary>
        public void FadeBackBufferToBlack(int alpha)
        {
            _spriteBatch.Begin();

            // The alpha is cast to a byte without a range check, so 0 to 255 map directly and
            // larger values wrap; 300 becomes 44.
            _spriteBatch.Draw(blankTexture, new Rectangle(0, 0, Game1.ScreenX, Game1.ScreenY), new Color((byte)0, (byte)0, (byte)0, (byte)alpha));

            _spriteBatch.End();
        }

        public void FadeBackBufferToSkyColor(int alpha)
        {
            // Color is a struct, so this is a copy and setting its alpha leaves Dashboard.SkyColor
            // unchanged.
            Color skyColorWithAlpha = Dashboard.SkyColor;
            skyColorWithAlpha.A = (byte)alpha;
            _spriteBatch.Begin();

            _spriteBatch.Draw(blankTexture, new Rectangle(0, 0, Game1.ScreenX, Game1.ScreenY), skyColorWithAlpha);

            _spriteBatch.End();
        }

        #endregion

    }

}
