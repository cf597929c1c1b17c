/*
 * Shows a popup message box that pauses the game while it is loaded and unpauses it when unloaded.
 * The constructor appends a button prompt that matches one of three modes: OK only, purchase, or
 * OK/cancel. HandleInput raises Accepted, Cancelled or Purchased and exits the screen. In Bounce
 * mode, Draw animates the box during its transitions by scaling it around the screen centre with
 * curves from the screen manager.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;


namespace PhysicsDemolition
{
    /// <summary>
    /// A popup message box screen, used to display "are you sure?"
    /// confirmation messages.
    /// </summary>
    class MessageBoxScreen : GameScreen
    {
        /// <summary>
        /// The screen centre is the pivot for the bounce scaling in the camera matrix.
        /// </summary>
        private readonly float _halfScreenX = Game1.ScreenX / 2;
        private readonly float _halfScreenY = Game1.ScreenY / 2;

        string message;
        Texture2D gradientTexture;
        Texture2D backgroundTexture;
        Texture2D borderTexture;
        SpriteBatchTexts _spriteBatchTexts;

        MessageBoxTransitionEffect _transitionEffect;
        float _cameraMatrixZoom;
        float _cameraMatrixZoomX;
        float _cameraMatrixZoomY;
        float _cameraMatrixRotation;

        Vector2 _textSize;
        Vector2 _textPosition;
        Rectangle _backgroundRectangle;

        Color titleColor;
        Color textColor;
        Color shadowColor;
        Color shadowButtonColor;
        Color fadeColor;

        bool _useOKOnly;
        bool _usePurchase;

        public event EventHandler<PlayerIndexEventArgs> Accepted;
        public event EventHandler<PlayerIndexEventArgs> Cancelled;
        public event EventHandler<PlayerIndexEventArgs> Purchased;

        public MessageBoxTransitionEffect TransitionEffect
        {
            get { return _transitionEffect; }
        }


        /// <summary>
        /// Moves the screen centre to the origin, then scales and rotates, then moves it back, so
        /// the box grows around the middle of the screen and not its top-left corner. The
        /// horizontal and vertical zooms are separate, which lets the box stretch unevenly.
        /// Rotation stays 0 here.
        /// </summary>
        Matrix _cameraMatrixFixedAndCentred
        {
            get
            {
                return Matrix.Identity *
                    Matrix.CreateTranslation(new Vector3(-_halfScreenX, -_halfScreenY, 0.0f)) *
                    Matrix.CreateScale(_cameraMatrixZoomX, _cameraMatrixZoomY, _cameraMatrixZoomY) *
                    Matrix.CreateRotationZ(_cameraMatrixRotation) *
                    Matrix.CreateTranslation(new Vector3(_halfScreenX, _halfScreenY, 0.0f));
            }
        }


        /// <summary>
        /// Constructor automatically includes the standard "A=ok,B=cancel" usage text prompt.
        /// </summary>
        public MessageBoxScreen(string message)
            : this(message, true, false, false)
        { 
        }


        public MessageBoxScreen(string message, bool includeUsageText, bool useOKOnly)
            : this(message, includeUsageText, useOKOnly, false)
        {
        }


        /// <summary>
        /// Constructor lets the caller specify whether to include the standard
        /// "A=ok,B=cancel" usage text prompt.
        /// </summary>
        public MessageBoxScreen(string message, bool includeUsageText, bool useOKOnly, bool usePurchase)
        {
            _useOKOnly = useOKOnly;
            _usePurchase = usePurchase;

            if (includeUsageText)
            {
                if (_useOKOnly)
                {
                    this.message = message + "\n\n" + "[A]";
                }
                else if (_usePurchase)
                {
                    this.message = message + "\n\n" + "[A] Not now  [X] Yes, buy!";
                }
                else
                {
                    this.message = message + "\n\n" + "[A] OK  [B] Cancel";
                }
            }
            else
            {
                this.message = message;
            }

            // As a popup, this screen is drawn over the screens beneath it instead of replacing
            // them.
            IsPopup = true;

            TransitionOnTime = TimeSpan.FromSeconds(0.33);
            TransitionOffTime = TimeSpan.FromSeconds(0.33);

            _transitionEffect = MessageBoxTransitionEffect.Bounce;

            textColor = Dashboard.PopupTextColor;
            shadowColor = Color.Green;

            fadeColor = Color.White;

            shadowButtonColor = Color.DarkGreen;
        }


        /// <summary>
        /// Loads graphics content for this screen. This uses the shared ContentManager
        /// provided by the Game class, so the content will remain loaded forever.
        /// Whenever a subsequent MessageBoxScreen tries to load this same content,
        /// it will just get back another reference to the already loaded data.
        /// </summary>
        public override void LoadContent()
        {
            ContentManager content = ScreenManager.Game.Content;

            gradientTexture = content.Load<Texture2D>("Textures/System/gradient");
            backgroundTexture = content.Load<Texture2D>("Textures/Menus/menu_popup_background_large");
            borderTexture = content.Load<Texture2D>("Textures/System/blank");

            _spriteBatchTexts = new SpriteBatchTexts();
            _spriteBatchTexts.LoadContent(content, ScreenManager);

            SpriteFont menuSpriteFont = this.ScreenManager.SpriteFonts.MenuSpriteFont;
            Viewport viewport = ScreenManager.GraphicsDevice.Viewport;
            Vector2 viewportSize = new Vector2(viewport.Width, viewport.Height);

            _textSize = menuSpriteFont.MeasureString(message);
            _textPosition = (viewportSize - _textSize) / 2;
            // Pads the text by 32 px left and right and 16 px top and bottom. For example, text
            // measuring 200x100 in a 1280x720 viewport sits at (540, 310), giving a box at (508,
            // 294) sized 264x132.
            _backgroundRectangle = new Rectangle((int)_textPosition.X-32, (int)_textPosition.Y-16, (int)_textSize.X +64, (int)_textSize.Y +32);

            _cameraMatrixZoom = 1.0f;
            _cameraMatrixRotation = 0.0f;

            this.ScreenManager.IsGamePaused = true;
        }


        /// <summary>
        /// Keeps the game paused while the message box is shown.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            // Setting the flag every frame undoes any clearing of it while the box is open.
            this.ScreenManager.IsGamePaused = true;
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }


        public override void UnloadContent()
        {
            base.UnloadContent();
            this.ScreenManager.IsGamePaused = false;
        }


        /// <summary>
        /// Responds to user input, accepting or cancelling the message box.
        /// </summary>
        public override void HandleInput(InputState input, GameTime gameTime)
        {
            PlayerIndex playerIndex;

            // Select always accepts and closes the box, including in purchase mode, where the
            // prompt labels [A] as "Not now".
            if (input.IsMenuSelect(ControllingPlayer, out playerIndex))
            {
                if (Accepted != null)
                {
                    Accepted(this, new PlayerIndexEventArgs(playerIndex));
                }

                ExitScreen();
            }
            else if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                // Cancel is ignored in OK-only and purchase modes, so those boxes close only
                // through select or, in purchase mode, X.
                if (!_useOKOnly && !_usePurchase)
                {
                    if (Cancelled != null)
                    {
                        Cancelled(this, new PlayerIndexEventArgs(playerIndex));
                    }

                    ExitScreen();
                }
            }
            else if (input.IsMenuX(ControllingPlayer, out playerIndex))
            {
                // X does nothing unless the box is in purchase mode.
                if (_usePurchase)
                {
                    if (Purchased != null)
                    {
                        Purchased(this, new PlayerIndexEventArgs(playerIndex));
                    }

                    ExitScreen();
                }
            }
        }


        /// <summary>
        /// Draws the message box.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

            // Darken down any other screens that were drawn beneath the popup.
            this.ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 2 / 3);

            byte alpha;
            // The bounce applies only while the box is opening or closing. Once fully shown, the
            // box is drawn with no transform at TransitionAlpha.
            bool usePopupAnimation = (_transitionEffect == MessageBoxTransitionEffect.Bounce && (ScreenState == PhysicsDemolition.ScreenState.TransitionOn || ScreenState == PhysicsDemolition.ScreenState.TransitionOff));
            if (usePopupAnimation)
            {
                // The curves are sampled at TransitionPositionInverse, so opening and closing run
                // along the same curve in opposite directions. Each curve gives one axis's zoom or
                // the 0-to-1 alpha, which is scaled to 0–255 here.
                _cameraMatrixZoomX = _screenManager.CurveBounceWindow_H.Evaluate(TransitionPositionInverse);
                _cameraMatrixZoomY = _screenManager.CurveBounceWindow_V.Evaluate(TransitionPositionInverse);
                alpha = (byte)(255f * _screenManager.CurveBounceWindow_A.Evaluate(TransitionPositionInverse));
                spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None, _cameraMatrixFixedAndCentred);

            }
            else
            {
                spriteBatch.Begin();
                alpha = TransitionAlpha;
            }
            {
                // Assign the alpha 
                titleColor.A = alpha;
                textColor.A = alpha;
                shadowColor.A = alpha;
                shadowButtonColor.A = alpha;
                fadeColor.A = alpha;

                // The blank texture, tinted with the shadow color, forms a solid backing under the
                // background texture, which covers the same rectangle.
                spriteBatch.Draw(borderTexture, _backgroundRectangle, shadowColor);
                spriteBatch.Draw(backgroundTexture, _backgroundRectangle, fadeColor);

                _spriteBatchTexts.Draw(spriteBatch, message, _textPosition, textColor, fadeColor, false);
            }
            spriteBatch.End();
        }
    }
}
