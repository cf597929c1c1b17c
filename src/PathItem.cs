/*
 * A line of points on a layer. Position is the first point; LocalPoints are the points relative to
 * it and WorldPoints the same points in the level. Chains and welds run from the first point to the
 * second; ground paths outline a shape.
 */
using Microsoft.Xna.Framework;

namespace PhysicsDemolition
{
    public class PathItem : Item
    {
        public Vector2[] LocalPoints;
        public Vector2[] WorldPoints;
        public Color LineColor;
    }
}
