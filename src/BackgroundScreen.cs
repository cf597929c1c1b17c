/*
 * The bottom layer under the menus: a sky that pales towards the horizon and a few clouds that
 * drift slowly to the right and wrap around. It is never covered, so it stays drawn whatever
 * screens are on top of it, and it fades in and out with its own transitions.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PhysicsDemolition
{
    /// <summary>
    /// The background screen sits behind all the other menu screens.
    /// </summary>
    class BackgroundScreen : GameScreen
    {
        #region Fields

        Texture2D _cloudTexture;
        Texture2D _gradientSkyTexture;

        /// <summary>
        /// Colour the sky gradient fades to at the bottom; the top is the game's clear colour,
        /// Dashboard.SkyColor.
        /// </summary>
        readonly Color _skyLowerColor = Color.White;

        /// <summary>
        /// Each cloud's screen position, scale and speed in pixels a second.
        /// </summary>
        readonly Vector2[] _cloudPositions = { new Vector2(80, 40), new Vector2(520, 110), new Vector2(930, 60) };
        readonly float[] _cloudScales = { 1.0f, 0.7f, 0.85f };
        readonly float[] _cloudSpeeds = { 9f, 5f, 7f };

        #endregion

        #region Initialization

        public BackgroundScreen()
        {
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
        }

        public override void LoadContent()
        {
            _cloudTexture = ScreenManager.ContentManager.Load<Texture2D>("Content/Textures/Levels/cloud_01");
            _gradientSkyTexture = DrawingHelper.CreateGradientTextureAlpha(ScreenManager.GraphicsDevice, 256);
        }

        #endregion

        #region Update and Draw

        /// <summary>
        /// Passes false for coveredByOtherScreen, so the background never transitions off just
        /// because a menu is on top of it.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, false);

            float elapsedTime = (float)gameTime.ElapsedGameTime.TotalSeconds;

            for (int i = 0; i < _cloudPositions.Length; i++)
            {
                _cloudPositions[i].X += _cloudSpeeds[i] * elapsedTime;

                // Wraps to the left once the cloud has left the screen on the right.
                if (_cloudPositions[i].X > Game1.ScreenX)
                {
                    _cloudPositions[i].X = -_cloudTexture.Width * _cloudScales[i];
                }
            }
        }

        /// <summary>
        /// The background takes no input, so it never opens the pause menu.
        /// </summary>
        public override void HandleInput(InputState input, GameTime gameTime)
        {
        }

        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

            Color skyColor = _skyLowerColor;
            skyColor.A = (byte)(TransitionAlpha / 2);
            Color cloudColor = Color.White;
            cloudColor.A = TransitionAlpha;

            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.None);

            spriteBatch.Draw(_gradientSkyTexture, new Rectangle(0, 0, Game1.ScreenX, Game1.ScreenY), skyColor);

            for (int i = 0; i < _cloudPositions.Length; i++)
            {
                spriteBatch.Draw(_cloudTexture, _cloudPositions[i], null, cloudColor, 0f, Vector2.Zero, _cloudScales[i], SpriteEffects.None, 0f);
            }

            spriteBatch.End();
        }

        #endregion
    }
}
