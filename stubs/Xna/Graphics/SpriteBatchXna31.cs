/*
 * XNA 3.1 SpriteBatch.Begin overloads over MonoGame's XNA 4.0 Begin. XNA 3.1 chose blending with
 * SpriteBlendMode and could save and restore device state with SaveStateMode; MonoGame takes a
 * BlendState and never saves state, so only SaveStateMode.None exists here.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>XNA 3.1 sprite blending.</summary>
    public enum SpriteBlendMode
    {
        /// <summary>No blending: the sprite replaces what is below (BlendState.Opaque).</summary>
        None,
        /// <summary>XNA 3.1 alpha blending, on colours that are not premultiplied (BlendState.NonPremultiplied).</summary>
        AlphaBlend,
        /// <summary>Adds the sprite, weighted by its alpha, to what is below (BlendState.Additive).</summary>
        Additive,
    }

    /// <summary>XNA 3.1 device state saving around a sprite batch. Only None: MonoGame saves nothing.</summary>
    public enum SaveStateMode
    {
        None,
    }

    public static class SpriteBatchXna31Extensions
    {
        /// <summary>The BlendState that an XNA 3.1 SpriteBlendMode stands for.</summary>
        public static BlendState ToBlendState(SpriteBlendMode blendMode)
        {
            switch (blendMode)
            {
                case SpriteBlendMode.None: return BlendState.Opaque;
                case SpriteBlendMode.AlphaBlend: return BlendState.NonPremultiplied;
                case SpriteBlendMode.Additive: return BlendState.Additive;
                default: throw new System.ArgumentOutOfRangeException(nameof(blendMode));
            }
        }

        extension(SpriteBatch spriteBatch)
        {
            /// <summary>XNA 3.1 Begin(SpriteBlendMode, SpriteSortMode, SaveStateMode).</summary>
            public void Begin(SpriteBlendMode blendMode, SpriteSortMode sortMode, SaveStateMode stateMode)
            {
                spriteBatch.Begin(sortMode, ToBlendState(blendMode));
            }

            /// <summary>XNA 3.1 Begin(SpriteBlendMode, SpriteSortMode, SaveStateMode, Matrix).</summary>
            public void Begin(SpriteBlendMode blendMode, SpriteSortMode sortMode, SaveStateMode stateMode, Matrix transformMatrix)
            {
                spriteBatch.Begin(sortMode, ToBlendState(blendMode), null, null, null, null, transformMatrix);
            }
        }
    }
}
