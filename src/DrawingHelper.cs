/*
 * Builds plain textures in code: filled rectangles with or without a border, and a vertical alpha
 * gradient. The colours are stored as given (not premultiplied), the way XNA 3.1 textures were, so
 * they are drawn with a non-premultiplied alpha blend. Each call creates a new texture that the
 * caller owns.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PhysicsDemolition
{
    public static class DrawingHelper
    {
        /// <summary>
        /// A width by height rectangle filled with one colour.
        /// </summary>
        public static Texture2D CreateRectangleTexture(GraphicsDevice graphicsDevice, int width, int height, Color color)
        {
            Color[] colors = new Color[width * height];
            for (int i = 0; i < colors.Length; i++)
            {
                colors[i] = color;
            }

            Texture2D texture = new Texture2D(graphicsDevice, width, height, false, SurfaceFormat.Color);
            texture.SetData(colors);
            return texture;
        }

        /// <summary>
        /// A rectangle filled with color inside a one-pixel border of borderColor.
        /// </summary>
        public static Texture2D CreateRectangleTexture(GraphicsDevice graphicsDevice, int width, int height, Color color, Color borderColor)
        {
            return CreateRectangleTexture(graphicsDevice, width, height, 1, 0, 0, color, borderColor);
        }

        /// <summary>
        /// A rectangle filled with color inside a border borderWidth pixels wide. The border's
        /// transparency (0 opaque to 255 clear) runs from borderOuterTransparency on its outer edge
        /// to borderInnerTransparency on its inner edge.
        /// </summary>
        public static Texture2D CreateRectangleTexture(GraphicsDevice graphicsDevice, int width, int height, int borderWidth,
            int borderInnerTransparency, int borderOuterTransparency, Color color, Color borderColor)
        {
            Color[] colors = new Color[width * height];

            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    // Distance in pixels from the nearest edge: 0 on the outermost ring.
                    int ring = MathHelper.Min(MathHelper.Min(x, y), MathHelper.Min(width - 1 - x, height - 1 - y));

                    if (ring < borderWidth)
                    {
                        int transparency = borderOuterTransparency;
                        if (borderWidth > 1)
                        {
                            transparency += (borderInnerTransparency - borderOuterTransparency) * ring / (borderWidth - 1);
                        }

                        Color c = borderColor;
                        c.A = (byte)(borderColor.A * (255 - transparency) / 255);
                        colors[y * width + x] = c;
                    }
                    else
                    {
                        colors[y * width + x] = color;
                    }
                }
            }

            Texture2D texture = new Texture2D(graphicsDevice, width, height, false, SurfaceFormat.Color);
            texture.SetData(colors);
            return texture;
        }

        /// <summary>
        /// A white column of the given height whose alpha rises from 0 at the top to 255 at the
        /// bottom. Stretched over an area and tinted, it fades that colour in towards the bottom.
        /// </summary>
        public static Texture2D CreateGradientTextureAlpha(GraphicsDevice graphicsDevice, int height)
        {
            Color[] colors = new Color[height];
            for (int y = 0; y < height; y++)
            {
                colors[y] = new Color((byte)255, (byte)255, (byte)255, (byte)(255 * y / (height - 1)));
            }

            Texture2D texture = new Texture2D(graphicsDevice, 1, height, false, SurfaceFormat.Color);
            texture.SetData(colors);
            return texture;
        }
    }
}
