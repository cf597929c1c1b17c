/*
 * The six block materials, listed from Rubber to Lead, with values 0 to 5 in that order.
 */
namespace PhysicsDemolition
{
    /// <summary>
    /// All blocks, depending on block property file settings,
    /// have one of six material types.
    /// </summary>
    public enum Material
    {
        Rubber,
        Wood,
        Brick,
        Stone,
        Steel,
        Lead
    }
}
