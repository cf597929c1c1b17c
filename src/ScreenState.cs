/*
 * Lifecycle of a screen. TransitionOn is value 0, so a default ScreenState reads as transitioning
 * on.
 */
namespace PhysicsDemolition
{
    /// <summary>
    /// Screen state is one of four:
    /// 
    ///     • Transitioning on.
    ///     • Active.
    ///     • Transitioning off.
    ///     • Hidden.
    /// </summary>
    public enum ScreenState
    {
        TransitionOn,
        Active,
        TransitionOff,
        Hidden
    }
}
