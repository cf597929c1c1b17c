/*
 * Shows a static picture of the game's controls with a single Back entry. The texture comes from a
 * ContentManager created in LoadContent and released with it in UnloadContent. Draw renders the
 * picture after the base menu so it sits on top, faded by TransitionAlpha during transitions.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Content;
#endregion

namespace PhysicsDemolition
{
    /// <summary>
    /// The controls screen shows how the game is controlled.
    /// </summary>
    internal class ControlsMenuScreen : MenuScreen
    {
        #region Fields
        private ContentManager _localContentManager;
        private Texture2D _controlsTexture;
  


        MenuEntry _backMenuEntry = new MenuEntry("Back");
        #endregion

        #region Initialization

        public override void Initialize()
        {
            base.Initialize();
            _camera.ConfigureForMenuUsage();

        }
        public override void LoadContent()
        {
            base.LoadContent();
            // A fresh manager for each load, so one Unload frees everything loaded through it.
            _localContentManager = new ContentManager(Game1.GameServices);

            _controlsTexture = _localContentManager.Load<Texture2D>(@"Content/Textures/Menus/controls_to_use");

            
            // Back is wired straight to OnCancel and is the only menu entry on this screen.
            _backMenuEntry.Selected += OnCancel;
            MenuEntries.Add(_backMenuEntry);
        }

        public override void UnloadContent()
        {
            _localContentManager.Unload();
            Dispose();
            base.UnloadContent();
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public ControlsMenuScreen()
            :base("Controls", true)
        {
            _positionTopMenuItem = Dashboard.menuItemTopLeft_ControlsMenuScreen;
        }

    
        public override void HandleInput(InputState input, GameTime gameTime)
        {
            // Accept input from any player
            ControllingPlayer = null;

            // Check menu input
            //handled in base class
            base.HandleInput(input, gameTime);

            
        }

        #endregion



        #region Draw

        /// <summary>
        /// Draws the controls screen.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {


 
            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;
            SpriteFont font = ScreenManager.SpriteFonts.MenuSpriteFont;
            base.Draw(gameTime);

            // The default Begin takes no camera matrix, so the picture is placed in screen pixels
            // at (150, 280).
            spriteBatch.Begin();

            // Fade the text alpha during transitions.

            Color color = Color.White;
            color.A = TransitionAlpha;

            // Draw the controls picture.

            spriteBatch.Draw(_controlsTexture, new Vector2(150, 280), color);
            

            spriteBatch.End();
        }


        #endregion
    }
}
