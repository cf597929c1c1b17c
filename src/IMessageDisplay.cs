/*
 * Contract for components that show messages built from format parameters and take part in the
 * game's draw and update passes.
 */
using Microsoft.Xna.Framework;

namespace PhysicsDemolition
{
    // Provides message display for any object implementing this interface
    interface IMessageDisplay : IDrawable, IUpdateable
    {
        void ShowMessage(string message, params object[] parameters);
    }
}
