/*
 * Five roles a block can play. Values run from 0 in declaration order, so reordering changes any
 * integer cast from them.
 */
namespace PhysicsDemolition
{
    /// <summary>
    /// Blocks, and their reflection in Bodies,
    /// all have a certain personality/role in the scene.
    /// </summary>
    public enum BlockPersonality
    {
        FailureGerbil,
        Gerbil,
        IronGerbil,
        Letter,
        Plank
    }
}
