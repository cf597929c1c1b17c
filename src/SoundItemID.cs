/*
 * Identifies each sound item, 27 in all, from Alarm at 0 to HurryMore at 26. They fall loosely
 * into block voices, collisions from weak to strong, menu feedback, rope actions and level-end or
 * timer cues, and Silence is listed as an ordinary entry among them.
 */
namespace PhysicsDemolition
{
    /// <summary>
    /// ID for sound on gantry.
    /// </summary>
    public enum SoundItemID
    {
        Alarm,
        BlockIdle,
        BlockFly,
        BlockFear,
        BlockRope,
        BlockScoreEffect,
        BlockScoreVoice,
        BlockScoreHighCombo,
        CollisionWeak,
        CollisionMedium,
        CollisionStrong,
        Disintegrate,
        Hiss,
        Explosion,
        MenuCancel,
        MenuError,
        MenuSelect,
        MenuMove,
        RopeAttach,
        RopeStretch,
        RopeSnap,
        RopeRelease,
        Silence,
        Wipeout,
        Failure,
        Hurry,
        HurryMore
    }
}
