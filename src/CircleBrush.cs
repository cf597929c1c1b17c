/*
 * Draws a filled circle of a fixed radius, colour and one-pixel border colour centred on a point:
 * used for the two ends of the rope (GameScreen builds _ropeCircleBrush, and GameplayScreen draws
 * it at the body and mouse ends of the pick spring). Shaped like LineBrush: construct with
 * CircleBrush(radius, colour, borderColour), Load(GraphicsDevice) once, then Draw(SpriteBatch,
 * centre) inside the caller's Begin/End. The circle texture is built in code, with a soft outer
 * edge; its colours are non-premultiplied, like LineBrush's.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PhysicsDemolition
{
    public class CircleBrush
    {
        Texture2D _texture;
        readonly int _radius;
        readonly Color _color;
        readonly Color _borderColor;
        Vector2 _origin;

        public CircleBrush(int radius, Color color, Color borderColor)
        {
            _radius = radius;
            _color = color;
            _borderColor = borderColor;
        }

        public void Load(GraphicsDevice graphicsDevice)
        {
            int size = _radius * 2;
            Color[] colors = new Color[size * size];

            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    // Distance of the texel centre from the circle centre: the outermost pixel of
                    // the radius is the border, and its alpha falls to 0 over its outer half.
                    float dx = x + 0.5f - _radius;
                    float dy = y + 0.5f - _radius;
                    float distance = (float)Math.Sqrt(dx * dx + dy * dy);
                    Color color = distance < _radius - 1f ? _color : _borderColor;
                    color.A = (byte)(color.A * MathHelper.Clamp((_radius - distance) * 2f, 0f, 1f));
                    colors[y * size + x] = color;
                }
            }

            _texture = new Texture2D(graphicsDevice, size, size, false, SurfaceFormat.Color);
            _texture.SetData(colors);
            _origin = new Vector2(_radius, _radius);
        }

        /// <summary>
        /// Draws the circle centred on position.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch, Vector2 position)
        {
            spriteBatch.Draw(_texture, position, null, Color.White, 0f, _origin, 1f, SpriteEffects.None, 0f);
        }
    }
}
