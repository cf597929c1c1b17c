/*
 * Shows the help and options menu. The constructor builds the entries and wires their Selected
 * events, but only Controls, Hints & Tips, Credits, the two volume entries, Use Mouse and Back are
 * placed in MenuEntries. LoadContent picks up the level repository and fills in the labels. Each handler
 * changes one setting and then calls SetMenuEntryText so the labels show the new value. Options
 * are saved through the repository whenever Dispose runs, which UnloadContent calls. Draw adds the
 * actors, bombs and effects, drawn through the menu camera, after the base menu.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using PhysicsDemolition;
using FarseerGames.FarseerPhysics;
namespace PhysicsDemolition
{
    /// <summary>
    /// The options screen is brought up over the top of the main menu
    /// screen, and gives the user a chance to configure the game
    /// in various hopefully useful ways.
    /// </summary>
    internal class OptionsMenuScreen : MenuScreen
    {
        #region Fields

        private const string _imagePostProc_None = "None";
        private const string _imagePostProc_Bloom = "Bloom";
        private const string _imagePostProc_Motion = "Motion Blur";
        private const string _imagePostProc_MotionBloom = "Bloom and Motion Blur";

        /// <summary>
        /// Static, so the collider choice outlives any instance of this screen; it starts as SAT
        /// and is exposed through the static property below.
        /// </summary>
        private static NarrowPhaseCollider _farseerNarrowPhaseCollider = NarrowPhaseCollider.SAT;
        public static NarrowPhaseCollider FarseerNarrowPhaseCollider
        {
            get { return _farseerNarrowPhaseCollider; }
        }

        private MenuEntry _narrowPhaseMenuEntry;
        private MenuEntry _effectsVolumeMenuEntry;
        private MenuEntry _musicVolumeMenuEntry;
        private MenuEntry _useMouseMenuEntry;
        private MenuEntry _deleteSaveGameFileEntry;
        private MenuEntry _completeAllLevelsEntry;
        private MenuEntry _difficultyMenuEntry;
        private MenuEntry _safeAreaOverlayMenuEntry;
        private MenuEntry _imagePostProcessMenuEntry;
        private MenuEntry _creditsMenuEntry;
        private MenuEntry _howToPlayMenuEntry;
        private MenuEntry _backMenuEntry;

        /// <summary>
        /// Looked up from the game services; GetService returns null when nothing is registered,
        /// and the label code checks for that.
        /// </summary>
        private Monitoring _monitoring;
        /// <summary>
        /// Filled in LoadContent from ScreenManager; the delete-save handler depends on it.
        /// </summary>
        private LevelRepository _levelRepository;
        #endregion


        #region Initialization


        /// <summary>
        /// Constructor.
        /// </summary>
        public OptionsMenuScreen()
            : base("Help & Options", true)
        {
            _monitoring = (Monitoring)Game1.GameServices.GetService(typeof(Monitoring));
                        
            // Labelled and wired to toggle the static collider, but never placed in MenuEntries.
            _narrowPhaseMenuEntry = new MenuEntry("Narrow Phase Collider");
            _narrowPhaseMenuEntry.Selected += NarrowPhaseMenuEntrySelected;
          

            _howToPlayMenuEntry = new MenuEntry("Controls");
            _howToPlayMenuEntry.Selected +=ControlsMenuEntrySelected;
            MenuEntries.Add(_howToPlayMenuEntry);

            // The same field is reused for the tips entry; both entries stay in MenuEntries and
            // keep their own handlers.
            _howToPlayMenuEntry = new MenuEntry("Hints & Tips");
            _howToPlayMenuEntry.Selected += HowToPlayMenuEntrySelected;
            MenuEntries.Add(_howToPlayMenuEntry);

            _creditsMenuEntry = new MenuEntry("Credits");
            _creditsMenuEntry.Selected += CreditsMenuEntrySelected;
            MenuEntries.Add(_creditsMenuEntry);

            _effectsVolumeMenuEntry = new MenuEntry("Effects Volume");
            _musicVolumeMenuEntry = new MenuEntry("Music Volume");
            _effectsVolumeMenuEntry.Selected += EffectsVolumeMenuEntrySelected;
            _musicVolumeMenuEntry.Selected += MusicVolumeMenuEntrySelected;
            // Entries appear in the order they were added: Controls, Hints & Tips, Credits,
            // Effects Volume, Music Volume, Use Mouse, Back.
            MenuEntries.Add(_effectsVolumeMenuEntry);
            MenuEntries.Add(_musicVolumeMenuEntry);

            _useMouseMenuEntry = new MenuEntry("Use Mouse");
            _useMouseMenuEntry.Selected += UseMouseMenuEntrySelected;
            MenuEntries.Add(_useMouseMenuEntry);

            _deleteSaveGameFileEntry = new MenuEntry("Delete Save Game");
            _deleteSaveGameFileEntry.Selected += DeleteSaveGameFileEntrySelected;

            _completeAllLevelsEntry = new MenuEntry("Complete All Levels: Not Done");
            _difficultyMenuEntry = new MenuEntry(string.Empty);

            _safeAreaOverlayMenuEntry = new MenuEntry(string.Empty);
            // Gets its label from SetMenuEntryText only when a Monitoring service exists;
            // otherwise it keeps empty text.
            _safeAreaOverlayMenuEntry.Selected += safeAreaOverlayMenuEntrySelected;

            _imagePostProcessMenuEntry = new MenuEntry(string.Empty);

            
            _backMenuEntry = new MenuEntry("Back");
            // Back is wired straight to the base screen's OnCancel handler.
            _backMenuEntry.Selected += OnCancel;
            MenuEntries.Add(_backMenuEntry);

            _positionTopMenuItem = Dashboard.menuItemTopLeft_OptionsMenuScreen;
        }

        public override void Initialize()
        {
            base.Initialize();

            // Runs after base.Initialize so the base setup is finished before the camera switches
            // to menu settings.
            _camera.ConfigureForMenuUsage();
        }

        public override void LoadContent()
        {
            base.LoadContent();

            _levelRepository = this.ScreenManager.LevelRepository;
            // Sets the initial labels; every handler calls this again after changing a value.
            SetMenuEntryText();
        }


        #endregion

        #region Handle Input

        /// <summary>
        /// Responds to user input, changing the game configuration accordingly.
        /// </summary>
        public override void HandleInput(InputState input, GameTime gameTime)
        {
            // Cleared before base input handling, so that handling is not tied to one player;
            // screens opened from here are also added with a null controlling player.
            ControllingPlayer = null;

            base.HandleInput(input, gameTime);
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Fills in the latest values for the options screen menu text.
        /// </summary>
        void SetMenuEntryText()
        {
            _narrowPhaseMenuEntry.Text = string.Format("Narrow Phase Collider: {0}", _farseerNarrowPhaseCollider);
            // Volumes are printed as stored with a percent sign; the booleans below print as True
            // or False.
            _effectsVolumeMenuEntry.Text = string.Format("Effects Volume: {0} %", _audioManager.EffectsVolume);
            _musicVolumeMenuEntry.Text = string.Format("Music Volume: {0} %", _audioManager.MusicVolume);
            _useMouseMenuEntry.Text = "Use Mouse: " + ScreenManager.UseMouse;

            // Skipped when no Monitoring service was found, which leaves the safe-area entry's
            // text empty.
            if (_monitoring != null)
            {
                _safeAreaOverlayMenuEntry.Text = "Display Safe Area Overlay: " + _monitoring.DisplaySafeAreaAlso;
            }
        }

        #endregion

        #region Handle UI Event Handlers

        private void CreditsMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.AddScreen(new CreditsMenuScreen(), ControllingPlayer);
        }

        private void ControlsMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.AddScreen(new ControlsMenuScreen(), ControllingPlayer);
        }

        private void HowToPlayMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.AddScreen(new HowToPlayMenuScreen(), ControllingPlayer);
        }

        private void NarrowPhaseMenuEntrySelected(object sender, EventArgs e)
        {
            // Toggles between SAT and DistanceGrid; any other collider value is left as it is.
            if (_farseerNarrowPhaseCollider == NarrowPhaseCollider.SAT)
            {
                _farseerNarrowPhaseCollider = NarrowPhaseCollider.DistanceGrid;
            }
            else if (_farseerNarrowPhaseCollider == NarrowPhaseCollider.DistanceGrid)
            {
                _farseerNarrowPhaseCollider = NarrowPhaseCollider.SAT;
            }
            SetMenuEntryText();
        }

        /// <summary>
        /// Event handler for when the Volume menu entry is selected.
        /// </summary>
        void MusicVolumeMenuEntrySelected(object sender, EventArgs e)
        {
            // This handler adds 10 without any limit of its own, so 90 becomes 100 before the
            // setter sees it.
            _audioManager.MusicVolume += 10;
            SetMenuEntryText();
        }

        /// <summary>
        /// Event handler for when the Volume menu entry is selected.
        /// </summary>
        void EffectsVolumeMenuEntrySelected(object sender, EventArgs e)
        {
            _audioManager.EffectsVolume += 10;
            // Plays an explosion after each change so the player hears a sample of the effects
            // volume.
            _audioManager.PlaySound(SoundItemID.Explosion, 1.0F, 0.0F, 0.0F);
            SetMenuEntryText();
        }

        void UseMouseMenuEntrySelected(object sender, EventArgs e)
        {
            ScreenManager.UseMouse = !ScreenManager.UseMouse;
            SetMenuEntryText();
        }

        private void DeleteSaveGameFileEntrySelected(object sender, EventArgs e)
        {
            // The save is deleted and recreated through the repository, and the labels are
            // refreshed afterwards.
            _levelRepository.DeleteAndRecreateSaveFile();
            SetMenuEntryText();
        }

        private void safeAreaOverlayMenuEntrySelected(object sender, EventArgs e)
        {
            _monitoring.DisplaySafeAreaAlso = !_monitoring.DisplaySafeAreaAlso;
            SetMenuEntryText();
        }
        #endregion

        #region Dispose

        /// <summary>
        /// Saves the options and releases the screen.
        /// </summary>
        public override void Dispose()
        {
            // Options are written every time the screen is disposed.
            this.ScreenManager.LevelRepository.SaveOptions();
            base.Dispose();
        }

        /// <summary>
        /// Unload graphics content used by the game.
        /// </summary>
        public override void UnloadContent()
        {
            // Dispose runs first, saving the options, before the base unloads content.
            Dispose();
            base.UnloadContent();

        }
        #endregion

        #region Update and Draw

        /// <summary>
        /// Updates Animation state of the screen.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus,
                                                       bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }


        public override void Draw(GameTime gameTime)
        {
            float elapsedSeconds = (float)gameTime.ElapsedGameTime.TotalSeconds;

            base.Draw(gameTime);

            // Immediate sort mode draws sprites in call order; the camera matrix maps the actors'
            // and bombs' world positions to the screen.
            ScreenManager.SpriteBatch.Begin(
                                            SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate,
                                            SaveStateMode.None, _camera.CameraMatrix);
          
            foreach (Actor actor in _actors)
            {
                // Each actor fades in and out with the screen's TransitionAlpha.
                actor.Draw(elapsedSeconds, ScreenManager.SpriteBatch, null, TransitionAlpha);
            }

            // Bombs are drawn from last to first, so in Immediate mode the earlier bombs end up on
            // top.
            for (int i = _bombs.Count - 1; i >= 0; i--)
            {
                _bombs[i].Draw(elapsedSeconds, ScreenManager.SpriteBatch, ScreenManager.SpriteFonts.DetailsFont, TransitionAlpha);
            }
        
            ScreenManager.SpriteBatch.End();

            // Effects are drawn after the batch ends, so they appear over the actors and bombs.
            _screenManager.EffectsManager.Draw(gameTime);

        }


        #endregion
    }
}
