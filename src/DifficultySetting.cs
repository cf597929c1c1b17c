/*
 * Three difficulty levels, ordered Easy to Hard with values 0 to 2.
 */
namespace PhysicsDemolition
{
    /// <summary>
    /// Defines difficulty level of the game.
    /// </summary>
    public enum DifficultySetting
    {
        Easy,
        Medium,
        Hard
    }
}
