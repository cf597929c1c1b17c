/*
 * Runs one playable demolition level. LoadContent reads a level file, plus an optional background
 * level, and builds blocks, ground, chains, welds, pickups, flora, tutorial messages and a
 * threshold from its named layers and custom properties; later loaders look up actors that earlier
 * ones created. Static Threshold and Actor events set the pass or fail state, and Update, Draw and
 * HandlePlayerInput all read it. Update advances bombs, actors, the rope spring and the win or
 * fail reaction effects, while input spends bombs, ropes and disintegrations and moves between
 * levels once a result exists. Dispose must run so the static event handlers are detached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Factories;
using FarseerGames.FarseerPhysics.Dynamics.Joints;
using FarseerGames.FarseerPhysics.Dynamics.Springs;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;

namespace PhysicsDemolition
{
    /// <summary>
    /// Screen for a single level. It works through inherited members such as _actors, _bombs,
    /// _camera, _cursor, PhysicsSimulator and the video player, and Dispose serves IDisposable by
    /// unhooking the static events this screen subscribes to.
    /// </summary>
    public class GameplayScreen : GameScreen, IDisposable
    {
        #region Constants

        /// <summary>
        /// Seconds the finale video takes to fade from transparent to opaque once its load delay
        /// has passed; also the starting value of _fadeInTimer.
        /// </summary>
        const float _fadeInTotalTime = 2f;

        #endregion Constants

        #region Fields

        /// <summary>
        /// Fetched from the game services in Initialize and hidden; it is only drawn through
        /// DrawBright while a bomb flash is running.
        /// </summary>
        BloomComponent _bloomComponent;

        /// <summary>
        /// Per-level weapon switches read from the level repository in LoadContent. A disabled
        /// weapon has its count forced to zero, and its HUD row and input handling are skipped.
        /// </summary>
        bool _bombsEnabled;
        bool _ropesEnabled;
        bool _disintsEnabled;

        Threshold _threshold;

	    /// <summary>
	    /// Recomputed near the end of every unpaused Update: true only when no bombs, ropes or
	    /// disintegrations remain and no bomb is still burning.
	    /// </summary>
	    bool _noWeaponsLeft = false;

        /// <summary>
        /// Game-clock milliseconds of the first and latest weapon use, set by
        /// UpdateWeaponUsageTime; zero means not yet recorded, which WeaponUsageTime relies on.
        /// </summary>
        float _weaponUsageTime_First = 0;
        float _weaponUsageTime_Last = 0;

		/// <summary>
		/// Raw bomb count behind the _bombsLeft property; writes go through the property so the
		/// cached HUD text stays in step.
		/// </summary>
		int _bombsLeft_Backer = 0;
		string _bombsLeftString;
		int _bombsLeftForAward = 0;

        /// <summary>
        /// Bombs placed but not yet exploded: incremented on placement and decremented in
        /// OnBomb_Timeout. A running fuse keeps NoWeaponsLeft false even when the bomb count is
        /// zero.
        /// </summary>
        int _bombsBurning = 0;
        /// <summary>
        /// Seconds of bloom flash left after an explosion; set to Dashboard.BombFlashTimeTotal in
        /// OnBomb_Timeout and counted down in Draw.
        /// </summary>
        float _bombFlashTimer = 0;

        int _disintsLeft_Backer = 0;
		string _disintsLeftString;
		int _disintsLeftForAward = 0;

		int _ropesLeft_Backer = 0;
		string _ropesLeftString;
		int _ropesLeftForAward = 0;

        /// <summary>
        /// Level number set by the constructor; assigning through the _currentLevelNumber property
        /// also pushes it to the repository and rebuilds the HUD label.
        /// </summary>
        int _currentLevelNumber_Backer;
        string _currentLevelNumberString;
        string _currentLevelTitle;

        LevelStatus _levelStatus_Backer;

        /// <summary>
        /// Tutorial messages parsed from the Messages layer; each holds a message ID and the source
        /// rectangle's top-left position.
        /// </summary>
        List<LevelMessage> _levelMessages = new List<LevelMessage>();

        Level _level;
        /// <summary>
        /// Set from the IsFinalLevel custom property; enables the finale video, the Complete!
        /// letter blocks and the Y-to-exit input.
        /// </summary>
        bool _levelIsFinale = false;
        /// <summary>
        /// Weather particle type from the background level's Weather property. It is only read when
        /// _levelHasWeather is true, which guards the .Value access in Update.
        /// </summary>
        ParticleEffectType? _levelWeatherParticleEffectType = null;
        bool _levelHasWeather = false;

        /// <summary>
        /// Counts down from _fadeInTotalTime once the finale video has played for _videoLoadTimer
        /// seconds; drives the video's alpha.
        /// </summary>
        float _fadeInTimer = _fadeInTotalTime;

        bool _videoHasStartedPlaying = false;

        /// <summary>
        /// Seconds after video playback starts before the fade-in begins; the video stays
        /// transparent until then.
        /// </summary>
        float _videoLoadTimer = 1f;
        /// <summary>
        /// Seconds the screen must be Active on a finale level before the video starts playing.
        /// </summary>
        float _videoInitialDelayTimer = 6f;

        /// <summary>
        /// Drawn separately after actors and chains so it sits in front of them; the layer loop in
        /// Draw skips it by name.
        /// </summary>
        Layer _foregroundLayer;

        /// <summary>
        /// True once a pass counts as a wipeout. It makes later failure events no-ops and drives
        /// the dancing blocks, fireworks, bonus score and the wipeout HUD line.
        /// </summary>
        bool _levelStatusWipeout;

        LevelStatusWipeoutReason _levelStatusWipeoutReason;

        LevelWipeoutMode _levelWipeoutMode;

        LevelStatusFailureReason _levelStatusFailureReason;

        public Texture2D _blankTexture;
        Texture2D _ropeHUDTexture;
        Texture2D _disintHUDTexture;
        Texture2D _wipeoutHUDTexture;
        Texture2D _gradientSkyTexture;
        Texture2D _chainTextureLink;
        Texture2D _chainTextureFront;

        /// <summary>
        /// Sky colours: the upper one clears the screen and the lower one tints the gradient
        /// texture. Both default to white unless the background level, or the main level when there
        /// is no background, sets them.
        /// </summary>
        Color _skyUpperColor;
        Color _skyLowerColor;

        /// <summary>
        /// Path items named Chain_ and Weld_ in the Main layer. LoadContent_MainBlocks collects
        /// them and LoadContent_ChainsWelds turns them into physics after every block exists.
        /// </summary>
        List<PathItem> _chainListAsPathItem = new List<PathItem>();
        List<PathItem> _weldListAsPathItem = new List<PathItem>();

        /// <summary>
        /// Horizontal offset factor for layers whose names end in Scroll; grows slowly in Draw and
        /// wraps from 14 to -14.
        /// </summary>
        float _motion;

        /// <summary>
        /// Physics chains built from _chainListAsPathItem; Draw walks their bodies to place the
        /// link and front sprites.
        /// </summary>
        List<Path> _chainListAsPath = new List<Path>();

        /// <summary>
        /// The active rope: a spring from the picked body to a world point that follows the cursor
        /// while B is held. Null when no rope is attached; DestroyRope disposes it and clears the
        /// field.
        /// </summary>
        FixedLinearSpring _mousePickSpring;
        Geom _pickedGeom;

        /// <summary>
        /// Cooldown that limits the stretch sound to about one play per half second while the rope
        /// is at 80% or more of its breakpoint.
        /// </summary>
        float _ropeAudioTimer = 0;

        /// <summary>
        /// Actor whose body the current rope is attached to, when the body's tag maps to an actor;
        /// DestroyRope clears its IsRoped flag.
        /// </summary>
        Actor _ropedActor;

        /// <summary>
        /// Texture centres, used as sprite origins so chain sprites rotate about their body
        /// positions.
        /// </summary>
        Vector2 _chainTextureFrontOrigin;
        Vector2 _chainTextureLinkOrigin;

        Texture2D _inactivityControllerDebugTexture;

        /// <summary>
        /// Caps the alarm sound for failure-block collisions at this many plays per screen
        /// instance.
        /// </summary>
        int _failureCollisionAudioRemaining = 2;

        protected ShaderLightDirection _shaderLightDirection;

        #endregion Fields

        #region Fields: Explosion timeout/reaction messages

        /// <summary>
        /// One-shot guards so each reaction (letter blocks plus sound) fires once per screen, even
        /// though its Update payload runs every frame.
        /// </summary>
        bool _runOnceWipeout;
        bool _runOnceFailure;
        bool _runOnceFinale;
        bool _runOnceHurry;
        bool _runOnceHurryMore;

        /// <summary>
        /// Delay before the first wipeout dance impulse; after each impulse it is reset to 1.7
        /// seconds.
        /// </summary>
        float _timerBetweenBlocksDancing = 0.8f;
        /// <summary>
        /// Countdowns for the two hurry messages. They only tick while the level is failed or
        /// passed with a wipeout, and the second starts only after the first message has appeared.
        /// </summary>
        float _timerBetweenHurryMessages = Dashboard.delayBetweenHurryMessages;
        float _timerBetweenHurryMoreMessages = 70f;
        /// <summary>
        /// Seconds since a weapon was last used; the idle sound plays each time this passes 40
        /// seconds.
        /// </summary>
        float _timerSinceLastWeapon = 0f;

        /// <summary>
        /// Firework types picked at random during the wipeout celebration; filled on the first
        /// wipeout frame.
        /// </summary>
        List<ParticleEffectType> _fireworkEffects = new List<ParticleEffectType>(4);

        /// <summary>
        /// Phrase pools for the letter-block reactions, filled by LoadContent_LetterBlockMessages;
        /// one entry is picked at random each time a reaction fires.
        /// </summary>
        List<string> LetterBlockMessage_Failure;
        List<string> LetterBlockMessage_Wipeout;
        List<string> LetterBlockMessage_Hurry;
        List<string> LetterBlockMessage_HurryMore;

        #endregion Fields: Explosion timeout/reaction messages

        #region Properties

        public bool BombsEnabled
        {
            get { return _bombsEnabled; }
            set { _bombsEnabled = value; }
        }
        public bool RopesEnabled
        {
            get { return _ropesEnabled; }
            set { _ropesEnabled = value; }
        }
        public bool DisintsEnabled
        {
            get { return _disintsEnabled; }
            set { _disintsEnabled = value; }
        }
        public Threshold Threshold
        {
            get { return _threshold; }
        }

	    public bool NoWeaponsLeft
        {
            get { return _noWeaponsLeft; }
        }

        /// <summary>
        /// Milliseconds between the first and the latest weapon use. Example: first use at 12000 ms
        /// and last at 13500 ms gives 1500. After a single use _weaponUsageTime_Last is still 0, so
        /// the Dashboard value for a single item is returned instead.
        /// </summary>
        public float WeaponUsageTime
        {
            get
            {
                if ((_weaponUsageTime_Last > 0) && (_weaponUsageTime_First > 0))
                    return _weaponUsageTime_Last - _weaponUsageTime_First;
                else
                    return Dashboard.WeaponUsageTimeForSingleItem;
            }
        }

		/// <summary>
		/// The setter also rebuilds the HUD text, e.g. 3 becomes "x 3", so DrawHUD draws cached
		/// strings instead of formatting counts every frame.
		/// </summary>
		int _bombsLeft
        {
            get { return _bombsLeft_Backer; }
            set
            {
                _bombsLeft_Backer = value;
                _bombsLeftString = "x " + _bombsLeft_Backer.ToString();
            }
        }

        int _disintsLeft
        {
            get { return _disintsLeft_Backer; }
            set
            {
                _disintsLeft_Backer = value;
                _disintsLeftString = "x " + _disintsLeft_Backer.ToString();
            }
        }

		int _ropesLeft
        {
            get { return _ropesLeft_Backer; }
            set
            {
                _ropesLeft_Backer = value;
                _ropesLeftString = "x " + _ropesLeft_Backer.ToString();
            }
        }

        /// <summary>
        /// Setting the number also writes it to the level repository and builds the HUD label as
        /// number, dot and title, e.g. 4 with title Bridge gives "4. Bridge". The title must
        /// already be loaded, which is why LoadContent reassigns the number after reading
        /// _level.Name.
        /// </summary>
        int _currentLevelNumber
        {
            get { return _currentLevelNumber_Backer; }
            set
            {
                _currentLevelNumber_Backer = value;

                _screenManager.LevelRepository.CurrentLevelNumber = value;

                _currentLevelNumberString = _currentLevelNumber_Backer.ToString() + ". " + CurrentLevelTitle;
            }
        }
        public string CurrentLevelTitle
        {
            get { return _currentLevelTitle; }
        }

        /// <summary>
        /// Internal write path for the level state; the public LevelStatus only exposes a getter.
        /// </summary>
        LevelStatus _levelStatus
        {
            get { return _levelStatus_Backer; }
            set { _levelStatus_Backer = value; }
        }
        public LevelStatus LevelStatus
        {
            get { return _levelStatus; }
        }

        #endregion Properties

        #region Initialization

        /// <summary>
        /// Writes the backing field directly, so the repository update and HUD label wait until
        /// LoadContent reassigns the number after the level title is known.
        /// </summary>
        public GameplayScreen(int level)
        {
            TransitionOnTime = TimeSpan.FromSeconds(0.4);
            TransitionOffTime = TimeSpan.FromSeconds(0.4);

            _currentLevelNumber_Backer = level;
        }

        /// <summary>
        /// Resets per-level state: camera player, a fresh physics simulator with its debug view,
        /// effects, score, combo, bloom and light direction.
        /// </summary>
        public override void Initialize()
        {
            //Request class members to initialize themselves
            base.Initialize();

            //Run helper class function to set camera background-friendly parameters
            _camera.ConfigureForGameplayUsage();

            // The camera follows the controlling player's input; with no controlling player it
            // falls back to player one.
            if (ControllingPlayer != null)
                _camera.ActivePlayerIndex = (PlayerIndex)ControllingPlayer;
            else
                _camera.ActivePlayerIndex = PlayerIndex.One;

            _levelStatus = LevelStatus.Playing;

            //Create physics simulator
            PhysicsSimulator = new PhysicsSimulator(new Vector2(0, Dashboard.Gravity));

            // The narrow-phase collider is the one chosen in the options menu.
            PhysicsSimulator.NarrowPhaseCollider = OptionsMenuScreen.FarseerNarrowPhaseCollider;

            PhysicsSimulator.BiasFactor = 0.05f;// - optimal balance for constraint weight damp versus jitter
            PhysicsSimulator.Iterations = 10;// - with 0.1f bias, lots of jitter, but there is strength in higher iterations (for precise joints), higher value
            PhysicsSimulator.MaxContactsToDetect = 4;
            PhysicsSimulator.MaxContactsToResolve = 2;
            PhysicsSimulator.AllowedPenetration = 0.1f;// - jitter comes from this value, with more jitter at a higher value
            PhysicsSimulator.FrictionType = FrictionType.Minimum;

            //Create and initialise the simulator view.  This is to render the farseer objects, like spinners.
            PhysicsSimulatorView = new PhysicsSimulatorView(PhysicsSimulator);
            PhysicsSimulatorView.PerformancePanelTopLeftOffset = new Vector2(180, -50);
            PhysicsSimulatorView.EnableEdgeView = true;

            // Starts clean: no bombs burning, no particle effects left from an earlier screen, and
            // score and combo reset to zero in the shared repository.
            _bombsBurning = 0;
            _screenManager.EffectsManager.DeleteAllEffects();
            _screenManager.LevelRepository.SetScoreAbsolute(0);
            _screenManager.LevelRepository.SetComboCounterAbsolute(0);

            _bloomComponent = (BloomComponent)Game1.GameServices.GetService(typeof(BloomComponent));
            _bloomComponent.Visible = false;

            // Created here but loaded at the end of LoadContent and updated every frame in Update.
            _shaderLightDirection = new ShaderLightDirection(new Vector2(600, 100), _screenManager, this);
        }

        void OnWeldJoint_Broke(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Builds the level. Order matters: block and ground actors must exist before chains and
        /// welds look up their bodies by name, and every named layer must be read before non-draw
        /// layers are pruned. The event handlers hooked here are removed in Dispose.
        /// </summary>
        public override void LoadContent()
        {
            base.LoadContent();

            // Static event: every failure-block collision reaches this screen until Dispose
            // removes the handler.
            Actor.EventFailureBlockCollision += OnActor_FailureBlockCollision;

            _blankTexture = _screenManager.ContentManager.Load<Texture2D>("Content/Textures/System/blank1x1");
            _ropeHUDTexture = _screenManager.ContentManager.Load<Texture2D>("Content/Textures/HUD/rope_hudB");
            _disintHUDTexture = _screenManager.ContentManager.Load<Texture2D>("Content/Textures/HUD/disint_hudB");
            _wipeoutHUDTexture = _screenManager.ContentManager.Load<Texture2D>("Content/Textures/Menus/GoldStar");
            _inactivityControllerDebugTexture = DrawingHelper.CreateRectangleTexture(ScreenManager.GraphicsDevice, 25, 25, Color.White, Color.Black);
            _gradientSkyTexture = DrawingHelper.CreateGradientTextureAlpha(ScreenManager.GraphicsDevice, 256);
            _chainTextureFront = _screenManager.ContentManager.Load<Texture2D>("Content/Textures/Levels/BridgeFront");
            _chainTextureFrontOrigin = new Vector2(_chainTextureFront.Width / 2f, _chainTextureFront.Height / 2f);
            _chainTextureLink = _screenManager.ContentManager.Load<Texture2D>("Content/Textures/Levels/BridgeLink");
            _chainTextureLinkOrigin = new Vector2(_chainTextureLink.Width / 2f, _chainTextureLink.Height / 2f);

            // The camera tracks the cursor's physics body.
            _camera.TrackingBody = _cursor.Body;

            // Half-second wait before the first rope-stretch sound can play.
            _ropeAudioTimer = 0.5f;

            // An empty Game1.LevelFilename means normal play by level number; otherwise that file
            // is loaded directly.
            if (Game1.LevelFilename == "")
            {
                _level = Level.FromFile(_screenManager.LevelRepository.GetLevelFilename(_currentLevelNumber), _screenManager.ContentManager);
            }
            else
            {
                _level = Level.FromFile(Game1.LevelFilename, _screenManager.ContentManager);
            }

            _skyUpperColor = Color.White;
            _skyLowerColor = Color.White;

            // An optional Background property names a second level file whose layers, sky colours
            // and weather are used; without it, the sky colours come from the main level itself.
            string backgroundName = null;
            _level.GetCustomProperty("Background", ref backgroundName);
            if (backgroundName != null)
            {
                // The background file is resolved through the repository from the property's name.
                Level level = Level.FromFile(_screenManager.LevelRepository.GetBackgroundFilename(backgroundName), _screenManager.ContentManager);

                // We want all the background layer(s) below main level layers
                _level.Layers.InsertRange(0, level.Layers);

                level.GetCustomProperty("SkyUpperColor", ref _skyUpperColor);
                level.GetCustomProperty("SkyLowerColor", ref _skyLowerColor);

                string weatherParticleEffectString = string.Empty;
                _levelWeatherParticleEffectType = null;
                if (level.GetCustomProperty("Weather", ref weatherParticleEffectString))
                {
                    // Weather text is parsed case-insensitively into a particle type; a name
                    // outside the enum makes Enum.Parse throw.
                    _levelWeatherParticleEffectType = (ParticleEffectType)Enum.Parse(typeof(ParticleEffectType), weatherParticleEffectString, true);

                    _levelHasWeather = true;
                }
            }
            else
            {
                _level.GetCustomProperty("SkyUpperColor", ref _skyUpperColor);
                _level.GetCustomProperty("SkyLowerColor", ref _skyLowerColor);
            }

            _currentLevelTitle = _level.Name;
            // Reassigning through the property, now that the title is known, pushes the number to
            // the repository and builds the HUD label.
            _currentLevelNumber = _currentLevelNumber_Backer;

            // FreezeAtStartup keeps physics off until the first weapon use calls
            // ActivatePhysicsIfNotActive.
            bool freezeAtStartup = false;
            _level.GetCustomProperty("FreezeAtStartup", ref freezeAtStartup);
            if (freezeAtStartup)
                PhysicsSimulator.Enabled = false;
            else
                PhysicsSimulator.Enabled = true;

            //Threshold
            RectangleItem thresholdItem = (RectangleItem)_level.GetLayerByName("Main").GetItemByName("Threshold");

            // The threshold comes from the Main layer rectangle named Threshold, which
            // LoadContent_MainBlocks skips. The stillness check stays on unless
            // SuccessNeedsStillnessCheck is set to false.
            bool successNeedsStillnessCheck = true;
            _level.GetCustomProperty("SuccessNeedsStillnessCheck", ref successNeedsStillnessCheck);

            Threshold threshold = new Threshold(new Vector2(thresholdItem.Position.X, thresholdItem.Position.Y),
                successNeedsStillnessCheck,
                PhysicsSimulator, this, _screenManager);
            // The threshold ends 20 units past the rectangle's right edge: a rectangle at x 100
            // with width 300 ends at x 420, at the same y.
            threshold.EndPosition = new Vector2(thresholdItem.Position.X + thresholdItem.Width + 20, thresholdItem.Position.Y);
            threshold.Load(null, null);
            _threshold = threshold;
            // The threshold is also added as an actor so it is updated and drawn with the rest.
            _actors.Add(threshold);

            //Subscribed for threshold
            Threshold.EventOnLevelFailed += OnThreshold_LevelFailed;
            Threshold.EventOnLevelPassed += OnThreshold_LevelPassed;

            // Counts reset first so a level without the property gets zero. Each property is a
            // Vector2 whose X is the starting count and Y the award count; e.g. Bombs (3, 1) gives
            // three bombs and an award count of one. The int cast truncates fractions.
            _bombsLeft = 0;
            _bombsLeftForAward = 0;
			_ropesLeft = 0;
			_ropesLeftForAward = 0;
            _disintsLeft = 0;
            _disintsLeftForAward = 0;
            Vector2 bombs = Vector2.Zero;
            Vector2 ropes = Vector2.Zero;
            Vector2 disints = Vector2.Zero;
			if (_level.GetCustomProperty("Bombs", ref bombs))
            {
                _bombsLeft = (int)bombs.X;
                _bombsLeftForAward = (int)bombs.Y;
            }
			if (_level.GetCustomProperty("Ropes", ref ropes))
            {
	            _ropesLeft = (int)ropes.X;
			    _ropesLeftForAward = (int)ropes.Y;
			}
            if (_level.GetCustomProperty("Disints", ref disints))
            {
                _disintsLeft = (int)disints.X;
                _disintsLeftForAward = (int)disints.Y;
            }

            // WipeoutMode defaults to Normal; the text is parsed case-insensitively.
            string levelWipeoutModeText = string.Empty;
            _levelWipeoutMode = LevelWipeoutMode.Normal;
            if (_level.GetCustomProperty("WipeoutMode", ref levelWipeoutModeText))
            {
                _levelWipeoutMode = (LevelWipeoutMode)Enum.Parse(typeof(LevelWipeoutMode), levelWipeoutModeText, true);
            }

            // Weapon availability comes from the repository per level, and a disabled weapon loses
            // any count the level file gave it.
            _ropesEnabled = _screenManager.LevelRepository.GetLevelWeaponStatus(_currentLevelNumber, WeaponType.Rope);
            _bombsEnabled = _screenManager.LevelRepository.GetLevelWeaponStatus(_currentLevelNumber, WeaponType.Bomb);
            _disintsEnabled = _screenManager.LevelRepository.GetLevelWeaponStatus(_currentLevelNumber, WeaponType.Disint);

            if (!_ropesEnabled)
                _ropesLeft = 0;
            if (!_bombsEnabled)
                _bombsLeft = 0;
            if (!_disintsEnabled)
                _disintsLeft = 0;

            _levelIsFinale = false;
            // GetCustomProperty leaves the false default in place when IsFinalLevel is absent.
            _level.GetCustomProperty("IsFinalLevel", ref _levelIsFinale);

            //Main blocks
            LoadContent_MainBlocks();

            //Ground blocks
            LoadContent_GroundBlocks();

            // Kept in a field so Draw can render it after the actors.
            _foregroundLayer = _level.GetLayerByName("Draw_Foreground");

            //Chains, welds
            LoadContent_ChainsWelds();

            //Messages
            Layer messages = _level.GetLayerByName("Messages");
            // The Messages layer is optional.
            if (messages != null)
            {
                foreach (Item item in messages.Items)
                {
                    if (item is RectangleItem)
                    {
                        RectangleItem rectangleItem = (RectangleItem)item;
                        float xPos = rectangleItem.Position.X;
                        float yPos = rectangleItem.Position.Y;

                        LevelMessage levelMessage = new LevelMessage();
                        
                        // Only the part of the name before the first underscore picks the message
                        // ID, so several rectangles can share one: IntroductionBomb_2 parses as
                        // IntroductionBomb. A name with no underscore, or one that starts with an
                        // underscore, is used whole.
                        int underscoreIndex = rectangleItem.Name.IndexOf('_');
                        string nameBeforeUnderscore;
                        if (underscoreIndex > 0)
                            nameBeforeUnderscore = rectangleItem.Name.Substring(0, underscoreIndex);
                        else
                            nameBeforeUnderscore = rectangleItem.Name;
                        levelMessage.MessageID = (MessageID)Enum.Parse(typeof(MessageID), nameBeforeUnderscore, true);
                        // The rectangle's top-left corner is kept; the NoDemolish messages draw at
                        // this position.
                        levelMessage.Position = new Vector2(xPos, yPos);
                        _levelMessages.Add(levelMessage);
                    }
                }
            }

            //Pickups
            LoadContent_Pickups();

            //Flora
            LoadContent_Flora();

            // Prunes layers with Level.DoesNotBeginWithDraw, after every loader has read its layer
            // by name; the remaining layers are what Draw iterates.
            _level.Layers.RemoveAll(Level.DoesNotBeginWithDraw);

            LoadContent_LetterBlockMessages();

            //Prepare video for preview screen
            if (_levelIsFinale)
            {
                // Finale levels preload the ending video and its border; playback waits for the
                // delay in UpdatePayloadFinale.
                _video = _screenManager.ContentManager.Load<Video>("Content/Video/RenderEnd-1");
                _videoPlayer.IsLooped = false;
                _videoPlayer.IsMuted = false;
                _videoBorderTexture = _screenManager.ContentManager.Load<Texture2D>("Content/Textures/Menus/menu_panel_border_large");
            }

            _shaderLightDirection.Load();
        }

        /// <summary>
        /// Phrase pools for the letter-block reactions; CreateLetterBlocks spells one chosen at
        /// random.
        /// </summary>
        void LoadContent_LetterBlockMessages()
        {
            LetterBlockMessage_Failure = new List<string> { "Loser :-(", "Failed :o(", "Abject Failure" };
            LetterBlockMessage_Wipeout = new List<string> { "Wipeout! :o)", "Well done!", "Yippee :-)", "You rock!", "Gerbil Wizard" };
            LetterBlockMessage_Hurry = new List<string> { "No rush...", "Hurry up!", "Press Y :-)" };
            LetterBlockMessage_HurryMore = new List<string> { "Do it!", "C'mon!" };
        }

        /// <summary>
        /// Creates a Flora actor for each texture item in the optional Flora layer, with its kind
        /// chosen by texture file name; positions use the item position directly, not a centre.
        /// </summary>
        void LoadContent_Flora()
        {
            Layer layer = _level.GetLayerByName("Flora");

            if (layer == null)
                return;

            foreach (Item item in layer.Items)
            {
                if (item is TextureItem)
                {
                    TextureItem texItem = (TextureItem)item;
                    float xPos = texItem.Position.X;
                    float yPos = texItem.Position.Y;
                    FloraType floraType = GetFloraType(texItem.texture_filename);
                    Flora flora = new Flora("Flora", xPos, yPos, floraType, texItem.Scale, PhysicsSimulator, this, _screenManager);
                    flora.Load(texItem.texture, null);
                    // Back-reference from the physics body to its actor, so code holding only the
                    // body can reach the owner.
                    flora.Body.ActorOwningThisBody = flora;
                    _actors.Add(flora);
                }
            }
        }

        /// <summary>
        /// Maps a prop texture file name to its flora kind; any unlisted name falls back to
        /// Watermelon.
        /// </summary>
        private FloraType GetFloraType(string textureFilename)
        {
            switch (textureFilename)
            {
                case "GrassProps-B.png":
                    return FloraType.Watermelon;
                case "GrassProps-C.png":
                    return FloraType.Pumpkin;
                case "MountProps-A.png":
                    return FloraType.Penguin;
                case "IslePropsAsm.png":
                    return FloraType.Skull;
                case "IslePropsBsm.png":
                    return FloraType.Chest;
            }
            return FloraType.Watermelon;
        }

        /// <summary>
        /// Turns each rectangle in the optional Pickups layer into a Pickup at the rectangle's
        /// centre. Example: top-left (100, 50) with size 40 by 20 gives (120, 60). PickupType
        /// defaults to Bomb when the property is absent.
        /// </summary>
        void LoadContent_Pickups()
        {
            Layer layer = _level.GetLayerByName("Pickups");

            if (layer == null)
                return;

            foreach (Item item in layer.Items)
            {
                if (item is RectangleItem)
                {
                    RectangleItem rectangleItem = (RectangleItem)item;
                    float xPos = rectangleItem.Position.X + (rectangleItem.Width * 0.5f);
                    float yPos = rectangleItem.Position.Y + (rectangleItem.Height * 0.5f);
                    PickupType pickupType = PickupType.Bomb;
                    string pickupAsString = null;
                    if (rectangleItem.GetCustomProperty("PickupType", ref pickupAsString))
                    {
                        pickupType = (PickupType)Enum.Parse(typeof(PickupType), pickupAsString, true);
                    }
                    Pickup pickup = new Pickup(rectangleItem.Name, xPos, yPos, pickupType, PhysicsSimulator, this, _screenManager);
                    pickup.Load(null, null);
                    _actors.Add(pickup);
                }
            }
        }

        /// <summary>
        /// Builds physics for the deferred Chain_ and Weld_ paths. Each path's start and second
        /// world point are matched against rectangles in Main, then Draw_Ground; a hit also returns
        /// the point's local offset through loc.
        /// </summary>
        void LoadContent_ChainsWelds()
        {
            foreach (PathItem chainPathItem in _chainListAsPathItem)
            {
                Vector2 pos1 = chainPathItem.Position;
                Vector2 loc1 = Vector2.Zero;
                // Only the path's first two points are used as its ends.
                Vector2 pos2 = chainPathItem.WorldPoints[1];
                Vector2 loc2 = Vector2.Zero;

                RectangleItem anchor1 = _level.GetLayerByName("Main").GetRectItemByIntersectingPoint(pos1, ref loc1);
                RectangleItem anchor2 = _level.GetLayerByName("Main").GetRectItemByIntersectingPoint(pos2, ref loc2);

                // When Main has no rectangle under an end, the ground layer is searched, so an end
                // can attach to ground.
                if (anchor1 == null)
                    anchor1 = _level.GetLayerByName("Draw_Ground").GetRectItemByIntersectingPoint(pos1, ref loc1);
                if (anchor2 == null)
                    anchor2 = _level.GetLayerByName("Draw_Ground").GetRectItemByIntersectingPoint(pos2, ref loc2);

                Color borderColor = Dashboard.GameDefaultPrimitiveBorderColor;
                chainPathItem.GetCustomProperty("BorderColor", ref borderColor);

                Color fillColor;
                // The editor's default colour is replaced by the game default; any other line
                // colour is kept.
                if (chainPathItem.LineColor == Dashboard.GleedDefaultPrimitiveColor)
                    fillColor = Dashboard.GameDefaultPrimitiveColor;
                else
                    fillColor = chainPathItem.LineColor;

                // Breakpoint defaults to float.MaxValue when the path does not set one.
                float breakpoint = float.MaxValue;
                chainPathItem.GetCustomProperty("Breakpoint", ref breakpoint);

                // Chain bodies are excluded from the stillness check unless the path sets
                // IsIgnoredByThreshold to false.
                bool ignoreDuringStillnessCheck = true;
                chainPathItem.GetCustomProperty("IsIgnoredByThreshold", ref ignoreDuringStillnessCheck);
                
                // Both ends are moved 20 units toward each other along the path. Example: ends (0,
                // 0) and (100, 0) give a chain from (20, 0) to (80, 0).
                Vector2 endOffset = pos2 - pos1;
                endOffset.Normalize();
                endOffset = endOffset * 20f;
                Vector2 pos1New = pos1 + endOffset;
                Vector2 pos2New = pos2 - endOffset;

                Path path = ComplexFactory.Instance.CreateChain(PhysicsSimulator, pos1New, pos2New, 20, 10f, 0.2f, false, false, LinkType.RevoluteJoint, ignoreDuringStillnessCheck);
                path.CreateGeoms(PhysicsSimulator, 1);
                // Stored for Draw, which renders each chain body.
                _chainListAsPath.Add(path);

                // Each end is pinned with a revolute joint to the anchor actor's body, at the
                // point under the path end. An end with no anchor rectangle or no matching body is
                // left free.
                if (anchor1 != null)
                {
                    Body body1 = _actors.GetActorBodyWithBodyTag(anchor1.Name);
                    if (body1 != null)
                    {
                        // The first chain body joins the first anchor; the last body joins the
                        // second.
                        RevoluteJoint rJoint1 = JointFactory.Instance.CreateRevoluteJoint(PhysicsSimulator, path.Bodies[0], body1, body1.Position + loc1);
                        rJoint1.Breakpoint = breakpoint;
                    }
                }

                if (anchor2 != null)
                {
                    Body body2 = _actors.GetActorBodyWithBodyTag(anchor2.Name);
                    if (body2 != null)
                    {
                        RevoluteJoint rJoint2 = JointFactory.Instance.CreateRevoluteJoint(PhysicsSimulator, path.Bodies[path.Bodies.Count - 1], body2, body2.Position + loc2);
                        rJoint2.Breakpoint = breakpoint;
                    }
                }
            }

            foreach (PathItem weldPathItem in _weldListAsPathItem)
            {
                Vector2 pos1 = weldPathItem.Position;
                Vector2 loc1 = Vector2.Zero;
                Vector2 pos2 = weldPathItem.WorldPoints[1];
                Vector2 loc2 = Vector2.Zero;

                RectangleItem anchor1 = _level.GetLayerByName("Main").GetRectItemByIntersectingPoint(pos1, ref loc1);
                RectangleItem anchor2 = _level.GetLayerByName("Main").GetRectItemByIntersectingPoint(pos2, ref loc2);

                if (anchor1 == null)
                    anchor1 = _level.GetLayerByName("Draw_Ground").GetRectItemByIntersectingPoint(pos1, ref loc1);
                if (anchor2 == null)
                    anchor2 = _level.GetLayerByName("Draw_Ground").GetRectItemByIntersectingPoint(pos2, ref loc2);

                float breakpoint = float.MaxValue;
                weldPathItem.GetCustomProperty("Breakpoint", ref breakpoint);

                // Welds join the two anchor bodies at the midpoint of the path ends: (0, 0) and
                // (40, 10) weld at (20, 5). Anchor actors are also flagged IsWelded.
                Vector2 weldPoint = pos1 + (pos2 - pos1) / 2f;

                Body anchorBody1 = null;
                Body anchorBody2 = null;

                if (anchor1 != null)
                {
                    anchorBody1 = _actors.GetActorBodyWithBodyTag(anchor1.Name);
                    Actor actor = _actors.GetActorWithBodyTag(anchor1.Name);
                    if (actor != null)
                        actor.IsWelded = true;
                }

                if (anchor2 != null)
                {
                    anchorBody2 = _actors.GetActorBodyWithBodyTag(anchor2.Name);
                    Actor actor = _actors.GetActorWithBodyTag(anchor2.Name);
                    if (actor != null)
                        actor.IsWelded = true;
                }

                WeldJoint weldJoint = new WeldJoint(anchorBody1, anchorBody2, weldPoint);
                weldJoint.Breakpoint = breakpoint;
                weldJoint.Broke += OnWeldJoint_Broke;
                PhysicsSimulator.Add(weldJoint);
            }
        }

        /// <summary>
        /// Turns every Draw_Ground item into a Ground actor: rectangles are placed by their centre,
        /// paths by their position plus local points.
        /// </summary>
        void LoadContent_GroundBlocks()
        {
            foreach (Item item in _level.GetLayerByName("Draw_Ground").Items)
            {
                Ground ground = null;

                if (item is RectangleItem)
                {
                    RectangleItem rectangleItem = (RectangleItem)item;
                    float xPos = rectangleItem.Position.X + (rectangleItem.Width * 0.5f);
                    float yPos = rectangleItem.Position.Y + (rectangleItem.Height * 0.5f);
                    bool failureIndicator = false;
                    // A name starting with Fail marks failure ground. IsDrawn and IsGeom default
                    // to true and friction defaults to Dashboard.GroundFriction.
                    if (rectangleItem.Name.StartsWith("Fail"))
                        failureIndicator = true;
                    bool isDrawn = true;
                    rectangleItem.GetCustomProperty("IsDrawn", ref isDrawn);
                    bool isGeom = true;
                    rectangleItem.GetCustomProperty("IsGeom", ref isGeom);
                    float friction = Dashboard.GroundFriction;
                    rectangleItem.GetCustomProperty("Friction", ref friction);
                    Color borderColor = Dashboard.GameDefaultPrimitiveBorderColor;
                    rectangleItem.GetCustomProperty("BorderColor", ref borderColor);

                    Color fillColor;
                    if (rectangleItem.FillColor == Dashboard.GleedDefaultPrimitiveColor)
                        fillColor = Dashboard.GameDefaultPrimitiveColor;
                    else
                        fillColor = rectangleItem.FillColor;

                    // The gradient's lower colour defaults to the fill, which gives a flat colour.
                    Color gradientLowerColor = fillColor;
                    rectangleItem.GetCustomProperty("GradiantLowerColor", ref gradientLowerColor);

                    ground = new Ground(item.Name, xPos, yPos,
                        rectangleItem.Width, rectangleItem.Height, isDrawn, failureIndicator, isGeom, friction, fillColor, gradientLowerColor, borderColor,
                        PhysicsSimulator, this, _screenManager, CollisionCategory.All);

                    ground.Load(null, null);
                    _actors.Add(ground);
                }
                // Path items are not centred; their local points describe the outline relative to
                // the position.
                if (item is PathItem)
                {
                    PathItem pathItem = (PathItem)item;
                    float xPos = pathItem.Position.X;
                    float yPos = pathItem.Position.Y;
                    Vertices localPoints = new Vertices(pathItem.LocalPoints);
                    bool failureIndicator = false;
                    if (pathItem.Name.StartsWith("Fail"))
                        failureIndicator = true;
                    bool isDrawn = true;
                    pathItem.GetCustomProperty("IsDrawn", ref isDrawn);
                    bool isGeom = true;
                    pathItem.GetCustomProperty("IsGeom", ref isGeom);
                    float friction = Dashboard.GroundFriction;
                    pathItem.GetCustomProperty("Friction", ref friction);
                    Color borderColor = Dashboard.GameDefaultPrimitiveBorderColor;
                    pathItem.GetCustomProperty("BorderColor", ref borderColor);

                    Color fillColor;
                    if (pathItem.LineColor == Dashboard.GleedDefaultPrimitiveColor)
                        fillColor = Dashboard.GameDefaultPrimitiveColor;
                    else
                        fillColor = pathItem.LineColor;

                    Color gradientLowerColor = fillColor;
                    pathItem.GetCustomProperty("GradiantLowerColor", ref gradientLowerColor);

                    ground = new Ground(item.Name, xPos, yPos,
                        isDrawn, localPoints, failureIndicator, isGeom, friction, fillColor, gradientLowerColor, borderColor,
                        PhysicsSimulator, this, _screenManager);

                    ground.Load(null, null);

                    _actors.Add(ground);
                }
            }
        }

        /// <summary>
        /// Creates a Block for every Main rectangle except Threshold, and defers Chain_ and Weld_
        /// paths to LoadContent_ChainsWelds.
        /// </summary>
        void LoadContent_MainBlocks()
        {
            foreach (Item item in _level.GetLayerByName("Main").Items)
            {
                if (item is RectangleItem)
                {
                    if (item.Name == "Threshold")
                        continue;

                    RectangleItem rectangleItem = (RectangleItem)item;
                    float xPos = rectangleItem.Position.X + (rectangleItem.Width * 0.5f);
                    float yPos = rectangleItem.Position.Y + (rectangleItem.Height * 0.5f);

                    // Material and BlockStyle default to Steel and Rectangle; when present they
                    // are parsed case-insensitively.
                    Material material = Material.Steel;
                    string materialAsString = null;
                    if (rectangleItem.GetCustomProperty("Material", ref materialAsString))
                    {
                        material = (Material)Enum.Parse(typeof(Material), materialAsString, true);
                    }

                    BlockStyle blockStyle = BlockStyle.Rectangle;
                    string blockStyleAsString = null;
                    if (rectangleItem.GetCustomProperty("BlockStyle", ref blockStyleAsString))
                    {
                        blockStyle = (BlockStyle)Enum.Parse(typeof(BlockStyle), blockStyleAsString, true);
                    }

                    Color borderColor = Dashboard.GameDefaultPrimitiveBorderColor;
                    rectangleItem.GetCustomProperty("BorderColor", ref borderColor);

                    // Mass is read as a Vector2 and only X is used; when the property is absent it
                    // stays 0.
                    Vector2 massObject = Vector2.Zero;
                    rectangleItem.GetCustomProperty("Mass", ref massObject);
                    float mass = massObject.X;

                    Color fillColor;
                    if (rectangleItem.FillColor == Dashboard.GleedDefaultPrimitiveColor)
                        fillColor = Dashboard.GameDefaultPrimitiveColor;
                    else
                        fillColor = rectangleItem.FillColor;

                    bool failureIndicator = false;
                    if (rectangleItem.Name.StartsWith("Fail"))
                        failureIndicator = true;

                    // Blocks take part in the stillness check unless IsIgnoredByThreshold is set;
                    // planks are excluded further down.
                    bool ignoreDuringStillnessCheck = false;
                    rectangleItem.GetCustomProperty("IsIgnoredByThreshold", ref ignoreDuringStillnessCheck);

                    // Personality is resolved with later steps winning: Gerbil by default, Letter
                    // when a Letter property exists, then Plank, IronGerbil, FailureGerbil for
                    // Fail-named pyramid or rectangle blocks, and finally an explicit
                    // BlockPersonality property.
                    BlockPersonality blockPersonality = BlockPersonality.Gerbil;
                    string letters = string.Empty;
                    char letter = ' ';
                    // Only the first character of the Letter property is kept.
                    if (rectangleItem.GetCustomProperty("Letter", ref letters))
                    {
                        blockPersonality = BlockPersonality.Letter;
                        letter = letters[0];
                    }

                    bool isPlank = false;
                    rectangleItem.GetCustomProperty("IsPlank", ref isPlank);
                    if (isPlank)
                        blockPersonality = BlockPersonality.Plank;

                    bool isIronGerbil = false;
                    rectangleItem.GetCustomProperty("IsIronGerbil", ref isIronGerbil);
                    if (isIronGerbil)
                        blockPersonality = BlockPersonality.IronGerbil;

                    if (failureIndicator)
                    {
                        // Fail-named blocks of other styles keep whatever personality the earlier
                        // steps gave them.
                        if ((blockStyle == BlockStyle.Pyramid) || (blockStyle == BlockStyle.Rectangle))
                            blockPersonality = BlockPersonality.FailureGerbil;
                    }

                    string blockPersonalityString = null;
                    if (rectangleItem.GetCustomProperty("BlockPersonality", ref blockPersonalityString))
                    {
                        blockPersonality = (BlockPersonality)Enum.Parse(typeof(BlockPersonality), blockPersonalityString, true);
                    }

                    // Checked after the explicit BlockPersonality property, so a plank from either
                    // source has ignoreDuringStillnessCheck forced on.
                    if (blockPersonality == BlockPersonality.Plank)
                        ignoreDuringStillnessCheck = true;

                    Block block = new Block(rectangleItem.Name, xPos, yPos, rectangleItem.Width, rectangleItem.Height,
                        blockStyle, material, mass, fillColor, borderColor, failureIndicator, ignoreDuringStillnessCheck, blockPersonality, letter, PhysicsSimulator, this, _screenManager, CollisionCategory.All);
                    block.Load(null, null);
                    block.Body.ActorOwningThisBody = block;
                    _actors.Add(block);

                    // Optional Pin: a fixed revolute joint at the block centre plus the pin
                    // offset, with Breakpoint defaulting to Dashboard.JointBreakpointForPins.
                    // Example: a block at (200, 300) with Pin (0, -20) pivots at (200, 280).
                    float breakpoint = Dashboard.JointBreakpointForPins;
                    rectangleItem.GetCustomProperty("Breakpoint", ref breakpoint);

                    Vector2 pin = Vector2.Zero;
                    if (rectangleItem.GetCustomProperty("Pin", ref pin))
                    {
                        Vector2 anchorPos = new Vector2(block.Position.X + pin.X, block.Position.Y + pin.Y);
                        FixedRevoluteJoint fJoint = JointFactory.Instance.CreateFixedRevoluteJoint(PhysicsSimulator, block.Body, anchorPos);
                        fJoint.Breakpoint = breakpoint;
                    }
                }
                if (item is PathItem)
                {
                    PathItem pathItem = (PathItem)item;

                    // The name prefix decides how a path is used; a path matching neither prefix
                    // is ignored.
                    if (pathItem.Name.StartsWith("Chain_"))
                    {
                        _chainListAsPathItem.Add(pathItem);
                    }

                    if (pathItem.Name.StartsWith("Weld_"))
                    {
                        _weldListAsPathItem.Add(pathItem);
                    }
                }
            }
        }

        void OnJointBroken(object sender, EventArgs e)
        {
            Logging.WriteLine("Event fired");
        }

        #endregion Initialization

        #region UnloadContent

        /// <summary>
        /// Dispose runs first, detaching static handlers and disposing actors, and only then does
        /// the base unload.
        /// </summary>
        public override void UnloadContent()
        {
            Dispose();

            //Let base free unmanaged resources and other belongings
            base.UnloadContent();
        }

        #endregion UnloadContent

        #region Update

        /// <summary>
        /// Per-frame game logic. Nothing runs while the game is paused, so every timer here stops
        /// as well.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            if (_screenManager.IsGamePaused)
                return;

            float elapsedTime = (float)gameTime.ElapsedGameTime.TotalSeconds;

            _ropeAudioTimer -= elapsedTime;

            // A weather effect spawns whenever the random value exceeds 0.95, at a fixed point
            // above the top edge.
            if (_levelHasWeather && RandomHelper.NextFloat() > 0.95f)
            {
                _screenManager.EffectsManager.CreateParticleEffect(_levelWeatherParticleEffectType.Value, new Vector2(620, -60));
            }

            _timerSinceLastWeapon += elapsedTime;

            // After 40 seconds with no weapon use, the idle sound plays and the count restarts.
            if (_timerSinceLastWeapon > 40)
            {
                _screenManager.AudioManager.PlaySound(SoundItemID.BlockIdle, 1f, 0, 0f);
                _timerSinceLastWeapon = 0;
            }

            // The warp post-process receives the camera matrix each frame.
            _screenManager.WarpPostProcess.Update(gameTime, _camera.CameraMatrix);

            // Iterated from the end, which keeps indexes valid if a bomb is removed from _bombs
            // during the loop, as OnBomb_Timeout does.
            for (int i = _bombs.Count - 1; i >= 0; i--)
            {
                _bombs[i].Update(gameTime);
            }
            foreach (Actor actor in _actors)
            {
                actor.Update(elapsedTime);
            }

            // During a wipeout, Gerbil blocks get a shove 0.8 seconds in, and every 1.7 seconds
            // after that.
            if (_levelStatusWipeout)
            {
                _timerBetweenBlocksDancing -= elapsedTime;

                if (_timerBetweenBlocksDancing < 0)
                {
                    foreach (Actor actor in _actors)
                    {
                        UpdatePayloadBlocksDancing(actor, elapsedTime);
                    }

                    _timerBetweenBlocksDancing = 1.7f;
                }
            }

            //Add mouse spring breakage effects
            if (_mousePickSpring != null)
            {
                // Rope strain as a whole percentage of the breakpoint. With the 185 breakpoint, a
                // spring error of 148 gives 80, the point where the stretch sound starts.
                int error = (int)((_mousePickSpring.SpringError / _mousePickSpring.Breakpoint) * 100);

                if (error >= 80 && _ropeAudioTimer < 0)
                {
                    _screenManager.AudioManager.PlaySound(SoundItemID.RopeStretch, 1f, 0, 0f);
                    _ropeAudioTimer = 0.5f;
                }

                // Past the breakpoint the rope snaps: a sound plays, seven particle bursts are
                // spaced evenly from the body end to the cursor end (i / 6 runs from 0 to 1), and
                // DestroyRope then counts the rope as used.
                if (_mousePickSpring.SpringError > _mousePickSpring.Breakpoint)
                {
                    _screenManager.AudioManager.PlaySound(SoundItemID.RopeSnap, 1f, 0, 0f);

                    Vector2 startPos = _mousePickSpring.Body.GetWorldPosition(_mousePickSpring.BodyAttachPoint);
                    Vector2 endPos = _mousePickSpring.WorldAttachPoint;
                    for (int i = 0; i < 7; i++)
                    {
                        Vector2 pos = Vector2.Lerp(startPos, endPos, i / 6f);
                        _screenManager.EffectsManager.CreateParticleEffect(ParticleEffectType.RopeSnap_01, pos);
                    }

                    DestroyRope();
                }
            }

            // Reaction payloads: each fires its letter blocks and sound once through its _runOnce
            // flag, while the wipeout fireworks and the finale video keep running every frame.
            if (_levelStatusWipeout)
            {
                UpdatePayloadWipeout();
            }

            if (_levelStatus == LevelStatus.Failed)
            {
                UpdatePayloadFailure();
            }

            if (_levelIsFinale)
            {
                UpdatePayloadFinale(elapsedTime);
            }

            // Hurry messages only start once the level is failed or passed with a wipeout; the
            // second message waits until the first has shown.
            if (_levelStatusWipeout || (_levelStatus == LevelStatus.Failed))
            {
                UpdatePayloadHurry(elapsedTime);

                if (_runOnceHurry)
                {
                    UpdatePayloadHurryMore(elapsedTime);
                }
            }

            //Gameplay cleanup
            _noWeaponsLeft = false;
            // A burning bomb still counts as a weapon in play.
            if ((_ropesLeft == 0) && (_bombsLeft == 0) && (_bombsBurning == 0) && (_disintsLeft == 0))
                _noWeaponsLeft = true;

            _shaderLightDirection.Update(gameTime);

            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // PostUpdate runs after the base update. Cull and RemoveInactive then prune the actor
            // list; disintegrated actors were marked inactive for this step.
            foreach (Actor actor in _actors)
            {
                actor.PostUpdate(elapsedTime);
            }
            _actors.Cull();
            _actors.RemoveInactive();
        }

        /// <summary>
        /// Only Gerbil blocks dance: each gets a force of -4000 on y, applied at a random vertical
        /// offset from its centre.
        /// </summary>
        private void UpdatePayloadBlocksDancing(Actor actor, float elapsedTime)
        {
            if (actor is Block)
            {
                Block block = actor as Block;

                if (block.BlockPersonality == BlockPersonality.Gerbil)
                {
                    Vector2 force = new Vector2(0f, -4000);
                    block.Body.ApplyForceAtLocalPoint(force, new Vector2(0f, RandomHelper.NextInt(-10, 10)));
                }
            }
        }

        /// <summary>
        /// Fires the first hurry message once Dashboard.delayBetweenHurryMessages seconds have
        /// passed since the result. The timer is reset, but _runOnceHurry stops it from firing
        /// again.
        /// </summary>
        private void UpdatePayloadHurry(float elapsedTime)
        {
            _timerBetweenHurryMessages -= elapsedTime;

            if (!_runOnceHurry)
            {
                if (_timerBetweenHurryMessages < 0)
                {
                    CreateLetterBlocks(LetterBlockMessage_Hurry.GetRandomEntry(), _screenManager.CurveWobble);
                    _screenManager.AudioManager.PlaySound(SoundItemID.Hurry, 1f, 0, 0f);
                    _runOnceHurry = true;
                    _timerBetweenHurryMessages = Dashboard.delayBetweenHurryMessages;
                }
            }
        }

        /// <summary>
        /// Same pattern for the second message, 70 seconds after the first has shown.
        /// </summary>
        private void UpdatePayloadHurryMore(float elapsedTime)
        {
            _timerBetweenHurryMoreMessages -= elapsedTime;

            if (!_runOnceHurryMore)
            {
                if (_timerBetweenHurryMoreMessages < 0)
                {
                    CreateLetterBlocks(LetterBlockMessage_HurryMore.GetRandomEntry(), _screenManager.CurveWobble);
                    _screenManager.AudioManager.PlaySound(SoundItemID.HurryMore, 1f, 0, 0f);
                    _runOnceHurryMore = true;
                    _timerBetweenHurryMoreMessages = 70;
                }
            }
        }

        /// <summary>
        /// The video starts after six seconds of the screen being Active, so time spent
        /// transitioning or covered does not count toward the delay.
        /// </summary>
        private void UpdatePayloadFinale(float elapsedTime)
        {
            if (!_videoHasStartedPlaying && ScreenState == PhysicsDemolition.ScreenState.Active)
            {
                _videoInitialDelayTimer -= elapsedTime;
                if (_videoInitialDelayTimer < 0)
                {
                    _videoPlayer.Play(_video);
                    _videoHasStartedPlaying = true;
                }
            }

            if (!_runOnceFinale)
            {
                CreateLetterBlocks("Complete!", _screenManager.CurveDown);
                _screenManager.AudioManager.PlaySound(SoundItemID.Wipeout, 1f, 0, 0f);
                _runOnceFinale = true;
            }
        }

        /// <summary>
        /// First failure frame only: spells a random failure phrase with the downward curve and
        /// plays the failure sound.
        /// </summary>
        private void UpdatePayloadFailure()
        {
            if (!_runOnceFailure)
            {
                CreateLetterBlocks(LetterBlockMessage_Failure.GetRandomEntry(), _screenManager.CurveDown);
                _screenManager.AudioManager.PlaySound(SoundItemID.Failure, 1f, 0, 0f);
                _runOnceFailure = true;
            }
        }

        /// <summary>
        /// First wipeout frame: fills the firework pool, spells a celebration phrase, plays the
        /// sound and adds Dashboard.WipeoutBonusScore once.
        /// </summary>
        private void UpdatePayloadWipeout()
        {
            if (!_runOnceWipeout)
            {
                _fireworkEffects.Clear();
                _fireworkEffects.Add(ParticleEffectType.Firework_01);
                _fireworkEffects.Add(ParticleEffectType.Firework_02);
                CreateLetterBlocks(LetterBlockMessage_Wipeout.GetRandomEntry(), _screenManager.CurveUp);
                _screenManager.AudioManager.PlaySound(SoundItemID.Wipeout, 1f, 0, 0f);
                _screenManager.LevelRepository.SetScoreDelta(Dashboard.WipeoutBonusScore);
                _runOnceWipeout = true;
            }

            // After that, each frame has a 1% chance of a random firework inside a fixed screen
            // area. Its explosion is panned by x: x at 0 gives -1, x at half of Game1.ScreenX
            // gives 0, and the clamp holds anything past the right edge at 1.
            if (RandomHelper.NextFloat(0f, 1f) > 0.99)
            {
                Vector2 pos = new Vector2(RandomHelper.NextInt(100, 900), RandomHelper.NextInt(100, 400));
                _screenManager.EffectsManager.CreateParticleEffect(_fireworkEffects.GetRandomEntry(), pos); 
                
                float panForAudio = pos.X / (Game1.ScreenX / 2) - 1.0f;
                panForAudio = MathHelper.Clamp(panForAudio, -1, 1);
                _screenManager.AudioManager.PlaySound(SoundItemID.Explosion, 1f, 0f, panForAudio);
            }
        }

        #endregion Update

        #region Draw

        /// <summary>
        /// Draw order: sky, level layers with parallax, actors, tutorial text, chains, foreground
        /// and bombs, rope overlay, bomb bloom flash, warp post-process, particle effects,
        /// screen-space HUD, then the transition fade. With physics diagnostics on, the level
        /// layers, foreground and bombs are skipped.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            float elapsedTime = (float)gameTime.ElapsedGameTime.TotalSeconds;

            GraphicsDevice graphicsDevice = ScreenManager.GraphicsDevice;
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            NormalMapShader normalMapShader = ScreenManager.ShaderNormalMap;

            //Clear the screen to the color of the upper sky.
            Game1.GraphicsDevice.Clear(_skyUpperColor);

            //Fake graded sky upper and lower gradient colors
            ScreenManager.SpriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.None);
            // The gradient texture, tinted with the lower sky colour over the upper-colour clear,
            // gives the two-tone sky.
            ScreenManager.SpriteBatch.Draw(_gradientSkyTexture, Dashboard.SkyRectangle, _skyLowerColor);
            ScreenManager.SpriteBatch.End();

            //Draw the gameplay objects
            if (!PhysicsSimulator.EnableDiagnostics && _level != null)
            {
                foreach (Layer layer in _level.Layers)
                {
                    if (layer.Name == "Draw_Foreground")
                        continue;

                    // Each layer is drawn with the camera position scaled by its ScrollSpeed for
                    // parallax, and the real position is restored after the layer.
                    Vector2 preservedCameraPosition = _camera.Position;
                    _camera.Position = _camera.Position * layer.ScrollSpeed;

                    #region Scrolling effect of background distant feature (motion and wraparound)

                    // Scroll layers also drift: _motion grows by elapsed/35 per frame for each
                    // such layer. With one scroll layer it takes 490 seconds of drawing to pass
                    // 14, then it jumps back to -14.
                    if (layer.Name.EndsWith("Scroll") || layer.Name.EndsWith("scroll"))
                    {
                        _motion += elapsedTime / 35f;
                        if (_motion > 14f)
                        {   
                            _motion = -14f;
                        }
                        _camera.Position = _camera.Position * new Vector2(1.0f + _motion, 1.0f);
                    }
                    #endregion Scrolling effect of background distant feature (motion and wraparound)

                    ScreenManager.SpriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.None, _camera.CameraMatrix);

                    layer.draw(ScreenManager.SpriteBatch);

                    // The finale video is drawn inside the batch of the layer whose name ends in
                    // Background_VeryFar, using that layer's camera transform.
                    if (layer.Name.EndsWith("Background_VeryFar") && _levelIsFinale)
                    {
                        DrawPayloadFinale(elapsedTime);
                    }

                    ScreenManager.SpriteBatch.End();

                    _camera.Position = preservedCameraPosition;
                }
            }
            // World-space batch: actors, tutorial text, chains and the rope overlay all use the
            // camera matrix.
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.None, _camera.CameraMatrix);
            foreach (Actor actor in _actors)
            {
                actor.Draw(elapsedTime, spriteBatch, null, TransitionAlpha);
            }

            DrawTutorialMessages();

            foreach (Path path in _chainListAsPath)
            {
                // For each chain body, a link sprite goes at the midpoint to the next body with
                // their averaged rotation, and a front sprite goes on the body itself. Bodies at
                // (0, 0) and (10, 0) put a link at (5, 0). The last body has no next one, so its
                // link sits on its own position; the i == 0 branch is reached only by a one-body
                // chain.
                int numLinks = path.Bodies.Count;
                int i = -1;
                foreach (Body body in path.Bodies)
                {
                    i++;
                    Vector2 adjoinVector = Vector2.Zero;
                    float adjoinRotation = 0;

                    if (i < numLinks - 1)
                    {
                        Body otherBody = path.Bodies[i + 1];
                        adjoinVector = new Vector2(body.Position.X + (otherBody.Position.X - body.Position.X) / 2.0f, body.Position.Y + (otherBody.Position.Y - body.Position.Y) / 2.0f);
                        adjoinRotation = (body.Rotation + otherBody.Rotation) / 2f;
                    }
                    else if (i == 0)
                    {
                        adjoinVector = body.Position;
                        adjoinRotation = body.Rotation;
                    }
                    else if (i == numLinks - 1)
                    {
                        adjoinVector = body.Position;
                        adjoinRotation = body.Rotation;
                    }

                    spriteBatch.Draw(_chainTextureLink, adjoinVector, null, Color.White, adjoinRotation, _chainTextureLinkOrigin, 1.0f, SpriteEffects.None, 0f);
                    spriteBatch.Draw(_chainTextureFront, body.Position, null, Color.White, body.Rotation, _chainTextureFrontOrigin, 1.0f, SpriteEffects.None, 0f);
                }
            }

            if (!PhysicsSimulator.EnableDiagnostics)
            {
                _foregroundLayer.draw(spriteBatch);

                for (int i = _bombs.Count - 1; i >= 0; i--)
                {
                    _bombs[i].Draw(elapsedTime, spriteBatch, ScreenManager.SpriteFonts.DetailsFont, TransitionAlpha);
                }
            }
            // Rope overlay: circles at both ends, a line between them, and the strain percentage
            // at the body end, coloured wheat below 60, orange below 80 and red from 80 up.
            if (_mousePickSpring != null)
            {
                Vector2 startPos = _mousePickSpring.Body.GetWorldPosition(_mousePickSpring.BodyAttachPoint);
                Vector2 endPos = _mousePickSpring.WorldAttachPoint;
                _ropeCircleBrush.Draw(spriteBatch, startPos);
                _ropeCircleBrush.Draw(spriteBatch, endPos);
                _lineBrush.Draw(spriteBatch, startPos, endPos);
                int error = (int)((_mousePickSpring.SpringError / _mousePickSpring.Breakpoint) * 100);
                string errorText = error + "%";
                Color errorColor;
                if (error < 60)
                    errorColor = Color.Wheat;
                else if (error < 80)
                    errorColor = Color.Orange;
                else
                    errorColor = Color.Red;
                spriteBatch.DrawString(ScreenManager.SpriteFonts.MenuSpriteFont, errorText, _mousePickSpring.Body.GetWorldPosition(_mousePickSpring.BodyAttachPoint), errorColor, 0f, Vector2.Zero, 0.8f, SpriteEffects.None, 0f);
            }

            spriteBatch.End();

            // Bomb flash: bloom brightness moves from BombFlashBrightnessStart when the timer is
            // full to BombFlashBrightnessEnd as it reaches zero. The timer counts down here, once
            // per drawn frame.
            if (_bombFlashTimer > 0f)
            {
                _bombFlashTimer -= elapsedTime;
                float bloomIntensity = MathHelper.Lerp(Dashboard.BombFlashBrightnessEnd, Dashboard.BombFlashBrightnessStart, _bombFlashTimer / Dashboard.BombFlashTimeTotal);
                _bloomComponent.DrawBright(gameTime, bloomIntensity);
            }
            else
            {
                _bombFlashTimer = 0f;
            }

            //Warp process requires back buffer as a texture
            if (_screenManager.WarpPostProcess.IsActive)
            {
                ScreenManager.GraphicsDevice.ResolveBackBuffer(_screenManager.WarpFullScreenTexture);

                _screenManager.WarpPostProcess.TextureToWarp = _screenManager.WarpFullScreenTexture;

                _screenManager.WarpPostProcess.Draw(gameTime);
            }

            _screenManager.EffectsManager.Draw(gameTime);

            // The HUD batch has no camera matrix, so its positions are screen coordinates.
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.None);

            DrawHUD(elapsedTime, spriteBatch);

            spriteBatch.End();

            base.Draw(gameTime);

            //Fade into a the transparent screen cover for pause or exit
            if (TransitionPosition > 0)
                _screenManager.FadeBackBufferToSkyColor(255 - TransitionAlpha);
        }

        /// <summary>
        /// Draws the finale video with a border and the end prompt. The video is transparent during
        /// _videoLoadTimer, fades in over _fadeInTotalTime, then stays opaque; during TransitionOff
        /// its alpha follows TransitionAlpha instead.
        /// </summary>
        void DrawPayloadFinale(float elapsedTime)
        {
            if (_videoHasStartedPlaying)
            {
                Texture2D videoTexture = _videoPlayer.GetTexture();

                _videoLoadTimer -= elapsedTime;
                if (_videoLoadTimer < 0)
                    _fadeInTimer -= elapsedTime;

                Color videoColor = Color.White;
                if ((ScreenState == ScreenState.Active) || (ScreenState == ScreenState.TransitionOn))
                {
                    if (_fadeInTimer > 0)
                    {
                        // Example: with 0.5 seconds of fade left, 1 - 0.5/2 = 0.75, and 0.75 of
                        // 255 truncates to an alpha of 191.
                        videoColor.A = (byte)MathHelper.Lerp(0, 255, 1f - (_fadeInTimer / _fadeInTotalTime));
                    }
                }
                else if (ScreenState == PhysicsDemolition.ScreenState.TransitionOff)
                {
                    videoColor.A = TransitionAlpha;
                }

                int x = -230;
                int y = -155;
                int borderSize = 13;

                Color videoBorderColor = Color.White;
                videoBorderColor.A = videoColor.A;
                // The border rectangle is 13 pixels larger on every side and shares the video's
                // alpha.
                ScreenManager.SpriteBatch.Draw(_videoBorderTexture, new Rectangle(x - borderSize, y - borderSize, videoTexture.Width + 2 * borderSize, videoTexture.Height + 2 * borderSize), videoBorderColor);
                ScreenManager.SpriteBatch.Draw(videoTexture, new Rectangle(x, y, videoTexture.Width, videoTexture.Height), videoColor);

                SpriteFont fontM = ScreenManager.SpriteFonts.MenuSpriteFont;
                SpriteFonts spriteFonts = ScreenManager.SpriteFonts;
                float textX = -100;
                float textY = 225;
                // The gap in the prompt is filled by a glyph from the buttons font, drawn 144
                // units right of the text start at 0.55 scale.
                ScreenManager.SpriteBatch.DrawString(fontM, "PRESS    TO END",
                    new Vector2(textX, textY), Color.Wheat);
                ScreenManager.SpriteBatch.DrawString(spriteFonts.ButtonsSpriteFont, "(", new Vector2(textX + 144, textY - 22),
                        Color.White, 0f, Vector2.Zero, 0.55f, SpriteEffects.None, 0f);
            }
        }

        private void DrawCameraDebugOverlay()
        {
            ScreenManager.SpriteBatch.DrawString(ScreenManager.SpriteFonts.MenuSpriteFont, "CurSize:" + _camera.CurSize + "\nPosition:" + _camera.Position + "\nZoom" + _camera.Position, new Vector2(400, 180), Color.Wheat);
        }

        /// <summary>
        /// Tutorial text is drawn in the world-space batch. Introduction messages show only while
        /// the level is Playing, at fixed coordinates; NoDemolish messages show whatever the
        /// result, at their rectangle's position in smaller text.
        /// </summary>
        private void DrawTutorialMessages()
        {
            float scaleBig = 0.8f;
            float scaleSmall = 0.65f;
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            SpriteFonts spriteFonts = ScreenManager.SpriteFonts;
            SpriteFont fontM = ScreenManager.SpriteFonts.MenuSpriteFont;
            foreach (LevelMessage levelMessage in _levelMessages)
            {
                switch (levelMessage.MessageID)
                {
                    case MessageID.IntroductionBomb:
                        if (!(_levelStatus == LevelStatus.Playing))
                            continue;
                        spriteBatch.DrawString(fontM, "Use    to place demolition charges", new Vector2(360, 210), Color.Wheat, 0, Vector2.Zero, scaleBig, SpriteEffects.None, 0);
                        spriteBatch.DrawString(fontM, "Try to get all gerbils below the line", new Vector2(350, 260), Color.Wheat, 0, Vector2.Zero, scaleBig, SpriteEffects.None, 0);
                        spriteBatch.DrawString(spriteFonts.ButtonsSpriteFont, spriteFonts.GetStringForButton(Buttons.A), new Vector2(432, 188), Color.White, 0, Vector2.Zero, 0.5f, SpriteEffects.None, 0f);
                        break;
                    case MessageID.IntroductionRope:
                        if (!(_levelStatus == LevelStatus.Playing))
                            continue;
                        spriteBatch.DrawString(fontM, "Click    over a block, then drag gently to use a rope", new Vector2(190, 230), Color.Wheat, 0, Vector2.Zero, scaleBig, SpriteEffects.None, 0);
                        spriteBatch.DrawString(fontM, "Ropes are useful for delicate work", new Vector2(330, 280), Color.Wheat, 0, Vector2.Zero, scaleBig, SpriteEffects.None, 0);
                        spriteBatch.DrawString(spriteFonts.ButtonsSpriteFont, spriteFonts.GetStringForButton(Buttons.B), new Vector2(276, 208), Color.White, 0, Vector2.Zero, 0.5f, SpriteEffects.None, 0f);
                        break;
                    case MessageID.IntroductionDisint:
                        if (!(_levelStatus == LevelStatus.Playing))
                            continue;
                        spriteBatch.DrawString(fontM, "New demolition tool!  Click ", new Vector2(275, 120), Color.Wheat, 0, Vector2.Zero, scaleBig, SpriteEffects.None, 0);
                        spriteBatch.DrawString(fontM, "to disintegrate gerbils", new Vector2(325, 165), Color.Wheat, 0, Vector2.Zero, scaleBig, SpriteEffects.None, 0);
                        spriteBatch.DrawString(spriteFonts.ButtonsSpriteFont, spriteFonts.GetStringForButton(Buttons.X), new Vector2(280, 143), Color.White, 0, Vector2.Zero, 0.5f, SpriteEffects.None, 0f);
                        break;
                    case MessageID.IntroductionPickup:
                        if (!(_levelStatus == LevelStatus.Playing))
                            continue;
                        spriteBatch.DrawString(fontM, "Falling gerbils can pick up", new Vector2(402, 430), Color.Wheat, 0, Vector2.Zero, scaleBig, SpriteEffects.None, 0);
                        spriteBatch.DrawString(fontM, "useful items in the air", new Vector2(430, 475), Color.Wheat, 0, Vector2.Zero, scaleBig, SpriteEffects.None, 0);
                        break;
                    case MessageID.IntroductionFlora:
                        if (!(_levelStatus == LevelStatus.Playing))
                            continue;
                        spriteBatch.DrawString(fontM, "Most flora detonate on contact with a gerbil", new Vector2(245, 200), Color.Wheat, 0, Vector2.Zero, scaleBig, SpriteEffects.None, 0);
                        break;
                    case MessageID.IntroductionNoDemolish:
                        if (!(_levelStatus == LevelStatus.Playing))
                            continue;
                        spriteBatch.DrawString(ScreenManager.SpriteFonts.MenuSpriteFont, "Demolition experts must avoid collateral damage", levelMessage.Position, Color.Wheat, 0, Vector2.Zero, scaleBig, SpriteEffects.None, 0);
                        break;
                    case MessageID.NoDemolish:
                        spriteBatch.DrawString(fontM, "Don't damage this", levelMessage.Position, Color.Wheat, 0, Vector2.Zero, scaleSmall, SpriteEffects.None, 0);
                        break;
                }
            }
        }

        /// <summary>
        /// Screen-space HUD: a result banner for a pass (with the wipeout reason and gold star) or
        /// for a failure, then one row per enabled weapon with its count, then the level label,
        /// score and combo right-aligned at x 1140.
        /// </summary>
        private void DrawHUD(float elapsedTime, SpriteBatch spriteBatch)
        {
            SpriteBatch sb = spriteBatch;
            SpriteFonts sfonts = ScreenManager.SpriteFonts;
            SpriteFont fontM = ScreenManager.SpriteFonts.MenuSpriteFont;

            if (_levelStatus == LevelStatus.Passed)
            {
                if (!_levelStatusWipeout)
                {
                    sb.DrawString(fontM, "DEMOLITION COMPLETE", new Vector2(400f, 180f), Color.Wheat);
                    sb.DrawString(fontM, "PRESS    FOR NEXT SITE", new Vector2(380f, 230f), Color.Wheat);

                    sb.DrawString(sfonts.ButtonsSpriteFont, "(", new Vector2(524, 208),
                        Color.White, 0f, Vector2.Zero, 0.55f, SpriteEffects.None, 0f);
                }
                else
                {
                    sb.DrawString(fontM, "DEMOLITION COMPLETE", new Vector2(400f, 180f), Color.Wheat);

                    int reasonY = 230;
                    int reasonX = 160;
                    int iconGap = 189;
                    int iconYAlign = -8;
                    float iconScale = 0.5f;
                    // Each reason line starts at its own x, and the star is drawn iconGap (189) to
                    // the right of that start at half scale.
                    switch (_levelStatusWipeoutReason)
                    {
                        case LevelStatusWipeoutReason.SingleItem:
                            reasonX = 160;
                            sb.DrawString(fontM, "WIPEOUT    achieved for using only one item", new Vector2(reasonX, reasonY), Color.Wheat);
                            break;
                        case LevelStatusWipeoutReason.FastDeploy:
                            reasonX = 150;
                            sb.DrawString(fontM, "WIPEOUT    achieved for using items in one go", new Vector2(reasonX, reasonY), Color.Wheat);
                            break;
                        case LevelStatusWipeoutReason.HighSpeed:
                            reasonX = 160;
                            sb.DrawString(fontM, "WIPEOUT    achieved for doing something cool", new Vector2(reasonX, reasonY), Color.Wheat);
                            break;
                        case LevelStatusWipeoutReason.Auto:
                            reasonX = 150;
                            sb.DrawString(fontM, "WIPEOUT    achieved for completing tough site", new Vector2(reasonX, reasonY), Color.Wheat);
                            break;
                    }

                    sb.Draw(_wipeoutHUDTexture, new Vector2(reasonX + iconGap, reasonY + iconYAlign), null, Color.White, 0, Vector2.Zero, iconScale, SpriteEffects.None, 1f);
                    sb.DrawString(fontM, "PRESS    FOR NEXT SITE", new Vector2(380, reasonY + 50), Color.Wheat);

                    sb.DrawString(sfonts.ButtonsSpriteFont, "(", new Vector2(524, 258),
                        Color.White, 0f, Vector2.Zero, 0.55f, SpriteEffects.None, 0f);
                }
            }

            if (_levelStatus == LevelStatus.Failed)
            {
                if (_levelStatusFailureReason == LevelStatusFailureReason.NoStuff)
                {
                    sb.DrawString(fontM, "DEMOLITION INCOMPLETE", new Vector2(390f, 180f), Color.Wheat);
                    sb.DrawString(fontM, "PRESS    TO RETRY SITE", new Vector2(390f, 230f), Color.Wheat);

                    sb.DrawString(ScreenManager.SpriteFonts.ButtonsSpriteFont, "(", new Vector2(535, 208),
                        Color.White, 0f, Vector2.Zero, 0.55f, SpriteEffects.None, 0f);
                }
                else if (_levelStatusFailureReason == LevelStatusFailureReason.HitAFailureBlock)
                {
                    sb.DrawString(fontM, "DEMOLITION FAILED", new Vector2(440f, 130f), Color.Wheat);
                    sb.DrawString(fontM, "COLLATERAL DAMAGE", new Vector2(415f, 180f), Color.Wheat);
                    sb.DrawString(fontM, "PRESS    TO RETRY SITE", new Vector2(390f, 230f), Color.Wheat);

                    sb.DrawString(ScreenManager.SpriteFonts.ButtonsSpriteFont, "(", new Vector2(535, 208),
                        Color.White, 0f, Vector2.Zero, 0.55f, SpriteEffects.None, 0f);
                }
            }

            // Weapon rows are stacked about 50 units apart, with the button glyph, the weapon icon
            // and the cached count string side by side.
            if (_bombsEnabled)
            {
                sb.DrawString(sfonts.ButtonsSpriteFont, sfonts.GetStringForButton(Buttons.A), new Vector2(90, 8 + 60), Color.White, 0, Vector2.Zero, 0.45f, SpriteEffects.None, 0f);
                sb.Draw(_screenManager.bombTexture, new Vector2(130, (8 + 60)), Color.White);
                sb.DrawString(fontM, _bombsLeftString, new Vector2(180, (20 + 60)), Color.Wheat);
            }

            if (_ropesEnabled)
            {
                sb.DrawString(sfonts.ButtonsSpriteFont, sfonts.GetStringForButton(Buttons.B), new Vector2(90, 10 + 110), Color.White, 0, Vector2.Zero, 0.45f, SpriteEffects.None, 0f);
                sb.Draw(_ropeHUDTexture, new Vector2(130, (18 + 120)), Color.White);
                sb.DrawString(ScreenManager.SpriteFonts.MenuSpriteFont, _ropesLeftString, new Vector2(180, (20 + 110)), Color.Wheat);
            }

            if (_disintsEnabled)
            {
                sb.DrawString(sfonts.ButtonsSpriteFont, sfonts.GetStringForButton(Buttons.X), new Vector2(90, 10 + 160), Color.White, 0, Vector2.Zero, 0.45f, SpriteEffects.None, 0f);
                sb.Draw(_disintHUDTexture, new Vector2(129, ((20 + 160) + 5)), Color.White);
                sb.DrawString(ScreenManager.SpriteFonts.MenuSpriteFont, _disintsLeftString, new Vector2(180, (20 + 160)), Color.Wheat);
            }

            float scalingFactor0 = 0.65f;
            // Right-aligned: the scaled text width is subtracted from 1140, e.g. a 200-wide label
            // at 0.65 scale starts at 1010.
            Vector2 size = scalingFactor0 * ScreenManager.SpriteFonts.MenuSpriteFont.MeasureString(_currentLevelNumberString);
            sb.DrawString(ScreenManager.SpriteFonts.MenuSpriteFont, _currentLevelNumberString, new Vector2(1140 - size.X, 100 - 10), Color.Wheat, 0, Vector2.Zero, scalingFactor0, SpriteEffects.None, 0);

            float scalingFactor1 = 0.65f;
            Vector2 size1 = scalingFactor1 * ScreenManager.SpriteFonts.MenuSpriteFont.MeasureString(_screenManager.LevelRepository.ScoreString);
            sb.DrawString(ScreenManager.SpriteFonts.MenuSpriteFont, _screenManager.LevelRepository.ScoreString, new Vector2(1140 - size1.X, 130 - 10), Color.LightBlue, 0, Vector2.Zero, scalingFactor1, SpriteEffects.None, 0);

            float scalingFactor2 = 0.65f;
            Vector2 size2 = scalingFactor2 * ScreenManager.SpriteFonts.MenuSpriteFont.MeasureString(_screenManager.LevelRepository.ComboCounterString);
            sb.DrawString(ScreenManager.SpriteFonts.MenuSpriteFont, _screenManager.LevelRepository.ComboCounterString, new Vector2(1140 - size2.X, 160 - 10), Color.LightBlue, 0, Vector2.Zero, scalingFactor2, SpriteEffects.None, 0);

            // The cursor is drawn last, over the HUD.
            _cursor.Draw(elapsedTime, sb, ScreenManager.SpriteFonts.DetailsFont, TransitionAlpha);
        }

        #endregion Draw

        #region Handle Input

        private void ConfirmGameCompleteAccepted(object sender, PlayerIndexEventArgs e)
        {
            LoadingScreen.Load(ScreenManager, false, null, new BackgroundScreen(),
                                           new MainMenuScreen());
        }

        /// <summary>
        /// Handles the result keys and the weapons. Each check writes back through out playerIndex,
        /// so later checks in this call use whatever index the earlier check returned.
        /// </summary>
        protected override bool HandlePlayerInput(InputState input, PlayerIndex playerIndex, GameTime gameTime)
        {
            base.HandlePlayerInput(input, playerIndex, gameTime);

            // Computed up front; both result branches use it.
            int nextLevel = _currentLevelNumber + 1;

            //Pass, failure, video
            if (_levelStatus == LevelStatus.Passed)
            {
                // Y on a pass saves the level as Wipeout or Completed with the current score. In
                // trial mode, a next level above 10 shows the trial popup instead. Otherwise the
                // next level loads if it is within LevelCount, and only a next level below
                // LevelCount is first saved as Unlocked.
                if (input.IsNewButtonPress(Buttons.Y, playerIndex, out playerIndex) ||
                    input.IsNewKeyPress(Keys.Y, playerIndex, out playerIndex))
                {
                    if (_levelStatusWipeout)
                        _screenManager.LevelRepository.SaveLevelStatus(_currentLevelNumber, LevelCompletionStatus.Wipeout,
                            _screenManager.LevelRepository.Score, playerIndex);
                    else
                        _screenManager.LevelRepository.SaveLevelStatus(_currentLevelNumber, LevelCompletionStatus.Completed,
                            _screenManager.LevelRepository.Score, playerIndex);

                    if (Guide.IsTrialMode && nextLevel > 10)
                    {
                        _screenManager.TrialModeExpiredPopupDisplay(playerIndex);
                    }
                    else if (nextLevel <= _screenManager.LevelRepository.LevelCount)
                    {
                        if (nextLevel == _screenManager.LevelRepository.LevelCount)
                        {
                            ExitScreen();

                            LoadingScreen.Load(_screenManager, false, playerIndex, new GameplayScreen(nextLevel));
                        }
                        else
                        {
                            _screenManager.LevelRepository.SaveLevelStatus(nextLevel, LevelCompletionStatus.Unlocked,
                                0, playerIndex);

                            ExitScreen();

                            LoadingScreen.Load(_screenManager, false, playerIndex, new GameplayScreen(nextLevel));
                        }
                    }
                }
            }

            if (_levelStatus == LevelStatus.Failed)
            {
                if (input.IsNewButtonPress(Buttons.Y, playerIndex, out playerIndex) ||
                    input.IsNewKeyPress(Keys.Y, playerIndex, out playerIndex))
                {
                    // Y on a failure reloads the same level; when the following level number is
                    // below LevelCount, that level is also saved as Unlocked.
                    if (nextLevel < _screenManager.LevelRepository.LevelCount)
                        {
                            _screenManager.LevelRepository.SaveLevelStatus(nextLevel, LevelCompletionStatus.Unlocked,
                                0, playerIndex);
                        }

                    ExitScreen();

                    LoadingScreen.Load(_screenManager, false, playerIndex, new GameplayScreen(_currentLevelNumber));
                }
            }

            // Once the finale video has started, Y returns to the main menu.
            if (_levelIsFinale && _videoHasStartedPlaying)
            {
                if (input.IsNewButtonPress(Buttons.Y, playerIndex, out playerIndex) ||
                    input.IsNewKeyPress(Keys.Y, playerIndex, out playerIndex))
                {
                    ExitScreen();

                    LoadingScreen.Load(_screenManager, false, null, new BackgroundScreen(),
                                                   new MainMenuScreen());
                }
            }

            //Bomb
            if (_bombsEnabled)
            {
                // Placing a bomb starts frozen physics, zeroes the combo, records the usage time
                // and spawns a bomb at the cursor's world position, named by its position text.
                // The timeout handler keeps _bombsBurning in step. With no bombs left, the error
                // sound plays.
                if (input.IsNewButtonPress(Buttons.A, playerIndex, out playerIndex) ||
                    input.IsNewKeyPress(Keys.A, playerIndex, out playerIndex))
                {
                    if (_bombsLeft > 0)
                    {
                        ActivatePhysicsIfNotActive();
                        _screenManager.LevelRepository.SetComboCounterAbsolute(0);

                        UpdateWeaponUsageTime(gameTime);

                        Vector2 pos = _cursor.PositionWorld;

                        Bomb bomb = new Bomb(pos.ToString(), pos, Dashboard.BombFuse, PhysicsSimulator, this, _screenManager);
                        bomb.Load(_screenManager.bombTexture);
                        bomb.OnTimeout += OnBomb_Timeout;
                        _bombs.Add(bomb);
                        _bombsLeft -= 1;
                        _bombsBurning++;
                        _screenManager.AudioManager.PlaySound(SoundItemID.Hiss, 1f, 0f, bomb.PositionPanForAudio);
                    }
                    else
                    {
                        _screenManager.AudioManager.PlaySound(SoundItemID.MenuError, 1f, 0f, _cursor.PositionPanForAudio);
                    }
                }
            }
            //Rope
            Vector2 cursorWorldPosition = _cursor.PositionWorld;
            if (_ropesEnabled)
            {
                // With no rope attached, a B press tries to grab the geometry under the cursor.
                // The rope count is checked here but only decremented when the rope is destroyed,
                // on release or snap.
                if (input.IsNewButtonPress(Buttons.B, playerIndex, out playerIndex) ||
                    input.IsNewKeyPress(Keys.B, playerIndex, out playerIndex))
                {
                    if (_mousePickSpring == null)
                    {
		                _pickedGeom = PhysicsSimulator.Collide(cursorWorldPosition);
		                if (_pickedGeom != null)
		                {
		                    if (_ropesLeft > 0)
		                    {
		                        ActivatePhysicsIfNotActive();
		                        _screenManager.LevelRepository.SetComboCounterAbsolute(0);

		                        UpdateWeaponUsageTime(gameTime);

		                        _ropedActor = _actors.GetActorWithBodyTag(_pickedGeom.Body.Tag);
		                        if (_ropedActor != null)
		                        {
		                            _ropedActor.IsRoped = true;
		                            // The connection point is the cursor's offset from the actor's
		                            // position.
		                            _ropedActor.RopeConnectionPoint = cursorWorldPosition - _ropedActor.Position;
		                            _screenManager.AudioManager.PlaySound(SoundItemID.RopeAttach, 1f, 0f, _ropedActor.PositionPanForAudio);
		                        }
		                        else
		                        {
		                            _screenManager.AudioManager.PlaySound(SoundItemID.RopeAttach, 1f, 0f, 0f);
		                        }

		                        // Spring from the picked point, in the body's local frame, to the
		                        // cursor's world point; Update snaps it once its error passes 185.
		                        _mousePickSpring = SpringFactory.Instance.CreateFixedLinearSpring(PhysicsSimulator, _pickedGeom.Body, _pickedGeom.Body.GetLocalPosition(cursorWorldPosition), cursorWorldPosition, 3.0f, 10f);
		                        _mousePickSpring.Breakpoint = 185f;
		                    }
		                    else
		                    {
		                        _screenManager.AudioManager.PlaySound(SoundItemID.MenuError, 1f, 0f, _cursor.PositionPanForAudio);
		                    }
		                }
                    }
                }
                else if (input.IsNewButtonRelease(Buttons.B, playerIndex) ||
                    input.IsNewKeyRelease(Keys.B, playerIndex, out playerIndex))
                {
                    // Releasing B ends the rope and spends it. Because this is an else-if, a
                    // release is not checked in the same call that detects a press.
                    if (_mousePickSpring != null)
                    {
                        DestroyRope();
                    }
                }

                // While B is held, the spring's world end follows the cursor, which drags the
                // body.
                if (input.IsButtonHeld(Buttons.B, playerIndex) ||
                    input.IsKeyHeld(Keys.B, playerIndex))
                {
                    if (_mousePickSpring != null)
                    {
                        _mousePickSpring.WorldAttachPoint = cursorWorldPosition;
                    }
                }
            }

            //Disintegrator
            if (_disintsEnabled)
            {
                // X removes the targeted actor's body and geometry from the simulator and marks it
                // inactive so Update drops it. Only actors with IsDisintegratable qualify; a zero
                // count or a target that does not qualify plays the error sound, and nothing under
                // the cursor ends input handling without a sound.
                if (input.IsNewButtonPress(Buttons.X, playerIndex, out playerIndex) ||
                    input.IsNewKeyPress(Keys.X, playerIndex, out playerIndex))
                {
                    _pickedGeom = PhysicsSimulator.Collide(cursorWorldPosition);
                    if (_pickedGeom == null) return true;

                    if (_disintsLeft > 0)
                    {
                        Actor actor = _actors.GetActorWithBodyTag(_pickedGeom.Body.Tag);
                        if (actor != null && actor.IsDisintegratable)
                        {
                            ActivatePhysicsIfNotActive();
                            _screenManager.LevelRepository.SetComboCounterAbsolute(0);

                            UpdateWeaponUsageTime(gameTime);

                            PhysicsSimulator.Remove(_pickedGeom.Body);
                            PhysicsSimulator.Remove(_pickedGeom);
                            actor.IsActive = false;

                            _screenManager.AudioManager.PlaySound(SoundItemID.Disintegrate, 1f, 0f, actor.PositionPanForAudio);
                            _disintsLeft -= 1;
                            if (_screenManager.WarpPostProcess != null)
                            {
                                _screenManager.WarpPostProcess.AddWarpBubble(_cursor.PositionWorld);
                            }
                            _screenManager.EffectsManager.CreateParticleEffect(ParticleEffectType.Disintegrator_03, actor.Position);
                        }
                        else
                        {

                            _screenManager.AudioManager.PlaySound(SoundItemID.MenuError, 1f, 0f, _cursor.PositionPanForAudio);
                        }
                    }
                    else
                    {
                        _screenManager.AudioManager.PlaySound(SoundItemID.MenuError, 1f, 0f, _cursor.PositionPanForAudio);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Any weapon use resets the idle timer. The first use stores its game time in
        /// milliseconds, and each later use overwrites the last-use time, so WeaponUsageTime spans
        /// the first use to the latest.
        /// </summary>
        private void UpdateWeaponUsageTime(GameTime gameTime)
        {
            _timerSinceLastWeapon = 0;

            if (_weaponUsageTime_First == 0)
            {
                _weaponUsageTime_First = (float)gameTime.TotalGameTime.TotalMilliseconds;
            }
            else
            {
                _weaponUsageTime_Last = (float)gameTime.TotalGameTime.TotalMilliseconds;
            }
        }

        #endregion Handle Input

        #region Public methods

        /// <summary>
        /// A pickup adds one to the matching count; the property setter refreshes the HUD text.
        /// </summary>
        public void AddPickupItem(PickupType pickupType)
        {
            switch (pickupType)
            {
                case PickupType.Bomb:
                    _bombsLeft = _bombsLeft + 1;
                    break;
                case PickupType.Rope:
                    _ropesLeft = _ropesLeft + 1;
                    break;
                case PickupType.Disintegrator:
                    _disintsLeft = _disintsLeft + 1;
                    break;
            }
        }

        #endregion Public methods

        #region Private methods

        /// <summary>
        /// Starts a frozen simulation; each weapon calls this before it acts.
        /// </summary>
        private void ActivatePhysicsIfNotActive()
        {
            if (!(PhysicsSimulator.Enabled))
                PhysicsSimulator.Enabled = true;
        }

        /// <summary>
        /// Clears the roped actor's flag, disposes the spring if it is still live, and spends one
        /// rope, with the count held at zero or above.
        /// </summary>
        private void DestroyRope()
        {
            if (_ropedActor != null)
                _ropedActor.IsRoped = false;

            if (_mousePickSpring != null && !(_mousePickSpring.IsDisposed))
            {
                _mousePickSpring.Dispose();
                _mousePickSpring = null;
            }

            _ropesLeft -= 1;
            if (_ropesLeft < 0)
                _ropesLeft = 0;
        }

        /// <summary>
        /// On explosion: detaches this handler, lowers the burning count, removes the bomb and
        /// starts the bloom flash.
        /// </summary>
        void OnBomb_Timeout(Bomb sender, Vector2 position)
        {
            sender.OnTimeout -= OnBomb_Timeout;

            _bombsBurning--;
            _bombs.Remove(sender);

            _bombFlashTimer = Dashboard.BombFlashTimeTotal;
        }

        /// <summary>
        /// A pass after a failure is ignored. Any threshold wipeout flag makes it a wipeout, with
        /// reason precedence single item, then fast, then cool; with no flag set, Auto wipeout mode
        /// still grants a wipeout.
        /// </summary>
        void OnThreshold_LevelPassed(object sender, ThresholdEventArgs e)
        {
            if (_levelStatus != LevelStatus.Failed)
            {
                _levelStatus = LevelStatus.Passed;

                if (e.IsCool || e.IsSingle || e.IsFast)
                {
                    _levelStatusWipeout = true;

                    if (e.IsSingle)
                        _levelStatusWipeoutReason = LevelStatusWipeoutReason.SingleItem;
                    else if (e.IsFast)
                        _levelStatusWipeoutReason = LevelStatusWipeoutReason.FastDeploy;
                    else if (e.IsCool)
                        _levelStatusWipeoutReason = LevelStatusWipeoutReason.HighSpeed;
                }
                else if (_levelWipeoutMode == LevelWipeoutMode.Auto)
                {
                    _levelStatusWipeout = true;
                    _levelStatusWipeoutReason = LevelStatusWipeoutReason.Auto;
                }
            }
        }

        /// <summary>
        /// A failure after a wipeout is ignored, but a plain pass can still become a NoStuff
        /// failure here.
        /// </summary>
        void OnThreshold_LevelFailed(object sender, EventArgs e)
        {
            if (_levelStatusWipeout)
                return;

            _levelStatus = LevelStatus.Failed;
            _levelStatusFailureReason = LevelStatusFailureReason.NoStuff;
        }

        /// <summary>
        /// Same wipeout guard. Marks a collateral-damage failure and lets every FailureGerbil block
        /// react, whichever block was hit.
        /// </summary>
        void OnActor_FailureBlockCollision(object sender, ActorCollisionEventArgs e)
        {
            if (_levelStatusWipeout)
                return;

            _levelStatus = LevelStatus.Failed;
            _levelStatusFailureReason = LevelStatusFailureReason.HitAFailureBlock;

            foreach (Actor actor in _actors)
            {
                if (actor is Block)
                {
                    Block block = (Block)actor;
                    if (block.BlockPersonality == BlockPersonality.FailureGerbil)
                        block.FailureCollisionHappened();
                }
            }

            //Play audio for a couple failure blocks per level
            if (_failureCollisionAudioRemaining > 0)
            {
                _screenManager.AudioManager.PlaySound(SoundItemID.Alarm, 1f, 0, e.PositionPanForAudio);
                _failureCollisionAudioRemaining--;
            }
        }

        #endregion Private methods

        #region IDisposable Members

        /// <summary>
        /// The Threshold and Actor events are static and hold this screen's handlers until they are
        /// removed here; every actor is then disposed before the base runs.
        /// </summary>
        public override void Dispose()
        {
            //Unsubscribe from static event subscriptions
            Threshold.EventOnLevelFailed -= OnThreshold_LevelFailed;
            Threshold.EventOnLevelPassed -= OnThreshold_LevelPassed;
            Actor.EventFailureBlockCollision -= OnActor_FailureBlockCollision;

            //Dispose actors in list
            foreach (Actor actor in _actors)
            {
                actor.Dispose();
            }

            //Request GameScreen to dispose its actors list
            base.Dispose();
        }

        #endregion IDisposable Members

        #region Flags

        /// <summary>
        /// Selects which failure banner DrawHUD shows.
        /// </summary>
        enum LevelStatusFailureReason
        {
            NoStuff,
            HitAFailureBlock,
        }

        /// <summary>
        /// Selects which wipeout line DrawHUD shows; set in OnThreshold_LevelPassed.
        /// </summary>
        enum LevelStatusWipeoutReason
        {
            SingleItem,
            FastDeploy,
            HighSpeed,
            Auto,
            Repeat,
        }

        /// <summary>
        /// Parsed from the level's WipeoutMode property; Auto turns any accepted pass into a
        /// wipeout.
        /// </summary>
        enum LevelWipeoutMode
        {
            Normal,
            Auto,
            Repeat,
        }

        #endregion Flags
    }
}
