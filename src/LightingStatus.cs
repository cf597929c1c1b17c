/*
 * Lighting on or off. Maximum, the last value, equals the count of real values, two.
 */
namespace PhysicsDemolition
{
    /// <summary>
    /// Allowable lighting statuses.
    /// </summary>
    public enum LightingStatus
    {
        Off,
        On,
        Maximum
    }
}
