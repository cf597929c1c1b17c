/*
 * Sets up a 1280 by 720 display and registers the camera, screen manager, gamer services, shared
 * save device, audio, effects and bloom components. It then starts on a background screen and a
 * press-start screen. The level filename, argument count, screen size, services and graphics
 * device are copied into static fields, so other code can read them without a Game1 reference or a
 * service lookup. The graphics device field stays null until LoadContent runs.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using EasyStorage;

namespace PhysicsDemolition
{
    //Main game class that initalizes all game components and objects.
    //Components are updated on every frame cycle.
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        private GraphicsDeviceManager _graphics;
        static GraphicsDevice _graphicsDevice;

        private ScreenManager _screenManager;
        private SharedSaveDevice _sharedSaveDevice;
        /// <summary>
        /// These statics are shared by every instance, so a second Game1 would overwrite them.
        /// </summary>
        static int _screenX = 0,_screenY;
        static string _levelFilename;
        static int _argsCount;
        static GameServiceContainer _gameServices;

        //Calling Services.GetService on every Draw call costs a lot, so store
        //all the commonly used one as properties.
        static public GraphicsDevice GraphicsDevice { get { return _graphicsDevice; } }
        static public int ScreenX { get { return _screenX; } }
        static public int ScreenY { get { return _screenY; } }
        static public string LevelFilename { get { return _levelFilename; } }
        static public int ArgsCount { get { return _argsCount; } }
        static public GameServiceContainer GameServices { get { return _gameServices; } }

        /// <summary>
        /// SetupGraphicsCard creates the GraphicsDeviceManager here in the constructor, before the
        /// game initializes, so the device exists when components load.
        /// </summary>
        public Game1(string filename, int argsCount)
        {
            Content.RootDirectory = "Content";

            SetupGraphicsCard();

            Components.Add(new Camera(this));

            _levelFilename = filename;
            _argsCount = argsCount;

            // The screen manager is a component which manages one or more GameScreen
            // instances. It maintains a stack of screens, calls their Update and Draw
            // methods at the appropriate times, and automatically routes input to the
            // topmost active screen.
            _screenManager = new ScreenManager(this);
            Components.Add(_screenManager);

            Components.Add(new GamerServicesComponent(this));

            // The same instance is added as a component and registered as a service in
            // SetupSaveDevice, so it must be created before both steps.
            _sharedSaveDevice = new SharedSaveDevice("PhysicsDemolition");

            // Add the component to the game. This will call 
            // IGameComponent.Initialize and IGameComponent.LoadContent if needed,
            // and schedule proper updates.
            Components.Add(_sharedSaveDevice);

            SetupSaveDevice();

            Components.Add(new AudioManager(this));
            EffectsManager effectsManager = new EffectsManager(this);
            Components.Add(effectsManager);
            // Both components start hidden, so the effects and bloom components skip drawing until
            // something sets Visible back to true.
            effectsManager.Visible = false;
            BloomComponent bloomComponent = new BloomComponent(this);
            Components.Add(bloomComponent);
            bloomComponent.Visible = false;

            //Store game services as a member variable.
           _gameServices = Services;
        }

        void SetupGraphicsCard()
        {
            _graphics = new GraphicsDeviceManager(this);
            _graphics.PreferredBackBufferWidth = 1280;
            _graphics.PreferredBackBufferHeight = 720;
            _graphics.MinimumPixelShaderProfile = ShaderProfile.PS_2_0;
            // Screen size comes from the preferred back buffer, not from the device that is
            // actually created.
            _screenX = _graphics.PreferredBackBufferWidth;
            _screenY = _graphics.PreferredBackBufferHeight;

            //Synchronize graphics card to vertical retrace. 
            //This results in less tearing but utilizes more CPU.
            _graphics.SynchronizeWithVerticalRetrace = true;

            //Set the game to a fixed time step. (Use ElapsedGameTime) 
            IsFixedTimeStep = true;
        }
        void SetupSaveDevice()
        {
            // Add a service and pass it the save device that we've created. Now components and screens can request it without knowing
            // Which save device we're using. The GameStateManagementSample sets this to StorageDeviceManager.
            Services.AddService(typeof(SharedSaveDevice), _sharedSaveDevice);
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// </summary>
        protected override void Initialize()
        {
            // base.Initialize initializes the components and calls LoadContent, so the static
            // GraphicsDevice is set before the screens are added.
            base.Initialize();

            // Activate the first screens.
            _screenManager.AddScreen(new BackgroundScreen(), null);
            _screenManager.AddScreen(new PressStartMenuScreen(), null);
        }

        protected override void LoadContent()
        {
            // Taken from the screen manager's device and kept static, so screens can reach it
            // without a service lookup.
            _graphicsDevice = _screenManager.GraphicsDevice;

            base.LoadContent();
        }
        protected override void Draw(GameTime gameTime)
        {
            // The sky color is cleared first, so every component draws over it in base.Draw.
            _graphics.GraphicsDevice.Clear(Dashboard.SkyColor);
 	        base.Draw(gameTime);
        }
    }
}
