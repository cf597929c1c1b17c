/*
 * XNA 3.1 Effect.Begin/End and EffectPass.Begin/End. XNA 4.0 and MonoGame dropped the begin/end
 * pairs: a pass is applied with EffectPass.Apply and nothing needs ending.
 */
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    public static class EffectXna31Extensions
    {
        /// <summary>
        /// Texture slots that EffectPass.Begin keeps. XNA 3.1 shaders could read a sampler bound
        /// only through GraphicsDevice.Textures[n] (BloomComponent puts the scene in slot 1), while
        /// MonoGame's Apply writes each sampler's texture parameter, null when unset, into its slot.
        /// Eight is below the texture-unit count of any GL device MonoGame runs on.
        /// </summary>
        const int KeptTextureSlots = 8;

        /// <summary>
        /// The effect between its Begin and End. XNA 3.1 required Effect.Begin before a pass's
        /// Begin; MonoGame's EffectPass does not expose its effect, so this is how a pass finds
        /// the device.
        /// </summary>
        [ThreadStatic]
        static Effect _begunEffect;

        extension(Effect effect)
        {
            /// <summary>XNA 3.1 Effect.Begin: marks the effect as begun; the pass applies itself.</summary>
            public void Begin()
            {
                _begunEffect = effect;
            }

            /// <summary>XNA 3.1 Effect.End.</summary>
            public void End()
            {
                if (ReferenceEquals(_begunEffect, effect))
                    _begunEffect = null;
            }
        }

        extension(EffectPass pass)
        {
            /// <summary>
            /// XNA 3.1 EffectPass.Begin: applies the pass (EffectPass.Apply). A texture slot the
            /// pass would empty keeps the texture the caller bound there, as a sampler with no
            /// texture of its own did under XNA 3.1.
            /// </summary>
            public void Begin()
            {
                Effect effect = _begunEffect;
                GraphicsDevice device = effect != null && !effect.IsDisposed ? effect.GraphicsDevice : null;
                if (device == null)
                {
                    pass.Apply();
                    return;
                }

                Texture[] bound = new Texture[KeptTextureSlots];
                for (int i = 0; i < KeptTextureSlots; i++)
                    bound[i] = device.Textures[i];

                pass.Apply();

                for (int i = 0; i < KeptTextureSlots; i++)
                {
                    if (device.Textures[i] == null && bound[i] != null)
                        device.Textures[i] = bound[i];
                }
            }

            /// <summary>XNA 3.1 EffectPass.End: nothing to do.</summary>
            public void End()
            {
            }
        }
    }
}
