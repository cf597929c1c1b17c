// Replacement for the Mercury particle library (ProjectMercury): a rectangle emitter.
using Microsoft.Xna.Framework;

namespace ProjectMercury.Emitters
{
    /// <summary>
    /// Releases particles anywhere in a Width by Height rectangle centred on the trigger point,
    /// or only along its edges when Frame is set.
    /// </summary>
    public class RectEmitter : Emitter
    {
        public float Width { get; set; }
        public float Height { get; set; }
        public bool Frame { get; set; }

        protected override void GenerateOffset(ref Vector2 direction, out Vector2 offset)
        {
            float x = (float)Random.NextDouble() - 0.5f;
            float y = (float)Random.NextDouble() - 0.5f;
            if (Frame)
            {
                // Push one coordinate out to an edge, choosing edges by their length.
                if (Random.NextDouble() * (Width + Height) < Width)
                    y = y < 0 ? -0.5f : 0.5f;
                else
                    x = x < 0 ? -0.5f : 0.5f;
            }
            offset = new Vector2(x * Width, y * Height);
        }
    }
}
