/*
 * Progress states a level can hold, from Locked through Completed and Wipeout.
 */
namespace PhysicsDemolition
{
    /// <summary>
    /// Allowable level completion state statuses.
    /// </summary>
    public enum LevelCompletionStatus
    {
        Locked,
        Unlocked,
        Completed,
        Wipeout
    }
}
