/*
 * Draws text in the menu font with button tokens in it ("[A] OK  [B] Cancel"): each "[A]", "[B]",
 * "[X]" or "[Y]" is drawn as that pad button from the buttons font, centred in the space the token
 * itself takes in the menu font. The text therefore covers exactly the area that
 * MenuSpriteFont.MeasureString gives for it, tokens included, which is how MessageBoxScreen lays out
 * its box. LoadContent takes the fonts from the screen manager's SpriteFonts, so it runs after the
 * screen manager is initialized. Draw runs inside the caller's Begin/End.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace PhysicsDemolition
{
    public class SpriteBatchTexts
    {
        /// <summary>
        /// Button glyph scale: the picture (60 pixels across in its 80 by 120 cell) comes out
        /// about as high as a capital letter.
        /// </summary>
        const float _buttonScale = 0.55f;
        /// <summary>
        /// Centre of the button picture in its cell.
        /// </summary>
        static readonly Vector2 _buttonCentre = new Vector2(36f, 75f);

        SpriteFonts _spriteFonts;
        SpriteFont _textFont;
        SpriteFont _buttonsFont;

        /// <summary>
        /// The fonts are already loaded by the screen manager; the content manager brings nothing
        /// more.
        /// </summary>
        public void LoadContent(ContentManager contentManager, ScreenManager screenManager)
        {
            _spriteFonts = screenManager.SpriteFonts;
            _textFont = _spriteFonts.MenuSpriteFont;
            _buttonsFont = _spriteFonts.ButtonsSpriteFont;
        }

        /// <summary>
        /// Draws text line by line from position (its top-left corner, or its centre when centred
        /// is true), the words in textColor and the buttons in buttonColor.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch, string text, Vector2 position, Color textColor, Color buttonColor, bool centred)
        {
            if (centred)
            {
                position -= _textFont.MeasureString(text) / 2f;
            }

            float lineSpacing = _textFont.LineSpacing;
            Vector2 linePosition = position;

            foreach (string line in text.Split('\n'))
            {
                Vector2 cursor = linePosition;
                int segmentStart = 0;

                for (int i = 0; i < line.Length; i++)
                {
                    Buttons? button = GetTokenButton(line, i);
                    if (button == null)
                    {
                        continue;
                    }

                    // Words before the token.
                    string segment = line.Substring(segmentStart, i - segmentStart);
                    spriteBatch.DrawString(_textFont, segment, cursor, textColor);
                    cursor.X += _textFont.MeasureString(segment).X;

                    // The button, centred in the token's own width and on the line's middle.
                    string token = line.Substring(i, 3);
                    float tokenWidth = _textFont.MeasureString(token).X;
                    Vector2 buttonPosition = cursor + new Vector2(tokenWidth, lineSpacing) / 2f - _buttonCentre * _buttonScale;
                    spriteBatch.DrawString(_buttonsFont, _spriteFonts.GetStringForButton(button.Value), buttonPosition,
                        buttonColor, 0f, Vector2.Zero, _buttonScale, SpriteEffects.None, 0f);
                    cursor.X += tokenWidth;

                    i += 2;
                    segmentStart = i + 1;
                }

                spriteBatch.DrawString(_textFont, line.Substring(segmentStart), cursor, textColor);

                linePosition.Y += lineSpacing;
            }
        }

        /// <summary>
        /// The button named by a "[A]", "[B]", "[X]" or "[Y]" token starting at index, or null.
        /// </summary>
        static Buttons? GetTokenButton(string line, int index)
        {
            if (line[index] != '[' || index + 2 >= line.Length || line[index + 2] != ']')
            {
                return null;
            }

            switch (line[index + 1])
            {
                case 'A':
                    return Buttons.A;
                case 'B':
                    return Buttons.B;
                case 'X':
                    return Buttons.X;
                case 'Y':
                    return Buttons.Y;
                default:
                    return null;
            }
        }
    }
}
