/*
 * The main menu, reached from the press-start screen. Its physics title drops letter blocks onto
 * the menu ground. It leads to the level select, Help & Options, Other Games, an unlock entry
 * while the game runs as a trial, and Exit behind a confirmation box. Loading it records the
 * controlling player as the last seen one, which is what prompts for the save device. Back
 * returns to the press-start screen. The statics answer what a player may do through the gamer
 * services.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace PhysicsDemolition
{
    /// <summary>
    /// The main menu screen is the first thing shown after the press-start screen.
    /// </summary>
    class MainMenuScreen : MenuScreen
    {
        #region Initialization

        /// <summary>
        /// Constructor fills in the menu contents.
        /// </summary>
        public MainMenuScreen()
            : base("Main Menu", true)
        {
            MenuEntry selectSiteMenuEntry = new MenuEntry("Select Site");
            MenuEntry optionsMenuEntry = new MenuEntry("Help & Options");
            MenuEntry otherGamesMenuEntry = new MenuEntry("Other Games");
            MenuEntry exitMenuEntry = new MenuEntry("Exit");

            selectSiteMenuEntry.Selected += SelectSiteMenuEntrySelected;
            optionsMenuEntry.Selected += OptionsMenuEntrySelected;
            otherGamesMenuEntry.Selected += OtherGamesMenuEntrySelected;
            exitMenuEntry.Selected += ExitMenuEntrySelected;

            MenuEntries.Add(selectSiteMenuEntry);
            MenuEntries.Add(optionsMenuEntry);
            MenuEntries.Add(otherGamesMenuEntry);

            // Only a trial can be unlocked.
            if (Guide.IsTrialMode)
            {
                MenuEntry unlockMenuEntry = new MenuEntry("Unlock Full Game");
                unlockMenuEntry.Selected += UnlockMenuEntrySelected;
                MenuEntries.Add(unlockMenuEntry);
            }

            MenuEntries.Add(exitMenuEntry);

            _positionTopMenuItem = Dashboard.menuItemTopLeft_MainMenuScreen;
        }

        public override void Initialize()
        {
            base.Initialize();

            _camera.ConfigureForMenuUsage();
        }

        public override void LoadContent()
        {
            base.LoadContent();

            // The first player seen here gets the save device prompt. A menu reloaded without a
            // controlling player keeps the one seen before.
            if (ControllingPlayer != null)
            {
                ScreenManager.ControllingPlayerLastSeen = ControllingPlayer;
            }
        }

        #endregion

        #region Handle Input

        void SelectSiteMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.AddScreen(new LevelsMenuScreen(), e.PlayerIndex);
        }

        void OptionsMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.AddScreen(new OptionsMenuScreen(), e.PlayerIndex);
        }

        void OtherGamesMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.AddScreen(new OtherGamesMenuScreen(), e.PlayerIndex);
        }

        /// <summary>
        /// Opens the marketplace for a player who may buy; anyone else is first asked to sign in
        /// with an account that can.
        /// </summary>
        void UnlockMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            if ((Gamer.SignedInGamers.Count > 0) && CanPlayerBuyGame(e.PlayerIndex))
            {
                if (!Guide.IsVisible)
                {
                    try
                    {
                        Guide.ShowMarketplace(e.PlayerIndex);
                    }
                    catch { }
                }
            }
            else
            {
                MessageBoxScreen confirmSignInMessageBox = new MessageBoxScreen("To unlock the full game you will now\nbe asked to sign in with an account\nthat allows purchases to be made.");
                confirmSignInMessageBox.Accepted += ConfirmSignInMessageBoxAccepted;
                ScreenManager.AddScreen(confirmSignInMessageBox, e.PlayerIndex);
            }
        }

        void ConfirmSignInMessageBoxAccepted(object sender, PlayerIndexEventArgs e)
        {
            try
            {
                Guide.ShowSignIn(1, false);
            }
            catch { }
        }

        void ExitMenuEntrySelected(object sender, PlayerIndexEventArgs e)
        {
            MessageBoxScreen confirmExitMessageBox = new MessageBoxScreen("Are you sure you want to exit?");
            confirmExitMessageBox.Accepted += ConfirmExitMessageBoxAccepted;
            ScreenManager.AddScreen(confirmExitMessageBox, e.PlayerIndex);
        }

        void ConfirmExitMessageBoxAccepted(object sender, PlayerIndexEventArgs e)
        {
            ScreenManager.Game.Exit();
        }

        /// <summary>
        /// Back returns to the press-start screen, where any controller can take over.
        /// </summary>
        protected override void OnCancel(PlayerIndex playerIndex)
        {
            ExitScreen();
            ScreenManager.AddScreen(new PressStartMenuScreen(), null);
        }

        #endregion

        #region Player Privileges

        /// <summary>
        /// Whether the player may buy the game: a signed-in gamer is needed.
        /// </summary>
        public static bool CanPlayerBuyGame(PlayerIndex playerIndex)
        {
            return Gamer.SignedInGamers.Count > 0;
        }

        /// <summary>
        /// Whether the player may send a message: a signed-in gamer is needed.
        /// </summary>
        public static bool CanPlayerSendAMessage(PlayerIndex playerIndex)
        {
            return Gamer.SignedInGamers.Count > 0;
        }

        /// <summary>
        /// The name saved with a level's score for this player.
        /// </summary>
        public static string GetPlayerName(PlayerIndex playerIndex)
        {
            return "Player " + ((int)playerIndex + 1);
        }

        #endregion
    }
}
