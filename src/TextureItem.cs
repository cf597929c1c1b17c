/*
 * An image on a layer, centred on its position and scaled. texture_filename is the image file name
 * (for example "GrassProps-B.png"); load reads the built texture of that name from
 * Content/Textures/Levels.
 */
using System.IO;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace PhysicsDemolition
{
    public class TextureItem : Item
    {
        public string texture_filename;
        public float Scale;

        [XmlIgnore()]
        public Texture2D texture;

        public TextureItem()
        {
            Scale = 1f;
        }

        public override void load(ContentManager cm)
        {
            texture = cm.Load<Texture2D>("Content/Textures/Levels/" + Path.GetFileNameWithoutExtension(texture_filename));
        }

        public override void draw(SpriteBatch sb)
        {
            Vector2 origin = new Vector2(texture.Width / 2f, texture.Height / 2f);
            sb.Draw(texture, Position, null, Color.White, 0f, origin, Scale, SpriteEffects.None, 0);
        }
    }
}
