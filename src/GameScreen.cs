/*
 * The base of every screen the ScreenManager runs. It keeps the screen's place in the stack
 * (state, transition position and alpha, popup and exiting flags) and moves it through the
 * transitions in Update, removing it once it has transitioned off. A screen that sets a
 * PhysicsSimulator has it stepped here while it has focus and the game is not paused; its actors,
 * bombs, the camera from the game's services, the cursor and the rope brushes live here too.
 * HandleInput opens the pause menu, or hands the frame's input to HandlePlayerInput, which moves
 * the cursor with keys, pad sticks and (when ScreenManager.UseMouse) the mouse, and runs the
 * D-pad debug toggles.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FarseerGames.FarseerPhysics;

namespace PhysicsDemolition
{
    /// <summary>
    /// A screen is a single layer that has update and draw logic, and which can be combined with
    /// other layers to build up a complex menu system or the gameplay itself.
    /// </summary>
    public abstract class GameScreen : IDisposable
    {
        #region Fields

        protected ScreenManager _screenManager;
        protected ActorList _actors = new ActorList();
        protected List<Bomb> _bombs = new List<Bomb>();
        protected Camera _camera;
        protected Cursor _cursor;
        protected LineBrush _lineBrush;
        protected CircleBrush _ropeCircleBrush;
        protected Video _video;
        protected VideoPlayer _videoPlayer;
        protected Texture2D _videoBorderTexture;

        bool _otherScreenHasFocus;

        /// <summary>
        /// Mouse position of the last frame, so the mouse moves the cursor only when it moves.
        /// </summary>
        Point _lastMousePosition;

        #endregion

        #region Properties

        /// <summary>
        /// Set by AddScreen; also fills the protected _screenManager the screens use.
        /// </summary>
        public ScreenManager ScreenManager
        {
            get { return _screenManager; }
            internal set { _screenManager = value; }
        }

        /// <summary>
        /// The player the screen listens to, or null to accept input from any player.
        /// </summary>
        public PlayerIndex? ControllingPlayer { get; internal set; }

        public ScreenState ScreenState { get; protected set; }

        /// <summary>
        /// Set by ExitScreen; the screen then transitions off and removes itself.
        /// </summary>
        public bool IsExiting { get; protected internal set; }

        /// <summary>
        /// A popup is drawn over the screens below without covering them.
        /// </summary>
        public bool IsPopup { get; protected set; }

        public TimeSpan TransitionOnTime { get; protected set; }
        public TimeSpan TransitionOffTime { get; protected set; }

        /// <summary>
        /// 0 when fully on, 1 when fully off.
        /// </summary>
        public float TransitionPosition { get; protected set; } = 1;

        public float TransitionPositionInverse { get { return 1f - TransitionPosition; } }

        /// <summary>
        /// 255 when fully on, 0 when fully off.
        /// </summary>
        public byte TransitionAlpha { get { return (byte)(255 - TransitionPosition * 255); } }

        /// <summary>
        /// True while the screen is on or turning on and no screen above has focus.
        /// </summary>
        public bool IsActive
        {
            get
            {
                return !_otherScreenHasFocus &&
                       (ScreenState == ScreenState.TransitionOn || ScreenState == ScreenState.Active);
            }
        }

        public FarseerGames.FarseerPhysics.PhysicsSimulator PhysicsSimulator { get; set; }
        public PhysicsSimulatorView PhysicsSimulatorView { get; set; }

        public List<Bomb> Bombs { get { return _bombs; } }

        public Vector2 CursorPositionWorldCoords { get { return _cursor.PositionWorld; } }

        /// <summary>
        /// Toggled by Dashboard.ButtonForDebugPhysics: draws the physics debug view instead of
        /// the art.
        /// </summary>
        public bool DebugViewEnabled { get; set; }

        public LightingStatus LightingStatus { get; set; }

        #endregion

        #region Initialization

        /// <summary>
        /// Runs in AddScreen after ScreenManager and ControllingPlayer are set.
        /// </summary>
        public virtual void Initialize()
        {
            _camera = (Camera)Game1.GameServices.GetService(typeof(Camera));
            _videoPlayer = new VideoPlayer();
        }

        /// <summary>
        /// Screens that set a PhysicsSimulator in Initialize get the cursor's body in it.
        /// </summary>
        public virtual void LoadContent()
        {
            Texture2D cursorTexture = _screenManager.ContentManager.Load<Texture2D>("Content/Textures/HUD/cursor");
            _cursor = new Cursor(_screenManager.ScreenCenter, PhysicsSimulator, _camera, cursorTexture);

            _lineBrush = new LineBrush(2, Color.Wheat);
            _lineBrush.Load(_screenManager.GraphicsDevice);

            _ropeCircleBrush = new CircleBrush(5, Color.Wheat, Color.Black);
            _ropeCircleBrush.Load(_screenManager.GraphicsDevice);
        }

        public virtual void UnloadContent()
        {
        }

        #endregion

        #region Update and Draw

        /// <summary>
        /// Moves the transition on or off and steps the physics. Unlike HandleInput, this runs
        /// for every screen in the stack, covered or not.
        /// </summary>
        public virtual void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            _otherScreenHasFocus = otherScreenHasFocus;

            if (IsExiting)
            {
                // The screen is going away: once the transition ends it removes itself.
                ScreenState = ScreenState.TransitionOff;

                if (!UpdateTransition(gameTime, TransitionOffTime, 1))
                {
                    ScreenManager.RemoveScreen(this);
                }
            }
            else if (coveredByOtherScreen)
            {
                // Another screen covers this one: transition off, then stay hidden.
                if (UpdateTransition(gameTime, TransitionOffTime, 1))
                {
                    ScreenState = ScreenState.TransitionOff;
                }
                else
                {
                    ScreenState = ScreenState.Hidden;
                }
            }
            else
            {
                // Otherwise transition on and become active.
                if (UpdateTransition(gameTime, TransitionOnTime, -1))
                {
                    ScreenState = ScreenState.TransitionOn;
                }
                else
                {
                    ScreenState = ScreenState.Active;
                }
            }

            // The simulator runs only while the screen has focus and nothing has paused the game,
            // the same frames in which the screens update their actors.
            if (PhysicsSimulator != null && PhysicsSimulator.Enabled &&
                !otherScreenHasFocus && !coveredByOtherScreen && !_screenManager.IsGamePaused)
            {
                PhysicsSimulator.Update((float)gameTime.ElapsedGameTime.TotalSeconds);
            }
        }

        /// <summary>
        /// Moves the transition position; returns false once it has reached the end.
        /// </summary>
        bool UpdateTransition(GameTime gameTime, TimeSpan time, int direction)
        {
            float transitionDelta;

            if (time == TimeSpan.Zero)
                transitionDelta = 1;
            else
                transitionDelta = (float)(gameTime.ElapsedGameTime.TotalMilliseconds / time.TotalMilliseconds);

            TransitionPosition += transitionDelta * direction;

            if (((direction < 0) && (TransitionPosition <= 0)) ||
                ((direction > 0) && (TransitionPosition >= 1)))
            {
                TransitionPosition = MathHelper.Clamp(TransitionPosition, 0, 1);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only called when the screen is active. Opens the pause menu, or otherwise gives the
        /// input to HandlePlayerInput for the controlling player.
        /// </summary>
        public virtual void HandleInput(InputState input, GameTime gameTime)
        {
            PlayerIndex playerIndex;

            if (input.IsPauseGame(ControllingPlayer, out playerIndex))
            {
                _screenManager.AddScreen(new PauseMenuScreen(null), ControllingPlayer);
            }
            else
            {
                HandlePlayerInput(input, ControllingPlayer ?? PlayerIndex.One, gameTime);
            }
        }

        /// <summary>
        /// Moves the cursor and runs the debug toggles. Screens that override it call this first.
        /// </summary>
        protected virtual bool HandlePlayerInput(InputState input, PlayerIndex playerIndex, GameTime gameTime)
        {
            float elapsedTime = (float)gameTime.ElapsedGameTime.TotalSeconds;

            KeyboardState keyboardState = input.CurrentKeyboardStates[(int)playerIndex];
            GamePadState gamePadState = input.CurrentGamePadStates[(int)playerIndex];

            // Arrow keys give full speed in their direction.
            Vector2 move = Vector2.Zero;
            if (keyboardState.IsKeyDown(Keys.Left)) move.X -= 1f;
            if (keyboardState.IsKeyDown(Keys.Right)) move.X += 1f;
            if (keyboardState.IsKeyDown(Keys.Up)) move.Y -= 1f;
            if (keyboardState.IsKeyDown(Keys.Down)) move.Y += 1f;

            // Either stick moves the cursor. Raising the tilt to the power factor keeps small
            // tilts slow for fine aiming; the stick's Y is negated as screen Y grows downward.
            Vector2 stick = gamePadState.ThumbSticks.Left + gamePadState.ThumbSticks.Right;
            stick.Y = -stick.Y;
            move.X += Math.Sign(stick.X) * (float)Math.Pow(Math.Min(Math.Abs(stick.X), 1f), Dashboard.MouseSensitivityPowerFactor);
            move.Y += Math.Sign(stick.Y) * (float)Math.Pow(Math.Min(Math.Abs(stick.Y), 1f), Dashboard.MouseSensitivityPowerFactor);

            if (move != Vector2.Zero)
            {
                // MouseSensitivitySpeed is in hundreds of pixels a second at full tilt.
                _cursor.PositionWorld += move * Dashboard.MouseSensitivitySpeed * 100f * elapsedTime;
            }

            // The mouse places the cursor under it, through the inverse of the camera, whenever
            // it has moved since the last frame.
            MouseState mouseState = Mouse.GetState();
            if (_screenManager.UseMouse && mouseState.Position != _lastMousePosition)
            {
                Vector2 mouseScreen = new Vector2(mouseState.X, mouseState.Y);
                _cursor.PositionWorld = Vector2.Transform(mouseScreen, Matrix.Invert(_camera.CameraMatrix));
            }
            _lastMousePosition = mouseState.Position;

            // Debug toggles on the D-pad.
            if (input.IsNewButtonPress(Dashboard.ButtonForDebugPhysics, playerIndex, out playerIndex))
            {
                DebugViewEnabled = !DebugViewEnabled;
                if (PhysicsSimulator != null)
                {
                    PhysicsSimulator.EnableDiagnostics = DebugViewEnabled;
                }
            }
            if (input.IsNewButtonPress(Dashboard.ButtonForDebugAudio, playerIndex, out playerIndex))
            {
                _screenManager.DebugAudioEnabled = !_screenManager.DebugAudioEnabled;
            }
            if (input.IsNewButtonPress(Dashboard.ButtonForDebugAnimation, playerIndex, out playerIndex))
            {
                _screenManager.DebugAnimationEnabled = !_screenManager.DebugAnimationEnabled;
            }

            return true;
        }

        /// <summary>
        /// Draws the physics debug view over the screen when it is on.
        /// </summary>
        public virtual void Draw(GameTime gameTime)
        {
            if (DebugViewEnabled && PhysicsSimulatorView != null)
            {
                SpriteBatch spriteBatch = _screenManager.SpriteBatch;
                spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.None, _camera.CameraMatrix);
                PhysicsSimulatorView.Draw(spriteBatch);
                spriteBatch.End();
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Tells the screen to go away. Unlike ScreenManager.RemoveScreen, which instantly kills
        /// the screen, this lets it transition off first.
        /// </summary>
        public void ExitScreen()
        {
            if (TransitionOffTime == TimeSpan.Zero)
            {
                ScreenManager.RemoveScreen(this);
            }
            else
            {
                IsExiting = true;
            }
        }

        /// <summary>
        /// Drops the letters of a message onto the scene as letter blocks, in the collision
        /// category every gameplay block uses.
        /// </summary>
        public void CreateLetterBlocks(string text, Curve curve)
        {
            CreateLetterBlocks(text, curve, 1f, CollisionCategory.All);
        }

        /// <summary>
        /// One letter block per character, centred on the screen and spaced along a row. Each
        /// letter starts above the view, higher by the curve's value at its place along the text,
        /// so the curve shapes the order in which the letters land. Spaces leave a gap.
        /// </summary>
        public void CreateLetterBlocks(string text, Curve curve, float mass, CollisionCategory collisionCategory)
        {
            const float letterSize = 64f;
            const float letterStep = 70f;

            float startX = _screenManager.ScreenCenter.X - (text.Length - 1) * letterStep / 2f;

            for (int i = 0; i < text.Length; i++)
            {
                char letter = text[i];
                if (letter == ' ')
                    continue;

                float t = (text.Length > 1) ? (float)i / (text.Length - 1) : 0f;
                float x = startX + i * letterStep;
                float y = -100f - curve.Evaluate(t) * 200f;

                Block block = new Block("Letter" + i + letter, x, y, letterSize, letterSize, BlockStyle.Rectangle, Material.Wood,
                    mass, GetRandomGerbilColor(), Dashboard.GameDefaultPrimitiveBorderColor,
                    false, true, BlockPersonality.Letter, letter,
                    PhysicsSimulator, this, _screenManager, collisionCategory);
                block.Load(null, null);
                block.Body.ActorOwningThisBody = block;
                _actors.Add(block);
            }
        }

        /// <summary>
        /// One of a few colours for the backgrounds of gerbils and letter blocks.
        /// </summary>
        public Color GetRandomGerbilColor()
        {
            Color[] colors = { Color.SteelBlue, Color.IndianRed, Color.SeaGreen, Color.DarkOrange, Color.MediumPurple, Color.Teal };
            return colors[RandomHelper.NextInt(colors.Length)];
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Clears the actor list. Screens call it from UnloadContent and the manager again on
        /// exit, so it may run more than once.
        /// </summary>
        public virtual void Dispose()
        {
            _actors.Clear();
        }

        #endregion
    }
}
