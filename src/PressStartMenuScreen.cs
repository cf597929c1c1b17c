/*
 * Shows the opening screen, which waits for one button before replacing itself with the main menu.
 * It reuses MenuScreen's physics title with "Press Start!" letters, no gerbil block or toy block,
 * and a first bomb after 16 seconds. A single menu entry is registered, and HandleInput only
 * reacts to select, which runs the entry's handler. Draw adds a single character from the buttons
 * font over the base menu.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PhysicsDemolition
{
    /// <summary>
    /// The press start menu screen
    /// </summary>
    class PressStartMenuScreen : MenuScreen
    {
        #region Initialization

        /// <summary>
        /// Constructor.
        /// </summary>
        public PressStartMenuScreen()
            : base("Press Start!", true, false, Dashboard.BombDelayForMainMenu)
        {
            TransitionOnTime = System.TimeSpan.FromSeconds(0.5);
            TransitionOffTime = System.TimeSpan.FromSeconds(0.5);

            // Create our menu entries.   
            MenuEntry pressStartEntry = new MenuEntry("Press     To Play");
                                   
            pressStartEntry.Selected += PressStartMenuEntrySelected;
                                   
            MenuEntries.Add(pressStartEntry);

            // Replaces the column position the base constructor set from
            // Dashboard.menuItemTopLeft.
            _positionTopMenuItem = Dashboard.menuItemTopLeft_PressStartMenuScreen;
            
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            // Runs after base.Initialize, so the base physics setup is already done when the
            // camera is configured.
            _camera.ConfigureForMenuUsage();
        }

        /// <summary>
        /// Loads the content.
        /// </summary>
        public override void LoadContent()
        {
            base.LoadContent();                       
        }


        /// <summary>
        /// Responds to user input, changing the selected entry and accepting
        /// or cancelling the menu.
        /// </summary>
        /// <param name="input">The input.</param>
        public override void HandleInput(InputState input, GameTime gameTime)
        {
          
            // Accept or cancel the menu?
            if (input.IsMenuSelect(ControllingPlayer, out PlayerIndex playerIndex))
            {
                ControllingPlayer = playerIndex;
                OnSelectEntry(_selectedEntry, playerIndex);
                _audioManager.PlaySound(SoundItemID.MenuSelect, 1f, 0f, 0f);
            }            
            
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
            // Drawn after base.Draw with the same camera matrix, so the character appears on top
            // of the menu at (579, 313).
            this.ScreenManager.SpriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.None, this._camera.CameraMatrix);
            Color sourceColor = Color.White;
            // Fades in step with the screen but never above 90 percent of its alpha.
            sourceColor.A = (byte)(TransitionAlpha * 0.9f);
            this.ScreenManager.SpriteBatch.DrawString(this.ScreenManager.SpriteFonts.ButtonsSpriteFont, "%", new Vector2(579, 313), sourceColor);
            this.ScreenManager.SpriteBatch.End();
        }
            

        /// <summary>
        /// Unload graphics content for the screen.
        /// </summary>
        public override void UnloadContent()
        {
            Dispose();
            base.UnloadContent();
        }       

        #endregion

        #region Event Handlers

        /// <summary>
        /// Event handler for when the Press Start menu entry is selected.
        /// </summary>
        void PressStartMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            ExitScreen();
            // ControllingPlayer was set in HandleInput just before OnSelectEntry, so the main menu
            // goes to the controller that pressed select.
            ScreenManager.AddScreen(new MainMenuScreen(), ControllingPlayer);
        }

        #endregion
    }
}
