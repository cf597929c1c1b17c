/*
 * Animates and draws a block's eye sprite, turning the eyes toward a target and blinking at
 * random. Load must run before Draw: it stores the texture, reads the first source rectangle and
 * fills the list of eye origins. Update then works out the gaze angle each frame, maps it to a
 * compass suffix that forms part of the sprite name, and looks up a new source rectangle only when
 * that suffix changes. Draw paints that rectangle once per stored origin, but only while the eyes
 * are tracking.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ProjectMercury;
using ProjectMercury.Emitters;
using ProjectMercury.Modifiers;
using ProjectMercury.Renderers;
using SpriteSheetRuntime;

namespace PhysicsDemolition
{
    public class ThresholdEventArgs : EventArgs
    {
        public bool IsCool { get; set; }
        public bool IsSingle { get; set; }
        public bool IsFast { get; set; }
    }

    public class Eyes
    {
        #region Variables
        ScreenManager _screenManager;
        GameScreen _gameScreen;
        Block _block;

        //Texture
        Texture2D _texture;
        /// <summary>
        /// Built from the block's style, its expression string and the direction suffix. For a
        /// Circle block looking north-east it reads "EyesCircle" + expression + "NE". It is
        /// evaluated on each use, so callers must re-read the sprite sheet after changing the
        /// suffix.
        /// </summary>
        protected string _imageNameEye { get { return "Eyes" + _block.BlockStyle + _block.ImageExpressionString + _imageEyeDirectionString; } }
        protected string _imageEyeDirectionString = "NN";
        private List<Vector2> _eyeOriginList = new List<Vector2>();
        private Vector2 _origin = Vector2.Zero;
        public EyeState EyeState;
        public EyeStateTracking EyeStateTracking;
        public Vector2 EyeStateTrackingTarget;
        protected float _eyeAngle;
        protected Rectangle _rectangleEye;
        private Vector2 _scale;

        //Animation
        private bool _isBlinking = false;
        private float _blinkIntervalTimer;
        private float _blinkDurationTimer;

        #endregion

        #region Constructors
        public Eyes(Block block, ScreenManager screenManager, GameScreen gameScreen)
        {
            _block = block;
            _screenManager = screenManager;
            _gameScreen = gameScreen;

            // The random amount added here differs per instance, so eyes created together do not
            // all reach their first blink check at the same moment.
            _blinkIntervalTimer = Dashboard.delayBetweenBlinkChecks + RandomHelper.NextFloat();
            // The blink length is 50% to 100% of the dashboard value. With durationOfBlink = 0.2
            // it falls between 0.1 and 0.2.
            _blinkDurationTimer = Dashboard.durationOfBlink * RandomHelper.NextFloat(0.5f, 1f);
        }
        #endregion

        #region Regular Methods
        public void Update(float elapsedTime)
        {
            // This counts down on every call, but it is only tested inside the Tracking/Idle
            // branch, so an overdue check fires as soon as that branch is next reached.
            _blinkIntervalTimer -= elapsedTime;

            if (EyeState == EyeState.Tracking)
            {
                //define target to focus on
                if (EyeStateTracking == EyeStateTracking.Cursor)
                {
                    EyeStateTrackingTarget = _gameScreen.CursorPositionWorldCoords;
                }
                else if (EyeStateTracking == EyeStateTracking.ThresholdLine)
                {
                    EyeStateTrackingTarget = new Vector2(_block.Position.X, 0f);
                }

                //calculate the direction of the eyes
                Vector2 dir;
                if (EyeStateTracking == EyeStateTracking.RopeConnectionPoint)
                {
                    // Here the target is used as an offset relative to the block rather than as a
                    // world position, so the block's position is not subtracted.
                    dir = -EyeStateTrackingTarget;
                }
                else
                {
                    dir = _block.Position - EyeStateTrackingTarget;
                }
                // X is negated before the vector is turned into an angle, so the angle's
                // horizontal sense is mirrored against the raw offset.
                dir.X = -dir.X;
                _eyeAngle = dir.ToRadians();

                //handle eyes directions
                if (_block.ExpressionState == ExpressionState.Idle)
                {
                    // While blinking, the suffix stays "Blink" and gaze changes are ignored until
                    // the blink ends.
                    if (_imageEyeDirectionString != GetImageEyeDirectionString(_eyeAngle) && _isBlinking == false)
                    {
                        _imageEyeDirectionString = GetImageEyeDirectionString(_eyeAngle);
                        _rectangleEye = _screenManager.GlobalSpriteSheet.SourceRectangle(_imageNameEye);
                    }

                    //handle blinking
                    if (_blinkIntervalTimer < 0f)
                    {
                        // The interval is reset whether or not a blink happens, so the probability
                        // is rolled once per delayBetweenBlinkChecks seconds of elapsed time.
                        _blinkIntervalTimer = Dashboard.delayBetweenBlinkChecks;
                        if (RandomHelper.NextFloat() < Dashboard.probabilityOfBlink)
                        {
                            _isBlinking = true;
                            _imageEyeDirectionString = "Blink";
                            _rectangleEye = _screenManager.GlobalSpriteSheet.SourceRectangle(_imageNameEye);
                        }
                    }

                    if (_isBlinking)
                    {
                        _blinkDurationTimer -= elapsedTime;
                        if (_blinkDurationTimer < 0f)
                        {
                            _isBlinking = false;
                            _blinkDurationTimer = Dashboard.durationOfBlink * RandomHelper.NextFloat(0.5f, 1f);
                            // Once the blink ends, the suffix snaps straight back to the current
                            // gaze direction rather than to the one held before the blink.
                            _imageEyeDirectionString = GetImageEyeDirectionString(_eyeAngle);
                            _rectangleEye = _screenManager.GlobalSpriteSheet.SourceRectangle(_imageNameEye);
                        }
                    }
                }
            }
        }

        public void Draw(float elapsedTime, SpriteBatch spriteBatch, SpriteFont spriteFont, Byte drawAlpha)
        {
            //Draw debug text
            Vector2 debugTextPos;
            if (_gameScreen.DebugViewEnabled)
            {
                debugTextPos = _block.Position;
                // The four debug lines are stacked upward from the block's position, 20 units
                // apart.
                debugTextPos.Y = debugTextPos.Y - 20f;
                DebugDisplay(spriteBatch, "_eyeAngle", _eyeAngle.ToString("n2"), debugTextPos);
                debugTextPos.Y = debugTextPos.Y - 20f;
                DebugDisplay(spriteBatch, "_imageNameEye", _imageNameEye, debugTextPos);
                debugTextPos.Y = debugTextPos.Y - 20f;
                DebugDisplay(spriteBatch, "_block.Position", _block.Position.ToString(), debugTextPos);
                debugTextPos.Y = debugTextPos.Y - 20f;
                DebugDisplay(spriteBatch, "_block.Origin", _block.Origin.ToString(), debugTextPos);
            }

            Color colorWithAlpha = Color.White;
            // The white tint leaves the sprite colours as they are, so only the caller's alpha
            // changes how it looks.
            colorWithAlpha.A = drawAlpha;

            if (EyeState == EyeState.Tracking)
            {
                //draw eyes
                foreach (Vector2 eyeOrigin in _eyeOriginList)
                {
                    // Every origin shares the same rectangle, position, rotation and scale, so
                    // each listed origin draws one eye offset from the block's position.
                    spriteBatch.Draw(_texture, _block.Position, _rectangleEye, colorWithAlpha, _block.Rotation, eyeOrigin, _scale, SpriteEffects.None, 0f);
                }
            }
        }

        private void DebugDisplay(SpriteBatch spriteBatch, string debugName, string debugStr, Vector2 debugTextPos)
        {
            string debugString = debugName + ": " + debugStr;
            spriteBatch.DrawString(_screenManager.SpriteFonts.DetailsFont, debugString, debugTextPos, Color.Black, 0f, _block.Origin, 1.0f, SpriteEffects.None, 0f);
        }

        private string GetImageEyeDirectionString(float eyeAngle)
        {
            // The angle is wrapped first so it can be tested against bands that lie within roughly
            // ±π.
            eyeAngle = eyeAngle.WrapAngle();

            // Each band spans about 0.785 radians and is centred on a compass direction. "SS" is
            // matched by two bands, one near +π and one near -π. Where two bands meet, the earlier
            // test wins, and "NN" is returned for any angle no band matches.
            if (eyeAngle.IsBetween(-0.393f, 0.393f)) return "NN";
            if (eyeAngle.IsBetween(0.393f, 1.178f)) return "NE";
            if (eyeAngle.IsBetween(1.178f, 1.963f)) return "EE";
            if (eyeAngle.IsBetween(1.963f, 2.749f)) return "SE";
            if (eyeAngle.IsBetween(2.749f, 3.142f)) return "SS";

            if (eyeAngle.IsBetween(-1.178f, -0.393f)) return "NW";
            if (eyeAngle.IsBetween(-1.963f, -1.178f)) return "WW";
            if (eyeAngle.IsBetween(-2.749f, -1.963f)) return "SW";
            if (eyeAngle.IsBetween(-3.142f, -2.749f)) return "SS";

            return "NN";
        }
        public void Load(Texture2D texture, Vector2 scale, string imageConfigString)
        {
            //Texture
            _texture = texture;
            // The name used here includes whatever direction suffix is current, which is "NN" for
            // a freshly built instance.
            _rectangleEye = _screenManager.GlobalSpriteSheet.SourceRectangle(_imageNameEye);
            Rectangle rectEye = _rectangleEye;

            _scale = _block.Scale;
            Vector2 origin;
            // The style picks a fixed offset that is passed on with the rectangle and config
            // string to build the origin list. Any style not listed uses a zero offset.
            if (_block.BlockStyle == BlockStyle.Rectangle)
            {
                origin = new Vector2(-24, -34);
            }
            else if (_block.BlockStyle == BlockStyle.Circle)
            {
                origin = new Vector2(-15, -25);
            }
            else if (_block.BlockStyle == BlockStyle.Pyramid)
            {
                origin = new Vector2(-15, -10);
            }
            else
            {
                origin = Vector2.Zero;
            }
            Actor.AddToOriginList(_eyeOriginList, imageConfigString, rectEye, origin);
        }
        #endregion
    }
}
