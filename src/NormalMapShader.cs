/*
 * Holds the normal-map effect that ScreenManager.ShaderNormalMap hands out, so a draw method can
 * keep it in a local of this type. The effect is converted implicitly and may be null: no
 * normal-map shader is loaded, and nothing draws with it.
 */
using Microsoft.Xna.Framework.Graphics;

namespace PhysicsDemolition
{
    public class NormalMapShader
    {
        NormalMapShader(Effect effect)
        {
            Effect = effect;
        }

        /// <summary>
        /// The wrapped effect, null when the screen manager has none.
        /// </summary>
        public Effect Effect { get; }

        public static implicit operator NormalMapShader(Effect effect)
        {
            return new NormalMapShader(effect);
        }
    }
}
