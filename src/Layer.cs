/*
 * A named layer of a level holding its items in drawing order. ScrollSpeed scales the camera
 * position while the layer is drawn, so distant layers move less than near ones.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PhysicsDemolition
{
    public class Layer
    {
        [XmlAttribute()]
        public string Name;

        public List<Item> Items;

        public Vector2 ScrollSpeed;

        public Layer()
        {
            Items = new List<Item>();
            ScrollSpeed = Vector2.One;
        }

        public void draw(SpriteBatch sb)
        {
            foreach (Item item in Items)
            {
                item.draw(sb);
            }
        }

        /// <summary>
        /// First item with the name, or null.
        /// </summary>
        public Item GetItemByName(string name)
        {
            foreach (Item item in Items)
            {
                if (item.Name == name)
                { return item; }
            }
            return null;
        }

        /// <summary>
        /// First rectangle holding the point, or null. localPoint receives the point relative to
        /// the rectangle's centre, which is where the actor built from it has its body.
        /// </summary>
        public RectangleItem GetRectItemByIntersectingPoint(Vector2 point, ref Vector2 localPoint)
        {
            foreach (Item item in Items)
            {
                RectangleItem rectangleItem = item as RectangleItem;
                if (rectangleItem != null && rectangleItem.Contains(point))
                {
                    localPoint = point - (rectangleItem.Position + new Vector2(rectangleItem.Width / 2f, rectangleItem.Height / 2f));
                    return rectangleItem;
                }
            }
            return null;
        }
    }
}
