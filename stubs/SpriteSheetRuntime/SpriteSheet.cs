// Replacement for the sprite-sheet runtime (SpriteSheetRuntime): a sheet of named images in one texture.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace SpriteSheetRuntime
{
    /// <summary>
    /// Many named images packed into one texture. Draw Texture with SourceRectangle(name) as the
    /// source rectangle. Asking for a name the sheet does not hold throws.
    /// </summary>
    public sealed class SpriteSheet : IDisposable
    {
        private readonly Dictionary<string, Rectangle> _rectangles;

        public SpriteSheet(Texture2D texture, Dictionary<string, Rectangle> rectangles)
        {
            Texture = texture;
            _rectangles = rectangles;
        }

        public Texture2D Texture { get; }

        public Rectangle SourceRectangle(string spriteName)
        {
            if (spriteName == null)
                throw new ArgumentNullException(nameof(spriteName));
            if (!_rectangles.TryGetValue(spriteName, out Rectangle rectangle))
                throw new KeyNotFoundException($"The sprite sheet has no image named '{spriteName}'.");
            return rectangle;
        }

        /// <summary>Frees the atlas; the content manager calls this when it unloads the sheet.</summary>
        public void Dispose()
        {
            Texture.Dispose();
        }
    }

    /// <summary>
    /// Reads a sprite sheet built by the content pipeline's SpriteSheetWriter: the atlas size and
    /// its pixels as RGBA bytes, then a count and, for each image, its name and rectangle. The
    /// texture is made on the device of the loading content manager.
    /// </summary>
    public sealed class SpriteSheetReader : ContentTypeReader<SpriteSheet>
    {
        protected override SpriteSheet Read(ContentReader input, SpriteSheet existingInstance)
        {
            int width = input.ReadInt32();
            int height = input.ReadInt32();
            byte[] rgba = input.ReadBytes(width * height * 4);
            int count = input.ReadInt32();
            var rectangles = new Dictionary<string, Rectangle>(count, StringComparer.Ordinal);
            for (int i = 0; i < count; i++)
            {
                string name = input.ReadString();
                rectangles.Add(name, new Rectangle(input.ReadInt32(), input.ReadInt32(), input.ReadInt32(), input.ReadInt32()));
            }

            var graphics = (IGraphicsDeviceService)input.ContentManager.ServiceProvider.GetService(typeof(IGraphicsDeviceService));
            if (graphics == null || graphics.GraphicsDevice == null)
                throw new ContentLoadException("Loading a sprite sheet needs an IGraphicsDeviceService with a device.");
            var texture = new Texture2D(graphics.GraphicsDevice, width, height, false, SurfaceFormat.Color);
            texture.SetData(rgba);
            texture.Name = input.AssetName;
            return new SpriteSheet(texture, rectangles);
        }
    }
}
