/*
 * Three pickup kinds in the same order as WeaponType: Bomb, Rope, then Disintegrator.
 */
namespace PhysicsDemolition
{
    /// <summary>
    /// Weapon pickups come in three types:  bomb, rope
    /// and disintegrator.
    /// </summary>
    public enum PickupType
    {
        Bomb,
        Rope,
        Disintegrator
    }
}
