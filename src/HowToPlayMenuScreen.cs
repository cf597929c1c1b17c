/*
 * Shows the hints and tips with a single Back entry, in the same shape as the controls screen:
 * the physics title and Back come from the base menu, and Draw adds a translucent panel with one
 * hint a line on top, the button ones led by the button's picture from the buttons font. The
 * panel and text fade with the screen transition.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace PhysicsDemolition
{
    /// <summary>
    /// The hints and tips screen explains how the game is played.
    /// </summary>
    internal class HowToPlayMenuScreen : MenuScreen
    {
        #region Fields

        MenuEntry _backMenuEntry = new MenuEntry("Back");

        /// <summary>
        /// The button that leads each hint, or null for none; same order as _hints.
        /// </summary>
        readonly Buttons?[] _hintButtons =
        {
            null,
            Buttons.A,
            Buttons.B,
            Buttons.X,
            Buttons.Y,
            null,
            null,
            null,
            null,
        };

        readonly string[] _hints =
        {
            "Get every gerbil below the red line to clear a site",
            "places a demolition charge at the cursor",
            "over a block ties a rope: drag gently or it snaps",
            "disintegrates a gerbil where the cursor is",
            "moves on to the next site, or retries a failed one",
            "Avoid collateral damage: pink gerbils must not be hit",
            "Use one item, or all items in one go, for a WIPEOUT",
            "Falling gerbils can pick up useful items in the air",
            "Most flora detonate on contact with a gerbil",
        };

        #endregion

        #region Initialization

        /// <summary>
        /// Constructor.
        /// </summary>
        public HowToPlayMenuScreen()
            : base("Hints & Tips", true)
        {
            _positionTopMenuItem = Dashboard.menuItemTopLeft_HowToPlayMenuScreen;
        }

        public override void Initialize()
        {
            base.Initialize();
            _camera.ConfigureForMenuUsage();
        }

        public override void LoadContent()
        {
            base.LoadContent();

            // Back is wired straight to OnCancel and is the only menu entry on this screen.
            _backMenuEntry.Selected += OnCancel;
            MenuEntries.Add(_backMenuEntry);
        }

        public override void HandleInput(InputState input, GameTime gameTime)
        {
            // Accept input from any player
            ControllingPlayer = null;

            base.HandleInput(input, gameTime);
        }

        #endregion

        #region Draw

        /// <summary>
        /// Draws the hints panel over the base menu.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            SpriteFont font = ScreenManager.SpriteFonts.MenuSpriteFont;
            SpriteFonts spriteFonts = ScreenManager.SpriteFonts;

            base.Draw(gameTime);

            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.None);

            // Fade the panel and text with the transition.
            float fade = 1.0f - TransitionPosition;

            Color backgroundColor = new Color(10, 115, 247, 180);
            backgroundColor.A = (byte)(fade * backgroundColor.A);
            spriteBatch.Draw(ScreenManager.blankTexture, new Rectangle(100, 250, 1100, 370), backgroundColor);

            Color textColor = Color.Wheat;
            textColor.A = (byte)(fade * 255);
            Color buttonColor = Color.White;
            buttonColor.A = textColor.A;

            float textScale = 0.7f;
            Vector2 position = new Vector2(130, 262);

            for (int i = 0; i < _hints.Length; i++)
            {
                Vector2 textPosition = position;
                if (_hintButtons[i] != null)
                {
                    spriteBatch.DrawString(spriteFonts.ButtonsSpriteFont, spriteFonts.GetStringForButton(_hintButtons[i].Value), position - new Vector2(0, 16), buttonColor, 0, Vector2.Zero, 0.45f, SpriteEffects.None, 0f);
                    textPosition.X += 50;
                }

                spriteBatch.DrawString(font, _hints[i], textPosition, textColor, 0, Vector2.Zero, textScale, SpriteEffects.None, 0f);

                position.Y += 39;
            }

            spriteBatch.End();
        }

        #endregion
    }
}
