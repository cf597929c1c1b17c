/*
 * Three weapon kinds, ordered like PickupType: Bomb, Rope, Disint.
 */
namespace PhysicsDemolition
{
    /// <summary>
    /// Simple weapun type enumeration.
    /// </summary>
    public enum WeaponType
    {
        Bomb,
        Rope,
        Disint
    }
}
