/*
 * Names the five kinds of flora a level can hold, from Watermelon to Penguin.
 */
namespace PhysicsDemolition
{
    /// <summary>
    /// There are five different
    /// types of flora in the levels.
    /// </summary>
    public enum FloraType
    {
        Watermelon,
        Pumpkin,
        Skull,
        Chest,
        Penguin
    }
}
