/*
 * Two pupil modes for a gerbil's eyes. Tracking pairs with EyeStateTracking, which says what is
 * followed.
 */
namespace PhysicsDemolition
{
    /// <summary>
    /// A gerils's eye pupils can be in one of two states:
    /// 
    ///     • Tracking some object.
    ///     • Centered in the eye's iris graphic.
    /// </summary>
    public enum EyeState
    {
        Tracking,
        Centered
    }
}
