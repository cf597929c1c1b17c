using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;

namespace PhysicsDemolition
{
    /// <summary>
    /// The pause menu comes up over the top of the game,
    /// giving the player options to resume or quit.
    /// </summary>
    internal class PauseMenuScreen : MenuScreen
    {
        #region Fields

        NetworkSession _networkSession;
        MenuEntry _effectsVolumeMenuEntry;
        MenuEntry _musicVolumeMenuEntry;
       
        MenuEntry _skipSiteMenuEntry = new MenuEntry("Skip to Next Site");

        #endregion



        #region Initialization

        /// <summary>
        /// Constructor.
        /// </summary>

            public PauseMenuScreen(NetworkSession networkSession)
            : base("Paused", false)
        {

            _networkSession = networkSession;
        

            // Flag that there is no need for the game to transition
            // off when the pause menu is on top of it.
            IsPopup = true;
#if !WINDOWS_PHONE

            // Create our menu entries.


            MenuEntry continueGameMenuEntry = new MenuEntry("Resume");
            MenuEntry restartLevelMenuEntry = new MenuEntry("Restart Site");

            // Hook up menu event handlers.
            continueGameMenuEntry.Selected += ResumeSiteMenuEntrySelected;
           
            restartLevelMenuEntry.Selected += RestartSiteMenuEntrySelected;

            // Add entries to the menu.
            MenuEntries.Add(continueGameMenuEntry);
            MenuEntries.Add(restartLevelMenuEntry);

            _skipSiteMenuEntry.Selected += SkipSiteMenuEntrySelected;
            MenuEntries.Add(_skipSiteMenuEntry);

            _effectsVolumeMenuEntry = new MenuEntry("Effects Volume");
            _effectsVolumeMenuEntry.Selected += EffectsVolumeMenuEntrySelected;
            MenuEntries.Add(_effectsVolumeMenuEntry);

   

            _musicVolumeMenuEntry = new MenuEntry("Music Volume");
            _musicVolumeMenuEntry.Selected += MusicVolumeMenuEntrySelected;
            MenuEntries.Add(_musicVolumeMenuEntry);
#endif

            MenuEntry tellAFriendMenuEntry = new MenuEntry("Tell A Friend");
            tellAFriendMenuEntry.Selected += TellAFriendMenuEntrySelected;
            MenuEntries.Add(tellAFriendMenuEntry);


            MenuEntry quitGameMenuEntry = new MenuEntry("Quit");
            quitGameMenuEntry.Selected += QuitGameMenuEntrySelected;
            MenuEntries.Add(quitGameMenuEntry);

            _positionTopMenuItem = Dashboard.menuItemTopLeft_PauseMenuScreen;
        }


        void ResumeSiteMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            OnCancel(e.PlayerIndex);
            return;

        }



        void RestartSiteMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {


            if (_screenManager.LevelRepository.CurrentLevelNumber != null)
            {
                int levelNumber = (int)_screenManager.LevelRepository.CurrentLevelNumber;

              

                GameScreen[] screens = new GameScreen[] { new GameplayScreen(levelNumber) };
                LoadingScreen.Load(ScreenManager, false, e.PlayerIndex, screens);
            }


        }



        void SkipSiteMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            int nextLevelNumber = 1;
            if (_screenManager.LevelRepository.CurrentLevelNumber != null)
            {
                int levelNumber = (int)_screenManager.LevelRepository.CurrentLevelNumber;

                if (levelNumber < _screenManager.LevelRepository.LevelCount)
                {
                nextLevelNumber = levelNumber+ 1;
                }

            }

            if (Guide.IsTrialMode && nextLevelNumber > 10)
            {
                _screenManager.TrialModeExpiredPopupDisplay(e.PlayerIndex);
                return;
            }


            GameScreen[] screens = new GameScreen[] { new GameplayScreen(nextLevelNumber) };
            LoadingScreen.Load(ScreenManager, false, e.PlayerIndex, screens);

            return;

        }



        void TellAFriendMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            bool doRegularComposeMessage = false;

            if (Gamer.SignedInGamers.Count > 0 && MainMenuScreen.CanPlayerSendAMessage(e.PlayerIndex))
            {
                doRegularComposeMessage = true;
                if (!Guide.IsVisible)
                {
                    try
                    {
                        Guide.ShowComposeMessage(e.PlayerIndex, "Hi, I'm playing GERBIL PHYSICS and I thought you might like it to!  You can download a free trial from the dashboard.  Go to Game Marketplace -> Indie Games", null);
                    }
                    catch { };
                }
            }

            if (!doRegularComposeMessage) //notify user and send them to sign in screen
            {
                MessageBoxScreen noViralAbilityWarningPopup = new MessageBoxScreen("To send a message you will now be\nasked to sign in with an account\nthat allows messages to be sent.");
                noViralAbilityWarningPopup.Accepted += ConfirmPlayerSignInMessageBoxAccepted;
                ScreenManager.AddScreen(noViralAbilityWarningPopup, e.PlayerIndex);
            }


        }


        void ConfirmPlayerSignInMessageBoxAccepted(object sender, PlayerIndexEventArgs e)
        {

                try
                {
                    Guide.ShowSignIn(1, false);
                }
                catch { };
        }

        void MusicVolumeMenuEntrySelected(object sender, EventArgs e)
        {
            _audioManager.MusicVolume += 10;

            SetMenuEntryText();
        }



        void EffectsVolumeMenuEntrySelected(object sender, EventArgs e)
        {
             _audioManager.EffectsVolume += 10;

        
            _audioManager.PlaySound(SoundItemID.Explosion, 1.0f, 0, 0);

            SetMenuEntryText();
        }

        void SetMenuEntryText()
        {
            _effectsVolumeMenuEntry.Text = string.Format("Effects Volume: {0} %", _audioManager.EffectsVolume);
            _musicVolumeMenuEntry.Text = string.Format("Music Volume: {0} %", _audioManager.MusicVolume);
        }
        /// <summary>
        /// Event handler for when the Quit Game menu entry is selected.
        /// </summary>
        void QuitGameMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {


            MessageBoxScreen confirmQuitMessageBox = new MessageBoxScreen("Please Confirm");
            confirmQuitMessageBox.Accepted += ConfirmQuitMessageBoxAccepted;
            ScreenManager.AddScreen(confirmQuitMessageBox, ControllingPlayer);

        }

        private void ConfirmQuitMessageBoxAccepted(object sender, PlayerIndexEventArgs e)
        {
            LoadingScreen.Load(ScreenManager, false, null,
                               new BackgroundScreen(),
                               new MainMenuScreen(),
                               new LevelsMenuScreen());
        }

        #endregion

        #region Draw

        /// <summary>
        /// Draws the pause menu screen.
        /// This darkens down the gameplay screen that is underneath us.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // Darken down the gameplay screen that is underneath us, and
            // then let the menu draw itself on top of it.
            ScreenManager.FadeBackBufferToBlack(TransitionAlpha * 2 / 3);
            base.Draw(gameTime);
       
           
        }

    

        #endregion




        public override void LoadContent()
        {
            base.LoadContent();

          
            ScreenManager.IsGamePaused = true;


           

            if (_screenManager.LevelRepository.CurrentLevelNumber != null)
            {
                int levelNumber = (int)_screenManager.LevelRepository.CurrentLevelNumber;
                int nextLevelNumber = levelNumber + 1;

                if (levelNumber == _screenManager.LevelRepository.LevelCount)
                {

                    int index = MenuEntries.IndexOf(_skipSiteMenuEntry);

                    if (index != -1)
                    {

                        MenuEntries.RemoveAt(index);
                    }

                }
                else if (_screenManager.LevelRepository.GetLevelStatus(nextLevelNumber) == LevelCompletionStatus.Locked)
                {

                    int index = MenuEntries.IndexOf(_skipSiteMenuEntry);

                    if (index != -1)
                    {

                        MenuEntries.RemoveAt(index);
                    }

                }
            }



            SetMenuEntryText();
    
        }


        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
         
            ScreenManager.IsGamePaused = true;
           base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);
        }

        public override void UnloadContent()
        {
            base.UnloadContent();
            ScreenManager.IsGamePaused = false;
        }
    }
}
