/*
 * Chooses whether a message box fades or bounces as it transitions on or off.
 */
namespace PhysicsDemolition
{
    /// <summary>
    /// Message boxes can transition on/off
    /// one of two ways.
    /// </summary>
    public enum MessageBoxTransitionEffect
    {
        Fade,
        Bounce
    }
}
