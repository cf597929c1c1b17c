/*
 * Pairs a position with the MessageID of the tutorial page placed there.
 */
using Microsoft.Xna.Framework;

namespace PhysicsDemolition
{
    /// <summary>
    /// Level messages consist of a position and
    /// a message ID.
    /// </summary>
    public struct LevelMessage
    {
        public Vector2 Position;
        public MessageID MessageID;
    }
}
