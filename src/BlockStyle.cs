/*
 * Names the four styles a level's blocks can take, Rectangle through Path.
 */
namespace PhysicsDemolition
{
    /// <summary>
    /// Styles for blocks in a level.
    /// </summary>
    public enum BlockStyle
    {
        Rectangle,
        Circle,
        Pyramid,
        Path
    }
}
