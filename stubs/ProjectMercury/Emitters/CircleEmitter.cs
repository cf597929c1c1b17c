// Replacement for the Mercury particle library (ProjectMercury): a circle emitter.
using System;
using Microsoft.Xna.Framework;

namespace ProjectMercury.Emitters
{
    /// <summary>
    /// Releases particles inside a disc of Radius, or on its rim when Ring is set. With Radiate,
    /// each particle flies straight out from the centre instead of along Direction.
    /// </summary>
    public class CircleEmitter : Emitter
    {
        public float Radius { get; set; }
        public bool Ring { get; set; }
        public bool Radiate { get; set; }

        protected override void GenerateOffset(ref Vector2 direction, out Vector2 offset)
        {
            float angle = (float)(Random.NextDouble() * MathHelper.TwoPi);
            Vector2 unit = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
            // The square root spreads points evenly over the disc's area.
            float distance = Ring ? Radius : Radius * (float)Math.Sqrt(Random.NextDouble());
            offset = unit * distance;
            if (Radiate)
                direction = unit;
        }
    }
}
