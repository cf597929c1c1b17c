/*
 * A rectangle on a layer: Position is its top-left corner. Ground, blocks, the threshold line,
 * pickups and tutorial messages are built from these.
 */
using Microsoft.Xna.Framework;

namespace PhysicsDemolition
{
    public class RectangleItem : Item
    {
        public float Width;
        public float Height;
        public Color FillColor;

        /// <summary>
        /// True when the point lies inside the rectangle, edges included.
        /// </summary>
        public bool Contains(Vector2 point)
        {
            return point.X >= Position.X && point.X <= Position.X + Width &&
                   point.Y >= Position.Y && point.Y <= Position.Y + Height;
        }
    }
}
