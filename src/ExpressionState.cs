/*
 * Names the expressions a gerbil block can show, each tied to its cause, such as a bomb, a rope,
 * falling, being hit or a level's outcome. Idle is value 0, the default.
 */
namespace PhysicsDemolition
{
    /// <summary>
    /// Allowable states for expressions on gerbil blocks.
    /// </summary>
    public enum ExpressionState
    {
        Idle,
        FearOfBomb,
        HappyDueToFlying,
        HappyDueToBelowThreshold,
        CuriousDueToRope,
        FearDueToFalling,
        HappyDueToLevelComplete,
        SadDueToLevelFailed,
        AlarmedDueToHit
    }
}
