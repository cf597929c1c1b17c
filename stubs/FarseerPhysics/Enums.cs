// Replacement for Farseer Physics 2.x (the game's customised build) over Aether.Physics2D: the enums, the
// pixel/metre scale of the bridge to Aether.Physics2D, and the namespaces that only dead `using` lines of the
// game name.
namespace FarseerGames.FarseerPhysics
{
    /// <summary>Collision category bits; the same bit layout as Aether's Category.</summary>
    [System.Flags]
    public enum CollisionCategory
    {
        Cat1 = 1,
        Cat2 = 2,
        All = int.MaxValue,
    }

    /// <summary>How the friction coefficients of two touching geoms combine.</summary>
    public enum FrictionType
    {
        Average,
        Minimum,
    }

    /// <summary>
    /// The game's customised build named the two colliders three ways (Dashboard/Options: DistanceGrid and
    /// SAT, Block: AABB and GJK, Flora: Basic and Advanced), and each file throws unless the current value
    /// equals one of its own names, so the names alias. Aether does the collision either way; the choice
    /// only picks which geom factory the game calls.
    /// </summary>
    public enum NarrowPhaseCollider
    {
        DistanceGrid = 0,
        SAT = 1,
        AABB = DistanceGrid,
        GJK = SAT,
        Basic = DistanceGrid,
        Advanced = SAT,
    }

    /// <summary>The game works in pixels; Aether works in metres and caps movement per step.</summary>
    internal static class Units
    {
        public const float PixelsPerMetre = 50f;
        public const float MetresPerPixel = 1f / PixelsPerMetre;
    }
}

namespace FarseerGames.FarseerPhysics.Mathematics
{
    // Named by `using` lines only.
    internal static class NamespaceAnchor { }
}

namespace FarseerPhysics
{
    // Named by dead `using` lines only (CreditsMenuScreen, ExtensionMethods).
    internal static class NamespaceAnchor { }
}

namespace FarseerPhysics.Dynamics
{
    internal static class NamespaceAnchor { }
}

namespace FarseerPhysics.Collision.Shapes
{
    internal static class NamespaceAnchor { }
}
