/*
 * A level's outcome state. Failed is value 0, so a default LevelStatus reads as Failed, not
 * Playing.
 */
namespace PhysicsDemolition
{
    /// <summary>
    /// A level's status is one of three:
    /// playing, passed or failed.
    /// </summary>
    public enum LevelStatus
    {
        Failed,
        Passed,
        Playing
    }
}
