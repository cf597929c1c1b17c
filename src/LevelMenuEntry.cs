/*
 * Draws one level's entry on the level-select screen. On every frame it asks the level repository
 * for the level's completion status and picks the matching icon. It then draws a small faded panel
 * and border at the entry position and places the icon over it, enlarged by the selection fade.
 * When the entry is selected, it also writes the level's title, status, author line and score in a
 * fixed column, and frames the thumbnail that was handed over earlier through Load. The base menu
 * entry's drawing is issued last.
 */
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Mathematics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PhysicsDemolition;

namespace PhysicsDemolition
{
    /// <summary>
    /// A menu entry for a single level on the levels screen. It draws a panel with
    /// the level's status icon and, when selected, the level's details and thumbnail.
    /// </summary>
    internal class LevelMenuEntry : MenuEntry
    {
        #region Fields

        /// <summary>
        /// Reassigned on every Draw call from the current status; if the status matches none of the
        /// four cases, the previous texture is kept.
        /// </summary>
        private Texture2D _icon;
        /// <summary>
        /// Set only through Load; while it is null, the selected view draws no thumbnail or frame.
        /// </summary>
        private Texture2D _thumbnail;
        /// <summary>
        /// Half the thumbnail size, used as the draw origin so the thumbnail and both frames centre
        /// on Dashboard.levelsMenu_PanelThumbnailCentre.
        /// </summary>
        private Vector2 _origin;

        #endregion

        #region Constructors

        public LevelMenuEntry(string levelName, int levelNumber, bool centerHorizontally)
            : base(levelName, levelNumber, centerHorizontally)
        {
        }

        #endregion

        #region Draw

        public override int GetHeight(MenuScreen screen)
        {
            // Row height is the menu font's line spacing plus a fixed 48 pixels of room for the
            // panel and icon.
            return screen.ScreenManager.SpriteFonts.MenuSpriteFont.LineSpacing + Dashboard.levelColumnVerticalSpacing;
        }

        /// <summary>
        /// Draws the menu entry. This can be overridden to customize the appearance.
        /// </summary>
        public override void Draw(MenuScreen menuScreen, Vector2 position, bool isSelected, GameTime gameTime)
        {
            // The cast requires the entry to sit on a LevelsMenuScreen; on any other screen it
            // throws InvalidCastException.
            LevelsMenuScreen screen = (LevelsMenuScreen)menuScreen;
            SpriteFont font = screen.ScreenManager.SpriteFonts.MenuSpriteFont;

            // True only for the Wipeout status, which already shows the full gold icon, so the
            // small gold indicator is skipped.
            bool isWipeout = false;

            LevelCompletionStatus status = screen.ScreenManager.LevelRepository.GetLevelStatus(Level);
            switch (status)
            {
                case LevelCompletionStatus.Locked:
                    _icon = screen.LevelLockedTexture; break;
                case LevelCompletionStatus.Unlocked:
                    _icon = screen.LevelUnlockedTexture; break;
                case LevelCompletionStatus.Completed:
                    _icon = screen.LevelCompletedTexture; break;
                case LevelCompletionStatus.Wipeout:
                    _icon = screen.LevelCompletedGoldTexture; isWipeout = true; break;
            }

            // Combined with isWipeout, this decides whether the small gold hint is drawn: it
            // appears only for levels that can be wiped out but are not yet.
            bool isWipeoutable = screen.ScreenManager.LevelRepository.GetLevelIsWipeoutAbleFlag(Level);

            Color color = (isSelected)
                              ? Color.White
                              : Dashboard.levelsMenu_PanelColor;
            // Alpha is the panel colour's alpha scaled by how far the screen has come in; for
            // example, alpha 200 at TransitionPosition 0.25 gives (1 - 0.25) * 200 = 150.
            color.A = (byte)((1.0F - screen.TransitionPosition) * Dashboard.levelsMenu_PanelColor.A);

            // The panel is 62 by 86 pixels and starts 30 pixels left of and above the entry
            // position, so that position falls near the panel's horizontal middle and in its upper
            // part.
            Rectangle panelRectangle = new Rectangle((int)position.X - 30, (int)position.Y - 30, 62, 86);

            screen.ScreenManager.SpriteBatch.Draw(screen.ScreenManager.blankTexture, panelRectangle, color);

            Color borderColor;
            borderColor = Color.White;
            // The border takes the panel's faded alpha so both fade together.
            borderColor.A = color.A;

            Vector2 borderPosition;
            // Used only as the anchor for the wipeout indicator, 5 pixels left of and 3 above the
            // panel corner.
            borderPosition = new Vector2(panelRectangle.X - 5, panelRectangle.Y - 3);

            screen.ScreenManager.SpriteBatch.Draw(screen.LevelPanelBorderSmall, panelRectangle, borderColor);

            if (!isWipeout)
            {
                if (isWipeoutable)
                {
                    Color wipeoutIndicatorColor;
                    wipeoutIndicatorColor = Color.White;
                    // The indicator's alpha is 70% of the transition alpha; 255 gives 178.5, which
                    // truncates to 178.
                    wipeoutIndicatorColor.A = (byte)((float)screen.TransitionAlpha * 0.7f);

                    Vector2 wipeoutIndicatorPosition;
                    // 42 pixels right of the anchor, which is 37 pixels right of the panel's left
                    // edge.
                    wipeoutIndicatorPosition = borderPosition + new Vector2(42.0f, 0.0f);

                    float wipeoutIndicatorScale = 0.28f;

                    screen.ScreenManager.SpriteBatch.Draw(screen.LevelCompletedGoldTexture, wipeoutIndicatorPosition, null, wipeoutIndicatorColor, 0f, Vector2.Zero, wipeoutIndicatorScale, SpriteEffects.None, 1.0f);
                }
            }

            Color iconColor = Color.White;
            iconColor.A = screen.TransitionAlpha;

            float iconAngle = 0.0f;

            // The icon grows by 0.2 times the base entry's _selectionFade; a fade of 1 makes the
            // scale factor 1.2.
            float selectionFade = 0.2f * _selectionFade;

            Vector2 iconOrigin = Vector2.Zero;

            float iconScale;
            if (status == LevelCompletionStatus.Wipeout)
            {
                iconScale = 0.45f;
                iconScale *= 1 + selectionFade;
                // The origin is in texture space and is subtracted from position, so a larger X
                // shifts the icon left; with scale 0.45 and a name 100 pixels wide, X is 100 / 2 *
                // 0.45 + 52 = 74.5.
                iconOrigin = new Vector2(font.MeasureString(_text).X / 2.0f * iconScale + 52, -5f);
            }
            else
            {
                iconScale = 0.3f;
                iconScale *= 1 + selectionFade;
                // Other icons use scale 0.3 and a Y origin of -35, which places them lower than
                // the gold icon's -5.
                iconOrigin = new Vector2(font.MeasureString(_text).X / 2.0f * iconScale + 55, -35f);
            }

            screen.ScreenManager.SpriteBatch.Draw(_icon, position, null, iconColor, iconAngle, iconOrigin, iconScale, SpriteEffects.None, 1.0f);

            // Draw the selected entry in a different color.
            if (isSelected)
            {
                #region Text

                float textScale = 0.8f;

                Color detailsTextColor = Dashboard.MenuEntrySelected;
                detailsTextColor = new Color(detailsTextColor.R, detailsTextColor.G, detailsTextColor.B, screen.TransitionAlpha);
                Color textColor = Dashboard.MenuTitleColor;
                textColor = new Color(textColor.R, textColor.G, textColor.B, screen.TransitionAlpha);
                int offsetY = 40;
                int offsetX = 750;
                // The details column starts at screen point (750, 290) and each line moves down 40
                // pixels, so the four lines sit at Y 290, 330, 370 and 410.
                Vector2 textPosition = new Vector2(offsetX, 290);

                string text;

                // LevelList is indexed from zero while Level counts from one, so level 1 reads
                // element 0.
                text = screen.ScreenManager.LevelRepository.LevelList[Level - 1];
                screen.ScreenManager.SpriteBatch.DrawString(screen.ScreenManager.SpriteFonts.MenuSpriteFont, text, textPosition, textColor, 0.0f, Vector2.Zero, textScale, SpriteEffects.None, 1.0f);
                textPosition.Y += offsetY;

                text = "Status: " + screen.ScreenManager.LevelRepository.GetLevelStatus(Level).ToDisplayString();
                // Only the title line uses the title colour; the status, author and score lines
                // use the selected-entry colour.
                screen.ScreenManager.SpriteBatch.DrawString(screen.ScreenManager.SpriteFonts.MenuSpriteFont, text, textPosition, detailsTextColor, 0.0f, Vector2.Zero, textScale, SpriteEffects.None, 1.0f);
                textPosition.Y += offsetY;

                text = "By: " + screen.ScreenManager.LevelRepository.GetLevelPlayerName(Level);
                screen.ScreenManager.SpriteBatch.DrawString(screen.ScreenManager.SpriteFonts.MenuSpriteFont, text, textPosition, detailsTextColor, 0.0f, Vector2.Zero, textScale, SpriteEffects.None, 1.0f);
                textPosition.Y += offsetY;

                text = "Score: " + screen.ScreenManager.LevelRepository.GetLevelScore(Level).ToString();
                screen.ScreenManager.SpriteBatch.DrawString(screen.ScreenManager.SpriteFonts.MenuSpriteFont, text, textPosition, detailsTextColor, 0.0f, Vector2.Zero, textScale, SpriteEffects.None, 1.0f);

                #endregion

                Color rectangleColor = Color.White;
                Color rectangleSmallColor = Color.LightGray;
                Color rectangleLargeColor = Color.DarkGray;

                int innerFrameWidth = 3;
                // Two frame bands: an inner light grey band 3 pixels wide and an outer dark grey
                // band 2 pixels wide.
                int outerFrameWidth = 2;

                rectangleColor.A = screen.TransitionAlpha;
                rectangleSmallColor.A = screen.TransitionAlpha;
                rectangleLargeColor.A = screen.TransitionAlpha;
                if (_thumbnail != null)
                {
                    #region thumb
                    // The inner frame is the thumbnail grown by 3 pixels on each side; a 128x96
                    // thumbnail gives 134x102.
                    Rectangle innerFrame = new Rectangle((int)(Dashboard.levelsMenu_PanelThumbnailCentre.X - _origin.X - innerFrameWidth),
                                            (int)(Dashboard.levelsMenu_PanelThumbnailCentre.Y - _origin.Y - innerFrameWidth),
                                            _thumbnail.Width + (2 * innerFrameWidth),
                                            _thumbnail.Height + (2 * innerFrameWidth));

                    // The outer frame grows by 3 + 2 = 5 pixels on each side, so the same
                    // thumbnail gives 138x106.
                    Rectangle outerFrame = new Rectangle((int)(Dashboard.levelsMenu_PanelThumbnailCentre.X - _origin.X - innerFrameWidth - outerFrameWidth),
                        (int)(Dashboard.levelsMenu_PanelThumbnailCentre.Y - _origin.Y - innerFrameWidth - outerFrameWidth),
                        _thumbnail.Width + (2 * (innerFrameWidth + outerFrameWidth)),
                        _thumbnail.Height + (2 * (innerFrameWidth + outerFrameWidth)));

                    // Drawn from largest to smallest, so each layer leaves only the rim of the one
                    // beneath visible.
                    screen.ScreenManager.SpriteBatch.Draw(screen.ScreenManager.blankTexture, outerFrame, rectangleLargeColor);
                    screen.ScreenManager.SpriteBatch.Draw(screen.ScreenManager.blankTexture, innerFrame, rectangleSmallColor);

                    screen.ScreenManager.SpriteBatch.Draw(_thumbnail, Dashboard.levelsMenu_PanelThumbnailCentre, null, rectangleColor, 0.0f, _origin, 1, SpriteEffects.None, 1.0f);
                    #endregion
                }
            }


            base.Draw(screen, position, isSelected, gameTime);
        }

        #endregion

        public void Load(Texture2D thumbnailTexture)
        {
            _thumbnail = thumbnailTexture;
            if (_thumbnail != null)
            {
                // Integer halves: a 75-pixel-wide image gives origin X 37.
                _origin = new Vector2(_thumbnail.Width/2, _thumbnail.Height/2);
            }
        }
    }
}
