/*
 * Holds one text item of a menu: its text, nesting level and alignment. It raises Selected when
 * chosen, and each Update eases a selection fade toward 1 or 0. Draw uses that fade to enlarge the
 * text by up to a fifth and takes its alpha from the screen's transition. GetHeight reports one
 * unscaled line, so the growth never shifts the layout.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using StateManagement;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Controllers;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Dynamics.Joints;
using FarseerGames.FarseerPhysics.Factories;
using FarseerGames.FarseerPhysics.Mathematics;

namespace PhysicsDemolition
{
    internal class MenuEntry
    {
        /// <summary>
        /// The text rendered for this entry.
        /// </summary>
        protected string _text;

        /// <summary>
        /// Tracks a fading selection effect on the entry.
        /// </summary>
        /// <remarks>
        /// The entries transition out of the selection effect when they are deselected.
        /// </remarks>
        protected float _selectionFade;

        // If true, this menu entry will be horizontally centered on screen, rather than just left pushed
        protected bool _centerHorizontally;

        /// <summary>
        /// Nesting level given to the constructors; 0 unless passed in.
        /// </summary>
        public int Level;

        public string Text
        {
            get { return _text; }
            set{ _text = value; }
        }

        public event EventHandler<PlayerIndexEventArgs> Selected;

        /// <summary>
        /// Raises Selected only when there are subscribers, passing on which player chose the
        /// entry.
        /// </summary>
        protected internal virtual void OnSelectEntry(PlayerIndex playerIndex)
        {
            if (Selected != null)
                Selected(this, new PlayerIndexEventArgs(playerIndex));
        }

        /// <summary>
        /// Chains through the text-only constructor, whose defaults of level 0 and centred are then
        /// overwritten here.
        /// </summary>
        public MenuEntry(string text, int level, bool centerHorizontally)
            : this(text)
        {
            CreateMenuEntry(text, level, centerHorizontally);
        }

        public MenuEntry(string text, int level)
            : this(text)
        {
            CreateMenuEntry(text, level, false);
        }

        /// <summary>
        /// Text only: level 0 and centred.
        /// </summary>
        public MenuEntry(string text)
        {
            CreateMenuEntry(text, 0, true);
        }

        public MenuEntry(string text, bool centerHorizontally)
        {
            CreateMenuEntry(text, 0, centerHorizontally);
        }

        private void CreateMenuEntry(string text, int level, bool centerHorizontally)
        {
            _text = text;
            this.Level = level;
            _centerHorizontally = centerHorizontally;
        }

        public virtual void Update(MenuScreen screen, bool isSelected, GameTime gameTime)
        {
            // When the menu selection changes, entries gradually fade between
            // their selected and deselected appearance, rather than instantly
            // popping to the new state.
            float fadeSpeed = (float)gameTime.ElapsedGameTime.TotalSeconds * 4;

            // The fade moves 4 units per second, so a full change takes a quarter of a second,
            // about 15 frames at 60 per second; clamping keeps it within 0 to 1.
            if (isSelected)
                _selectionFade = Math.Min(_selectionFade + fadeSpeed, 1);
            else
                _selectionFade = Math.Max(_selectionFade - fadeSpeed, 0);
        }

        /// <summary>
        /// Draws the menu entry. This can be overridden to customize the appearance.
        /// </summary>
        public virtual void Draw(MenuScreen screen, Vector2 position, bool isSelected,
                                 GameTime gameTime)
        {
            // The colour switches at once on selection; only the size follows the gradual fade.
            Color color = isSelected ? Dashboard.MenuEntrySelected : Dashboard.MenuEntryNotSelected;

            // Grows from 1 with no fade to 1.2 when fully selected.
            float scale = 1 + 0.2f * _selectionFade;

            // Modify the alpha to fade text out during transitions.
            color = new Color(color.R, color.G, color.B, screen.TransitionAlpha);

            ScreenManager screenManager = screen.ScreenManager;
            SpriteBatch spriteBatch = screenManager.SpriteBatch;
            SpriteFont spriteFont = screenManager.SpriteFonts.MenuSpriteFont;

            Vector2 origin;

            if (_centerHorizontally)
            {
                // An origin at half the line spacing, in whole pixels, makes position the vertical
                // centre of the line.
                origin = new Vector2(0, spriteFont.LineSpacing / 2);
                // Adding half the measured width moves the origin to the middle of the text, so
                // position becomes its horizontal centre and scaling grows it evenly in both
                // directions.
                Vector2 halfSize = new Vector2(spriteFont.MeasureString(_text).X, 0) / 2;
                spriteBatch.DrawString(spriteFont, _text, position, color, 0, origin + halfSize, scale, SpriteEffects.None, 0);
            }
            else
            {
                // Left-aligned text starts at position and grows to the right, and evenly above
                // and below its centre line.
                origin = new Vector2(0, spriteFont.LineSpacing / 2);
                spriteBatch.DrawString(spriteFont, _text, position, color, 0, origin, scale, SpriteEffects.None, 0);
            }
        }

        /// <summary>
        /// Queries how much space this menu entry requires.
        /// </summary>
        public virtual int GetHeight(MenuScreen screen)
        {
            // Always one line of the menu font, regardless of the current selection scale.
            return screen.ScreenManager.SpriteFonts.MenuSpriteFont.LineSpacing;
        }
    }
}
