/*
 * XNA 3.1 render-target calls over MonoGame: GraphicsDevice.SetRenderTarget(index, target),
 * RenderTarget2D.GetTexture(), and the resolve of the back buffer into a ResolveTexture2D.
 */
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// XNA 3.1 texture that receives a copy of the back buffer (GraphicsDevice.ResolveBackBuffer).
    /// MonoGame reads the back buffer as 8-bit RGBA (GetBackBufferData), so the texture is always
    /// SurfaceFormat.Color, whatever format is asked for; the back buffer of a DesktopGL game is Color.
    /// </summary>
    public class ResolveTexture2D : Texture2D
    {
        Color[] _pixels;

        /// <summary>XNA 3.1 ResolveTexture2D(device, width, height, numberLevels, format); numberLevels 1 means no mipmaps.</summary>
        public ResolveTexture2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, SurfaceFormat format)
            : base(graphicsDevice, width, height, numberLevels != 1, SurfaceFormat.Color)
        {
        }

        /// <summary>
        /// Copies the top-left part of the back buffer that fits into mip level 0. The back buffer
        /// must be the current render target (GetBackBufferData reads what is bound).
        /// </summary>
        internal void ResolveFrom(GraphicsDevice device)
        {
            PresentationParameters pp = device.PresentationParameters;
            int width = Math.Min(Width, pp.BackBufferWidth);
            int height = Math.Min(Height, pp.BackBufferHeight);
            if (width <= 0 || height <= 0)
                return;

            int count = width * height;
            if (_pixels == null || _pixels.Length != count)
                _pixels = new Color[count];

            Rectangle area = new Rectangle(0, 0, width, height);
            device.GetBackBufferData(area, _pixels, 0, count);
            SetData(0, area, _pixels, 0, count);
        }
    }

    public static class RenderTargetXna31Extensions
    {
        extension(GraphicsDevice device)
        {
            /// <summary>
            /// XNA 3.1 SetRenderTarget(renderTargetIndex, target): index 0 binds the target, null
            /// goes back to the back buffer. Only index 0 is bridged (no caller uses more).
            /// </summary>
            public void SetRenderTarget(int renderTargetIndex, RenderTarget2D renderTarget)
            {
                if (renderTargetIndex != 0)
                    throw new NotSupportedException("Only render target index 0 is bridged from XNA 3.1.");
                device.SetRenderTarget(renderTarget);
            }

            /// <summary>XNA 3.1 ResolveBackBuffer: copies the back buffer into the texture.</summary>
            public void ResolveBackBuffer(ResolveTexture2D resolveTarget)
            {
                if (resolveTarget == null)
                    throw new ArgumentNullException(nameof(resolveTarget));
                resolveTarget.ResolveFrom(device);
            }
        }

        extension(RenderTarget2D renderTarget)
        {
            /// <summary>
            /// XNA 3.1 GetTexture: a MonoGame RenderTarget2D is its own texture, so this is the
            /// target itself (unbind it before drawing with it).
            /// </summary>
            public Texture2D GetTexture()
            {
                return renderTarget;
            }
        }
    }
}
