/*
 * Draws straight lines of a fixed thickness and colour by stretching and rotating a one-pixel
 * white texture from the start point to the end point. Load must run, with the graphics device,
 * before the first Draw. The colour is non-premultiplied (an alpha below 255 makes the line see-
 * through under a non-premultiplied blend).
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PhysicsDemolition
{
    public class LineBrush
    {
        Texture2D _texture;
        readonly int _thickness;
        readonly Color _color;
        /// <summary>
        /// Centre of the texel's left edge, so the line runs through the start point along its
        /// middle.
        /// </summary>
        readonly Vector2 _origin = new Vector2(0f, 0.5f);

        public LineBrush(int thickness, Color color)
        {
            _thickness = thickness;
            _color = color;
        }

        public void Load(GraphicsDevice graphicsDevice)
        {
            _texture = new Texture2D(graphicsDevice, 1, 1, false, SurfaceFormat.Color);
            _texture.SetData(new[] { Color.White });
        }

        /// <summary>
        /// Draws the line from start to end inside the caller's Begin/End.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch, Vector2 start, Vector2 end)
        {
            Vector2 difference = end - start;
            float rotation = (float)Math.Atan2(difference.Y, difference.X);
            Vector2 scale = new Vector2(difference.Length(), _thickness);

            spriteBatch.Draw(_texture, start, null, _color, rotation, _origin, scale, SpriteEffects.None, 0f);
        }
    }
}
