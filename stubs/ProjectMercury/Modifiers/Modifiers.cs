// Replacement for the Mercury particle library (ProjectMercury): the modifiers that age live particles.
using System;
using Microsoft.Xna.Framework;

namespace ProjectMercury.Modifiers
{
    /// <summary>
    /// Changes live particles each update. Size, opacity and colour are reset to their release
    /// values before the modifiers run, so those modifiers work from the particle's age alone.
    /// </summary>
    public abstract class Modifier
    {
        public abstract void Process(float elapsedSeconds, Particle[] particles, int count);
    }

    /// <summary>Multiplies opacity by a factor that goes from Initial to Final over the life.</summary>
    public sealed class OpacityInterpolator : Modifier
    {
        public float Initial { get; set; } = 1f;
        public float Final { get; set; } = 0f;

        public override void Process(float elapsedSeconds, Particle[] particles, int count)
        {
            for (int i = 0; i < count; i++)
                particles[i].Opacity *= MathHelper.Lerp(Initial, Final, particles[i].Age);
        }
    }

    /// <summary>Multiplies size by a factor that goes from Initial to Final over the life.</summary>
    public sealed class ScaleInterpolator : Modifier
    {
        public float Initial { get; set; } = 1f;
        public float Final { get; set; } = 1f;

        public override void Process(float elapsedSeconds, Particle[] particles, int count)
        {
            for (int i = 0; i < count; i++)
                particles[i].Size *= MathHelper.Lerp(Initial, Final, particles[i].Age);
        }
    }

    /// <summary>Moves colour from the release colour towards FinalColour over the life.</summary>
    public sealed class ColourInterpolator : Modifier
    {
        public Vector3 FinalColour { get; set; } = Vector3.One;

        public override void Process(float elapsedSeconds, Particle[] particles, int count)
        {
            for (int i = 0; i < count; i++)
                particles[i].Colour = Vector3.Lerp(particles[i].Colour, FinalColour, particles[i].Age);
        }
    }

    /// <summary>A constant acceleration in pixels per second squared.</summary>
    public sealed class LinearGravityModifier : Modifier
    {
        public Vector2 Gravity { get; set; }

        public override void Process(float elapsedSeconds, Particle[] particles, int count)
        {
            Vector2 delta = Gravity * elapsedSeconds;
            for (int i = 0; i < count; i++)
                particles[i].Velocity += delta;
        }
    }

    /// <summary>Slows particles down: speed falls by a factor e each 1/Coefficient seconds.</summary>
    public sealed class DampingModifier : Modifier
    {
        public float Coefficient { get; set; }

        public override void Process(float elapsedSeconds, Particle[] particles, int count)
        {
            float factor = (float)Math.Exp(-Coefficient * elapsedSeconds);
            for (int i = 0; i < count; i++)
                particles[i].Velocity *= factor;
        }
    }
}
