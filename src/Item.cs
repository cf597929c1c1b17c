/*
 * One named thing placed on a layer of a level: a rectangle, a texture or a path. Its position and
 * custom properties come from the level XML; the typed GetCustomProperty overloads write their ref
 * argument only when the property exists with exactly that type, so a caller can preset a default.
 */
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace PhysicsDemolition
{
    [XmlInclude(typeof(RectangleItem))]
    [XmlInclude(typeof(TextureItem))]
    [XmlInclude(typeof(PathItem))]
    public class Item
    {
        [XmlAttribute()]
        public string Name;

        public Vector2 Position;

        public SerializableDictionary CustomProperties;

        public Item()
        {
            CustomProperties = new SerializableDictionary();
        }

        /// <summary>
        /// Loads what the item needs to be drawn; only textures need anything.
        /// </summary>
        public virtual void load(ContentManager cm)
        {
        }

        /// <summary>
        /// Draws the item as part of its layer; rectangles and paths are drawn by the actors built
        /// from them instead.
        /// </summary>
        public virtual void draw(SpriteBatch sb)
        {
        }

        /// <summary>
        /// Same rule as Level.BeginsWithComment, for item names.
        /// </summary>
        public static bool BeginsWithComment(Item item)
        {
            string name = item.Name;
            if (name.Length > 7 && name.Substring(0, 7).ToLower() == "comment")
            { return true; }
            return false;
        }

        /// <summary>
        /// Same rule as Level.GetCustomProperty: writes the ref argument only when the key exists
        /// and its stored type is exactly the requested one.
        /// </summary>
        public bool GetCustomProperty<T>(string propertyName, ref T value)
        {
            if (CustomProperties.ContainsKey(propertyName) && CustomProperties[propertyName].type == typeof(T))
            {
                value = (T)(CustomProperties[propertyName].value);
                return true;
            }
            return false;
        }
    }
}
