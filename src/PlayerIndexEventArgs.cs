using System;
using Microsoft.Xna.Framework;

namespace PhysicsDemolition
{
    /// <summary>
    /// Custom EventArgs which includes the player who triggered the event.
    /// </summary>
    internal class PlayerIndexEventArgs : EventArgs
    {
        private PlayerIndex playerIndex;

        public PlayerIndexEventArgs(PlayerIndex playerIndex)
        {
            this.playerIndex = playerIndex;
        }

        /// <summary>
        /// Gets the index of the player who triggered this event.
        /// </summary>
        public PlayerIndex PlayerIndex
        {
            get { return playerIndex; }
        }
    }
}
