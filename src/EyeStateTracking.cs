/*
 * Targets a tracking pupil can follow. Nothing, the last value, stands for no target while still
 * tracking.
 */
namespace PhysicsDemolition
{
    /// <summary>
    /// When a gerbil's eye pupils are in the tracking state,
    /// they're tracking one of five different targets.
    /// </summary>
    public enum EyeStateTracking
    {
        Cursor,
        RopeConnectionPoint,
        Bomb,
        ThresholdLine,
        Nothing
    }
}
