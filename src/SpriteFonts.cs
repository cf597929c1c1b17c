/*
 * Loads the game's fonts once, in the constructor, through the given content manager (the screen
 * manager's, which has no root directory, hence the "Content/" prefix). The buttons font is a
 * texture font whose characters are pad buttons: '%' Start, '&' X, ''' Back, '(' Y, ')' A, '*' B.
 * Code draws a button either with GetStringForButton or with the character itself ("(" for Y,
 * "%" for Start).
 */
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace PhysicsDemolition
{
    public class SpriteFonts
    {
        SpriteFont _menuSpriteFont;
        SpriteFont _menuSpriteFontLarge;
        SpriteFont _buttonsSpriteFont;
        SpriteFont _detailsFont;

        public SpriteFonts(ContentManager contentManager)
        {
            _menuSpriteFont = contentManager.Load<SpriteFont>("Content/Fonts/MenuFont");
            _menuSpriteFontLarge = contentManager.Load<SpriteFont>("Content/Fonts/MenuFontLarge");
            _buttonsSpriteFont = contentManager.Load<SpriteFont>("Content/Fonts/ButtonsFont");
            _detailsFont = contentManager.Load<SpriteFont>("Content/Fonts/DetailsFont");
        }

        /// <summary>
        /// Menus, HUD, tutorial and message box text.
        /// </summary>
        public SpriteFont MenuSpriteFont { get { return _menuSpriteFont; } }

        /// <summary>
        /// Large letters, scaled down to fit letter blocks.
        /// </summary>
        public SpriteFont MenuSpriteFontLarge { get { return _menuSpriteFontLarge; } }

        /// <summary>
        /// Pad button pictures, one character each (see GetStringForButton).
        /// </summary>
        public SpriteFont ButtonsSpriteFont { get { return _buttonsSpriteFont; } }

        /// <summary>
        /// Small text: bomb fuses, the cursor and debug read-outs.
        /// </summary>
        public SpriteFont DetailsFont { get { return _detailsFont; } }

        /// <summary>
        /// The ButtonsSpriteFont character that pictures the button, or an empty string for a
        /// button the font has no picture of.
        /// </summary>
        public string GetStringForButton(Buttons button)
        {
            switch (button)
            {
                case Buttons.Start:
                    return "%";
                case Buttons.X:
                    return "&";
                case Buttons.Back:
                    return "'";
                case Buttons.Y:
                    return "(";
                case Buttons.A:
                    return ")";
                case Buttons.B:
                    return "*";
                default:
                    return string.Empty;
            }
        }
    }
}
