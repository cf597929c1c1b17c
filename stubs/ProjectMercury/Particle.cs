// Replacement for the Mercury particle library (ProjectMercury): one particle.
using Microsoft.Xna.Framework;

namespace ProjectMercury
{
    /// <summary>
    /// One live particle. Base values are fixed at release; the current size, opacity and colour
    /// are recomputed from them every update by the emitter's modifiers.
    /// </summary>
    public struct Particle
    {
        public Vector2 Position;
        public Vector2 Velocity;

        /// <summary>Normalised age: 0 at release, retired on reaching 1.</summary>
        public float Age;
        public float InverseLife;

        public float Rotation;
        public float Spin;

        public float BaseSize;
        public float BaseOpacity;
        public Vector3 BaseColour;

        /// <summary>Diameter in pixels, as drawn.</summary>
        public float Size;
        public float Opacity;
        public Vector3 Colour;
    }
}
