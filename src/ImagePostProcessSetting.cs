/*
 * Post-processing choices. Maximum comes last and equals the count of real settings, four.
 */
namespace PhysicsDemolition
{
    /// <summary>
    /// Allowable image post processing settings.
    /// </summary>
    public enum ImagePostProcessSetting
    {
        None,
        Bloom,
        MotionBlur,
        BloomAndMotionBlur,
        Maximum
    }
}
