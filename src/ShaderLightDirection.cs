/*
 * Shows a debug readout of the light direction used for normal-mapped lighting, and in spinning
 * mode computes that direction itself. While spinning, each Draw rotates a 2D arrow around a
 * circle and bobs a tilt value between 0.4 and 0.6. It then combines them into a normalized 3D
 * light vector that other code can read through DirectionOfLight3D. Player input can nudge the
 * tilt or toggle spinning off. Nothing is drawn while the game screen uses its default lighting
 * mode.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace PhysicsDemolition
{
    /// <summary>
    /// Class that represents an on-screen set of arrows to show the shader normal map light direction
    /// </summary>
    public class ShaderLightDirection
    {

        /// <summary>
        /// Constructor for a light direction arrow
        /// </summary>
        public ShaderLightDirection(Vector2 position, ScreenManager screenManager, GameScreen gameScreen)
        {
            _position = position;
            _screenManager = screenManager;
            _gameScreen = gameScreen;
        }

        Vector3 _directionOfLight3D;
        /// <summary>
        /// Readable and settable from outside, but each Draw overwrites it while spinning is on.
        /// </summary>
        public Vector3 DirectionOfLight3D
        {
            get { return _directionOfLight3D; }
            set { _directionOfLight3D = value; }
        }

        private ScreenManager _screenManager;
        GameScreen _gameScreen;

        Vector2 _position;
        Texture2D _texture;
        Vector2 _scale = new Vector2(0.3f, 0.3f);
        Vector2 _origin = Vector2.Zero;
        Vector2 _trackingTarget = new Vector2();
        /// <summary>
        /// Unit vector from MoveInCircle giving the light's direction in the screen plane.
        /// </summary>
        Vector2 _directionOfArrow;
        /// <summary>
        /// While spinning, Draw recomputes this every frame, so input tilt changes only last while
        /// spinning is off.
        /// </summary>
        float _tiltUpAndDown;
        float _angle = 0;
        bool _spinningLightActive = true;

        LineBrush _lineBrush;

        /// <summary>
        /// Updates the light direction arrow
        /// </summary>
        public void Update(GameTime gameTime)
        {
        }

        /// <summary>
        /// Returns a unit vector at angle time × speed radians, starting at (1,0). At a speed of
        /// 1.5 it completes a circle about every 4.19 seconds.
        /// </summary>
        public static Vector2 MoveInCircle(GameTime gameTime, float speed)
        {
            double time = gameTime.TotalGameTime.TotalSeconds * speed;
            float X = (float)Math.Cos(time);
            float Y = (float)Math.Sin(time);
            return new Vector2(X, Y);  
        }

        /// <summary>
        /// Responds to user input, tilting up on the right shoulder and down on the
        /// right trigger, and toggling the spinning on the right stick press
        ///</summary>
        public bool HandlePlayerInput(
            InputState input,
            PlayerIndex playerIndex, GameTime gameTime)
        {
            // boolean responses
            bool moveUp = false;
            bool moveDown = false;
            bool toggle = false;

            // read that input
            moveUp = input.IsNewButtonPress(Buttons.RightShoulder, playerIndex, out playerIndex);
            // The out argument updates playerIndex after each query, and the next query then uses
            // that updated value.
            moveDown = input.IsNewButtonPress(Buttons.RightTrigger, playerIndex, out playerIndex);
            toggle = input.IsNewButtonPress(Buttons.RightStick, playerIndex, out playerIndex);

            // the button respondy bit
            if (moveUp)
            {
                // Each press moves the tilt by 0.1, with no limit applied here.
                _tiltUpAndDown += 0.1f;
            }
            if (moveDown)
            {
                _tiltUpAndDown -= 0.1f;

            }
            if (toggle)
            {
                _spinningLightActive = !_spinningLightActive;
            }
            // The result is true whether or not any button was pressed.
            return true;
        }

        /// <summary>
        /// Draws the on-screen light directions, with various horrid string / dynamic variable output 
        /// loops
        /// </summary>
        public void Draw(GameTime gameTime, SpriteBatch spriteBatch, SpriteFont spriteFont)
        {
            // don't display anything if we are in default mode
            if (_gameScreen.LightingStatus != LightingStatus.Off)
            {
                
                // Apply a nice little bob to the display
                // Spin the pointy arrows and move up and down between 0.4 and 0.6 (push up in the Z direction)
                if (_spinningLightActive)
                {
                    _directionOfArrow = MoveInCircle(gameTime, 1.5f);
                    var time = gameTime.TotalGameTime.TotalSeconds;
                    // Cosine at 0.75 rad/s swings the tilt between 0.4 and 0.6, one full cycle
                    // about every 8.4 seconds.
                    _tiltUpAndDown = 0.5f + (float)Math.Cos(time * 0.75) * 0.1f;
                    // these light them over there bits
                    _directionOfLight3D = new Vector3(_directionOfArrow * _tiltUpAndDown, 1f - _tiltUpAndDown);
                    // The tilt sets the split between in-plane and upward parts: with the arrow at
                    // (1,0) and a tilt of 0.5, the vector (0.5,0,0.5) normalizes to about
                    // (0.707,0,0.707); a tilt of 0.6 gives about (0.832,0,0.555).
                    _directionOfLight3D.Normalize();
                }

                Vector2 debugTextPos = _position;
                // Each readout line sits 20 pixels above the one before, so the three lines stack
                // upward from the given position.
                debugTextPos.Y -= 20;
                // light direction
                DebugDisplay(spriteBatch, "_directionOfLight3D", _directionOfLight3D.ToString(),debugTextPos);
                debugTextPos.Y -= 20;
                // arrow direction
                DebugDisplay(spriteBatch, "_directionOfArrow", _directionOfArrow.ToString(), debugTextPos);
                debugTextPos.Y -= 20;
                // tilting going on in an up and down sense
                DebugDisplay(spriteBatch, "_tiltUpAndDown", _tiltUpAndDown.ToString("n2"), debugTextPos);
            }

        }

        private void DebugDisplay(SpriteBatch spriteBatch, string debugName, string debugStr, Vector2 debugTextPos)
        {
            string debugString = debugName + ": " + debugStr;
            // Uses the screen manager's details font, and the origin that Load sets to the centre
            // of the star texture, so after Load the text is shifted up and left by half the
            // texture's size.
            spriteBatch.DrawString(_screenManager.SpriteFonts.DetailsFont, debugString, debugTextPos, Color.Black, 0.0f, _origin, 1.0f, SpriteEffects.None, 0.0f);
        }

          public void Load()
        {
            Color color = Color.Blue;
            color.A = 128;
            // A 4-pixel brush in half-transparent blue, since alpha is 128 of 255.
            _lineBrush = new LineBrush(4, color);
            _lineBrush.Load(Game1.GraphicsDevice);
            _texture = _screenManager.ContentManager.Load<Texture2D>("Content/Textures/Menus/GoldStar");
            _origin = new Vector2(_texture.Width / 2, _texture.Height / 2);
        }

    }

}
