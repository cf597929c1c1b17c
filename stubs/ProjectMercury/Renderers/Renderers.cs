// Replacement for the Mercury particle library (ProjectMercury): the renderers, drawn with SpriteBatch.
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using ProjectMercury.Emitters;

namespace ProjectMercury.Renderers
{
    /// <summary>
    /// Draws the live particles of an effect with a SpriteBatch, under the transform given (the
    /// camera matrix), one batch per emitter with its blend mode. Textures are premultiplied (the
    /// content processor's default), so the colour is scaled by opacity and both blend modes are
    /// the premultiplied ones.
    /// </summary>
    public abstract class Renderer
    {
        private static readonly BlendState PremultipliedAdditive = new BlendState
        {
            Name = "ProjectMercury.PremultipliedAdditive",
            ColorSourceBlend = Blend.One,
            AlphaSourceBlend = Blend.One,
            ColorDestinationBlend = Blend.One,
            AlphaDestinationBlend = Blend.One
        };

        private SpriteBatch _spriteBatch;

        public IGraphicsDeviceService GraphicsDeviceService { get; set; }

        public virtual void LoadContent(ContentManager content)
        {
            if (GraphicsDeviceService == null || GraphicsDeviceService.GraphicsDevice == null)
                throw new InvalidOperationException("Set GraphicsDeviceService, with a device, before LoadContent.");
            _spriteBatch = new SpriteBatch(GraphicsDeviceService.GraphicsDevice);
        }

        public void RenderEffect(ParticleEffect effect, ref Matrix transform)
        {
            if (_spriteBatch == null)
                throw new InvalidOperationException("LoadContent must run before RenderEffect.");

            foreach (Emitter emitter in effect.Emitters)
            {
                int count = emitter.ActiveParticlesCount;
                if (count == 0)
                    continue;

                Texture2D texture = emitter.ParticleTexture;
                Vector2 origin = new Vector2(texture.Width / 2f, texture.Height / 2f);
                float sizeToScale = 1f / texture.Width;
                bool additive = emitter.BlendMode == EmitterBlendMode.Add;
                BlendState blend = additive ? PremultipliedAdditive : BlendState.AlphaBlend;

                _spriteBatch.Begin(SpriteSortMode.Deferred, blend, SamplerState.LinearClamp,
                    DepthStencilState.None, RasterizerState.CullNone, null, transform);
                Particle[] particles = emitter.Particles;
                for (int i = 0; i < count; i++)
                {
                    // Opacity may be over 1 (a fade that holds before it falls); additive
                    // particles add light and leave the target's alpha as it is.
                    float opacity = Math.Min(particles[i].Opacity, 1f);
                    Color colour = new Color(new Vector4(particles[i].Colour * opacity, additive ? 0f : opacity));
                    _spriteBatch.Draw(texture, particles[i].Position, null, colour, particles[i].Rotation,
                        origin, particles[i].Size * sizeToScale, SpriteEffects.None, 0f);
                }
                _spriteBatch.End();
            }
        }
    }

    /// <summary>
    /// Stands in for Mercury's point-sprite renderer. MonoGame has no point sprites, so this draws
    /// with a SpriteBatch like SpriteBatchRenderer; ShaderContentPath is kept but needs no shader.
    /// </summary>
    public sealed class PointSpriteRenderer : Renderer
    {
        public string ShaderContentPath { get; set; }
    }

    public sealed class SpriteBatchRenderer : Renderer
    {
    }
}
