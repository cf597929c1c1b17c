/*
 * Draws the credits as a translucent blue panel with three blocks of wheat-coloured text at
 * scales 0.7, 0.7 and 0.6 (at 0.7 the first line fits the panel), then lets the base menu draw
 * its single Back entry on top. Every alpha is scaled by one minus TransitionPosition, so the
 * panel and text fade together while the screen
 * transitions. LoadContent wires Back to OnCancel and adds it to MenuEntries before the base
 * loads. HandleInput clears ControllingPlayer on every call, before the base handles input.
 */
using AdvancedCollections;
using FarseerPhysics;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Collision.Shapes;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using EasyStorage;
using ProjectMercury;
using ProjectMercury.Emitters;
using ProjectMercury.Modifiers;
using ProjectMercury.Renderers;
using SpriteSheetRuntime;

namespace PhysicsDemolition
{
    /// <summary>
    /// The credits screen is brought up over the top of the main menu
    /// screen, and lists the people and tools behind the game.
    /// </summary>
    internal class CreditsMenuScreen : MenuScreen
    {
        #region Fields

        /// <summary>
        /// The only menu entry. LoadContent hooks its Selected event to OnCancel, so choosing it
        /// acts the same as a cancel.
        /// </summary>
        MenuEntry _backMenuEntry = new MenuEntry("Back");

        #endregion


        #region Initialization


        /// <summary>
        /// Constructor.
        /// </summary>
        public CreditsMenuScreen()
            : base("Credits", true)
        {
            // Places the menu entries using this screen's own position constant on Dashboard.
            _positionTopMenuItem = Dashboard.menuItemTopLeft_CreditsMenuScreen;
        }

        /// <summary>
        /// Initialize the screen
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            // Runs after base.Initialize, so the menu camera setup comes after the base screen's
            // own initialization.
            _camera.ConfigureForMenuUsage();

        }

        /// <summary>
        /// Handle user input.
        /// </summary>
        public override void HandleInput(InputState input, GameTime gameTime)
        {
            // Watch for selecting efrom any controller.
            ControllingPlayer = null;

            base.HandleInput(input, gameTime);
        }

        /// <summary>
        /// Load the needed content.
        /// </summary>
        public override void LoadContent()
        {
            // Hooking and adding the entry before base.LoadContent means the base menu loads with
            // the entry already in the list and wired.
            _backMenuEntry.Selected += OnCancel;
            MenuEntries.Add(_backMenuEntry);
            
            base.LoadContent();
        }

        #endregion

        #region Draw

        /// <summary>
        /// Draw.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = this.ScreenManager.SpriteBatch;
            SpriteFont font = this.ScreenManager.SpriteFonts.MenuSpriteFont;

            string creditTextLine1 = "Development: Bramblewood Games" +
                "  Art: Tom Harlow (artist.example)";
            // The leading newline drops this block one row below the first, because both start
            // near the same y (250 and 255). Its other newlines break it into further rows.
            string creditTextLine2 = "\n" +
                "Voice: Mara" + 
                "  Music: Paul Whitmore (music.example) " +
                "(Sch. Weasel,\nMachinations, Sovereign)" +
                "  Physics: Farseer (farseer.codeplex.com)\n" +
                "    Particles: Mercury (mpe.codeplex.com)" +
                "  Level Editor: Gleed2D";
            // Drawn on its own at y 430 and at the smallest scale (0.6), so the long list of sound
            // sources sits in the lower part of the panel, which spans y 250 to 650.
            string creditTextLine3 = "Sound Effects: FreeSound.Org Creative Commons " + 
                "+1 License.  Usernames,\ntracks: " +
                "'boomcrafter' samplepack: battle fx; " +
                "'fieldrec42' sample pack: War n\n" +
                "Battle sounds; " +
                "'clickmaker' sample pack: buttons; " +
                "'wavetide' track\n35108; " +
                "'dropletz' tracks 81054, 63175; " +
                "'tinbell' tracks 634166, 74441;\n" +
                "'postfin' track 559052, " +
                "'strummer88' track 533680; " +
                "'Island_K'  track\n7037; " +
                "'lakeperch' tracks 34201, " +
                "                       33629; " +
                "'Stone Rover', 59263.";

            spriteBatch.Begin();
            Color backgroundColor = new Color(10, 115, 247, 180);
            Rectangle backgroundRectangle = new Rectangle(100, 250, 1100, 400);
            // Fades the panel with the transition: alpha is 180 × (1 − TransitionPosition). For
            // example, 0.5 gives 90 and 1 gives 0, and the byte cast truncates any fraction.
            backgroundColor.A = (byte)((float)(1.0 - TransitionPosition) * backgroundColor.A);
            spriteBatch.Draw(
                this.ScreenManager.blankTexture,
                backgroundRectangle,
                backgroundColor);

            float textScale = 0.7f;
            Color textColor = Color.Wheat;
            // Wheat starts fully opaque, so at TransitionPosition 0.5 the alpha is 255 × 0.5 =
            // 127.5, truncated to 127.
            textColor.A = (byte)((float)(1.0 - TransitionPosition) * textColor.A);
            spriteBatch.DrawString(
                font,
                creditTextLine1,
                new Vector2(120, 250),
                textColor,
                0,
                Vector2.Zero,
                textScale,
                SpriteEffects.None,
                0f);

            textScale = 0.7f;
            // Resetting to Wheat before scaling again keeps the fade from compounding. Scaling the
            // alpha that was already faded would square the factor.
            textColor = Color.Wheat;
            textColor.A = (byte)((float)(1.0 - TransitionPosition) * textColor.A);
            spriteBatch.DrawString(
                font,
                creditTextLine2,
                new Vector2(110, 255),
                textColor,
                0,
                Vector2.Zero,
                textScale,
                SpriteEffects.None,
                0f);

            textScale = 0.6f;
            textColor = Color.Wheat;
            textColor.A = (byte)((float)(1.0 - TransitionPosition) * textColor.A);
            spriteBatch.DrawString(
                font,
                creditTextLine3,
                new Vector2(120, 430),
                textColor,
                0,
                Vector2.Zero,
                textScale,
                SpriteEffects.None,
                0f);

            spriteBatch.End();

            // Called after End, so the base menu, including the Back entry, draws over the panel
            // and text.
            base.Draw(gameTime);
        }


        #endregion
    }
}
