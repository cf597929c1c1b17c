/*
 * Names each particle effect, with numbered suffixes for variants such as Firework_01 and
 * Firework_02. Maximum comes last and equals the count of real effects, 18.
 */
namespace PhysicsDemolition
{
    /// <summary>
    /// Each effect type is associated with an
    /// emitter and a set of modifiers.
    /// </summary>
    public enum ParticleEffectType
    {
        BombPuff_01,
        GerbilSparks_01,
        Fuse_01,
        Firework_01,
        Firework_02,
        SmokePuff_02_Dark,
        SmokePuff_03,
        ScoreSparks_01,
        ScoreSparks_02,
        Disintegrator_02,
        Disintegrator_03,
        Watermelon_01,
        Watermelon_02,
        Pumpkin_01,
        Pumpkin_02,
        FloraGrey_02,
        RopeSnap_01,
        Snow_01,
        Maximum
    }
}
