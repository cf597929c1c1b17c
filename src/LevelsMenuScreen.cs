/*
 * The level select. Every level in the repository gets a LevelMenuEntry, laid out in a grid of
 * Dashboard.levelColumnCount columns from Dashboard.menuItemTopLeft_LevelsMenuScreenLevels, with a
 * Back entry below. The arrows move through the grid (down from the last row reaches Back), and
 * the details of the selected level show in the panel on the right. Choosing a locked level plays
 * the error sound; in trial mode a level past Dashboard.TrialModeMaxLevel shows the trial popup;
 * any other level is loaded into a GameplayScreen. The status icons LevelMenuEntry draws are
 * loaded here and exposed as properties.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;

namespace PhysicsDemolition
{
    /// <summary>
    /// The levels screen lets the player pick a site to demolish.
    /// </summary>
    internal class LevelsMenuScreen : MenuScreen
    {
        #region Fields

        private ContentManager _localContentManager;

        private Texture2D _levelLockedTexture;
        private Texture2D _levelUnlockedTexture;
        private Texture2D _levelCompletedTexture;
        private Texture2D _levelCompletedGoldTexture;
        private Texture2D _levelPanelBorderSmall;
        private Texture2D _levelPanelBorderLarge;

        MenuEntry _backMenuEntry = new MenuEntry("Back");

        #endregion

        #region Properties

        public Texture2D LevelLockedTexture { get { return _levelLockedTexture; } }
        public Texture2D LevelUnlockedTexture { get { return _levelUnlockedTexture; } }
        public Texture2D LevelCompletedTexture { get { return _levelCompletedTexture; } }
        public Texture2D LevelCompletedGoldTexture { get { return _levelCompletedGoldTexture; } }
        public Texture2D LevelPanelBorderSmall { get { return _levelPanelBorderSmall; } }

        #endregion

        #region Initialization

        /// <summary>
        /// Constructor.
        /// </summary>
        public LevelsMenuScreen()
            : base("Select Site", true)
        {
            _positionTopMenuItem = Dashboard.menuItemTopLeft_LevelsMenuScreen;
        }

        public override void Initialize()
        {
            base.Initialize();

            _camera.ConfigureForMenuUsage();

            _localContentManager = new ContentManager(Game1.GameServices);
        }

        public override void LoadContent()
        {
            base.LoadContent();

            _levelLockedTexture = _localContentManager.Load<Texture2D>(@"Content/Textures/Menus/level_locked");
            _levelUnlockedTexture = _localContentManager.Load<Texture2D>(@"Content/Textures/Menus/level_unlocked");
            _levelCompletedTexture = _localContentManager.Load<Texture2D>(@"Content/Textures/Menus/level_completed");
            _levelCompletedGoldTexture = _localContentManager.Load<Texture2D>(@"Content/Textures/Menus/GoldStar");
            _levelPanelBorderSmall = _localContentManager.Load<Texture2D>(@"Content/Textures/Menus/level_panel_border_small");
            _levelPanelBorderLarge = _localContentManager.Load<Texture2D>(@"Content/Textures/Menus/level_panel_border_large");

            // One entry per level, numbered from 1; the level's name shows in the panel.
            for (int levelNumber = 1; levelNumber <= ScreenManager.LevelRepository.LevelCount; levelNumber++)
            {
                LevelMenuEntry levelMenuEntry = new LevelMenuEntry(levelNumber.ToString(), levelNumber, true);
                levelMenuEntry.Selected += LevelMenuEntrySelected;
                MenuEntries.Add(levelMenuEntry);
            }

            _backMenuEntry.Selected += OnCancel;
            MenuEntries.Add(_backMenuEntry);

            // Start on the level played last, if any.
            if (ScreenManager.LevelRepository.CurrentLevelNumber != null)
            {
                _selectedEntry = (int)ScreenManager.LevelRepository.CurrentLevelNumber - 1;
            }
        }

        public override void UnloadContent()
        {
            _localContentManager.Unload();
            base.UnloadContent();
        }

        #endregion

        #region Handle Input

        /// <summary>
        /// Left and right step through the levels, up and down move a row; Back sits below the
        /// last row.
        /// </summary>
        public override void HandleInput(InputState input, GameTime gameTime)
        {
            PlayerIndex playerIndex;
            int levelCount = ScreenManager.LevelRepository.LevelCount;
            int backIndex = MenuEntries.IndexOf(_backMenuEntry);
            int previousEntry = _selectedEntry;

            if (input.IsMenuLeft(ControllingPlayer, out playerIndex))
            {
                if (_selectedEntry > 0 && _selectedEntry != backIndex)
                    _selectedEntry--;
            }
            else if (input.IsMenuRight(ControllingPlayer, out playerIndex))
            {
                if (_selectedEntry < levelCount - 1)
                    _selectedEntry++;
            }
            else if (input.IsMenuUp(ControllingPlayer, out playerIndex))
            {
                if (_selectedEntry == backIndex)
                    _selectedEntry = levelCount - 1;
                else if (_selectedEntry >= Dashboard.levelColumnCount)
                    _selectedEntry -= Dashboard.levelColumnCount;
            }
            else if (input.IsMenuDown(ControllingPlayer, out playerIndex))
            {
                if (_selectedEntry != backIndex)
                    _selectedEntry = Math.Min(_selectedEntry + Dashboard.levelColumnCount, levelCount);
                if (_selectedEntry == levelCount)
                    _selectedEntry = backIndex;
            }

            if (_selectedEntry != previousEntry)
            {
                _audioManager.PlaySound(SoundItemID.MenuMove, 1f, 0f, 0f);
            }

            if (input.IsMenuSelect(ControllingPlayer, out playerIndex))
            {
                // Level entries play their own sound: select, or the error for a refused level.
                if (_selectedEntry == backIndex)
                    _audioManager.PlaySound(SoundItemID.MenuSelect, 1f, 0f, 0f);
                OnSelectEntry(_selectedEntry, playerIndex);
            }
            else if (input.IsMenuCancel(ControllingPlayer, out playerIndex))
            {
                _audioManager.PlaySound(SoundItemID.MenuCancel, 1f, 0f, 0f);
                OnCancel(playerIndex);
            }
        }

        void LevelMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            int levelNumber = ((LevelMenuEntry)sender).Level;

            if (ScreenManager.LevelRepository.GetLevelStatus(levelNumber) == LevelCompletionStatus.Locked)
            {
                _audioManager.PlaySound(SoundItemID.MenuError, 1f, 0f, 0f);
                return;
            }

            _audioManager.PlaySound(SoundItemID.MenuSelect, 1f, 0f, 0f);

            if (Guide.IsTrialMode && levelNumber > Dashboard.TrialModeMaxLevel)
            {
                ScreenManager.TrialModeExpiredPopupDisplay(e.PlayerIndex);
                return;
            }

            LoadingScreen.Load(ScreenManager, false, e.PlayerIndex, new GameplayScreen(levelNumber));
        }

        #endregion

        #region Draw

        /// <summary>
        /// Draws the base menu (title and Back), then the details panel and the level grid.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);

            SpriteBatch spriteBatch = ScreenManager.SpriteBatch;

            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.None);

            Color panelColor = Dashboard.levelsMenu_PanelColor;
            panelColor.A = (byte)((1.0f - TransitionPosition) * Dashboard.levelsMenu_PanelColor.A);
            spriteBatch.Draw(ScreenManager.blankTexture, Dashboard.levelsMenu_PanelRect, panelColor);

            Color borderColor = Color.White;
            borderColor.A = TransitionAlpha;
            spriteBatch.Draw(_levelPanelBorderLarge, Dashboard.levelsMenu_PanelBorderTopLeft, borderColor);

            Vector2 topLeft = Dashboard.menuItemTopLeft_LevelsMenuScreenLevels;

            for (int i = 0; i < MenuEntries.Count; i++)
            {
                LevelMenuEntry levelMenuEntry = MenuEntries[i] as LevelMenuEntry;
                if (levelMenuEntry == null)
                    continue;

                int index = levelMenuEntry.Level - 1;
                int column = index % Dashboard.levelColumnCount;
                int row = index / Dashboard.levelColumnCount;

                Vector2 position = topLeft + new Vector2(column * Dashboard.levelColumnSpacing, row * levelMenuEntry.GetHeight(this));

                bool isSelected = IsActive && (i == _selectedEntry);

                levelMenuEntry.Draw(this, position, isSelected, gameTime);
            }

            spriteBatch.End();
        }

        #endregion
    }
}
