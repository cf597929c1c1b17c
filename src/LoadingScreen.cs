/*
 * Coordinates the move from one set of screens to another. Load tells every current screen to
 * exit and puts the loading screen on top. Once the loading screen is active and the only screen
 * left, it removes itself and adds the screens it was given, so the old screens have finished
 * transitioning off and unloading before the new ones load. For a slow load it shows a
 * "Loading..." message meanwhile.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PhysicsDemolition
{
    /// <summary>
    /// The loading screen coordinates transitions between screens, such as from the menus into
    /// the game.
    /// </summary>
    class LoadingScreen : GameScreen
    {
        #region Fields

        bool _loadingIsSlow;
        bool _otherScreensAreGone;

        GameScreen[] _screensToLoad;

        #endregion

        #region Initialization

        /// <summary>
        /// Private: loading screens are made through the static Load method.
        /// </summary>
        private LoadingScreen(bool loadingIsSlow, GameScreen[] screensToLoad)
        {
            _loadingIsSlow = loadingIsSlow;
            _screensToLoad = screensToLoad;

            TransitionOnTime = TimeSpan.FromSeconds(0.5);
        }

        /// <summary>
        /// Exits every screen on the manager and starts loading the given screens, which get
        /// controllingPlayer as their controlling player.
        /// </summary>
        public static void Load(ScreenManager screenManager, bool loadingIsSlow, PlayerIndex? controllingPlayer, params GameScreen[] screensToLoad)
        {
            // Tell all the current screens to transition off.
            foreach (GameScreen screen in screenManager.GetScreens())
            {
                screen.ExitScreen();
            }

            LoadingScreen loadingScreen = new LoadingScreen(loadingIsSlow, screensToLoad);

            screenManager.AddScreen(loadingScreen, controllingPlayer);
        }

        #endregion

        #region Update and Draw

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            // Once the old screens are gone, load the new ones.
            if (_otherScreensAreGone)
            {
                ScreenManager.RemoveScreen(this);

                foreach (GameScreen screen in _screensToLoad)
                {
                    if (screen != null)
                    {
                        ScreenManager.AddScreen(screen, ControllingPlayer);
                    }
                }

                // The load took a while, so the game timing should not try to catch up.
                ScreenManager.Game.ResetElapsedTime();
            }
        }

        /// <summary>
        /// The loading screen takes no input, so it never opens the pause menu.
        /// </summary>
        public override void HandleInput(InputState input, GameTime gameTime)
        {
        }

        public override void Draw(GameTime gameTime)
        {
            // Checked in Draw rather than Update: the old screens are only truly gone once the
            // loading screen has been drawn alone for a frame, so the message is on screen while
            // the new screens load.
            if ((ScreenState == ScreenState.Active) && (ScreenManager.GetScreens().Length == 1))
            {
                _otherScreensAreGone = true;
            }

            if (_loadingIsSlow)
            {
                SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
                SpriteFont font = ScreenManager.SpriteFonts.MenuSpriteFont;

                const string message = "Loading...";

                // Centre the text in the viewport.
                Viewport viewport = ScreenManager.GraphicsDevice.Viewport;
                Vector2 viewportSize = new Vector2(viewport.Width, viewport.Height);
                Vector2 textSize = font.MeasureString(message);
                Vector2 textPosition = (viewportSize - textSize) / 2;

                Color color = Dashboard.MenuTitleColor;
                color.A = TransitionAlpha;

                spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.None);
                spriteBatch.DrawString(font, message, textPosition, color);
                spriteBatch.End();
            }
        }

        #endregion
    }
}
