// Replacement for the Mercury particle library (ProjectMercury): the point emitter that the others extend.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using ProjectMercury.Modifiers;

namespace ProjectMercury.Emitters
{
    public enum EmitterBlendMode
    {
        Alpha,
        Add
    }

    /// <summary>
    /// Releases particles from a point. Each Trigger releases a burst of Quantity particles (as
    /// many as the Budget still allows), each with its own life, speed, direction, size, rotation,
    /// spin, opacity and colour drawn from the release ranges. Update ages and moves them, runs the
    /// modifiers and retires those whose life is over. Subclasses give the release area a shape.
    /// </summary>
    public class Emitter
    {
        protected static readonly Random Random = new Random();

        public string Name { get; set; }
        public int Budget { get; set; } = 100;
        public Range Quantity { get; set; } = new Range(10, 10);
        public Range Life { get; set; } = new Range(1, 1);
        public Range Speed { get; set; } = new Range(0, 0);
        public Range Size { get; set; } = new Range(16, 16);
        public Range Rotation { get; set; } = new Range(0, 0);
        public Range Spin { get; set; } = new Range(0, 0);
        public Range Opacity { get; set; } = new Range(1, 1);
        public Vector3 ColourA { get; set; } = Vector3.One;
        public Vector3 ColourB { get; set; } = Vector3.One;

        /// <summary>Centre of the release directions, in screen axes (y points down).</summary>
        public Vector2 Direction { get; set; } = -Vector2.UnitY;

        /// <summary>Width of the fan of release directions, in radians; 2π releases all round.</summary>
        public float Spread { get; set; } = MathHelper.TwoPi;

        public EmitterBlendMode BlendMode { get; set; } = EmitterBlendMode.Alpha;
        public string ParticleTextureAssetName { get; set; }
        public Texture2D ParticleTexture { get; set; }
        public List<Modifier> Modifiers { get; } = new List<Modifier>();

        internal Particle[] Particles = Array.Empty<Particle>();
        public int ActiveParticlesCount { get; private set; }

        /// <summary>Makes room for Budget particles; any live ones are dropped.</summary>
        public void Initialise()
        {
            if (Particles.Length != Budget)
                Particles = new Particle[Budget];
            ActiveParticlesCount = 0;
        }

        public void LoadContent(ContentManager content)
        {
            if (string.IsNullOrEmpty(ParticleTextureAssetName))
                throw new InvalidOperationException($"Emitter '{Name}' names no particle texture.");
            ParticleTexture = content.Load<Texture2D>(ParticleTextureAssetName);
        }

        public void Trigger(Vector2 position)
        {
            int quantity = (int)Math.Round(Quantity.Sample(Random));
            quantity = Math.Min(quantity, Particles.Length - ActiveParticlesCount);
            for (int i = 0; i < quantity; i++)
            {
                Vector2 direction = RandomDirection();
                GenerateOffset(ref direction, out Vector2 offset);

                float size = Size.Sample(Random);
                float opacity = Opacity.Sample(Random);
                Vector3 colour = Vector3.Lerp(ColourA, ColourB, (float)Random.NextDouble());

                Particles[ActiveParticlesCount++] = new Particle
                {
                    Position = position + offset,
                    Velocity = direction * Speed.Sample(Random),
                    Age = 0f,
                    InverseLife = 1f / Math.Max(Life.Sample(Random), 0.001f),
                    Rotation = Rotation.Sample(Random),
                    Spin = Spin.Sample(Random),
                    BaseSize = size,
                    BaseOpacity = opacity,
                    BaseColour = colour,
                    Size = size,
                    Opacity = opacity,
                    Colour = colour
                };
            }
        }

        public void Update(float elapsedSeconds)
        {
            int i = 0;
            while (i < ActiveParticlesCount)
            {
                ref Particle p = ref Particles[i];
                p.Age += elapsedSeconds * p.InverseLife;
                if (p.Age >= 1f)
                {
                    // Retire: the last live particle takes this slot and is handled next.
                    p = Particles[--ActiveParticlesCount];
                    continue;
                }
                p.Size = p.BaseSize;
                p.Opacity = p.BaseOpacity;
                p.Colour = p.BaseColour;
                i++;
            }

            foreach (Modifier modifier in Modifiers)
                modifier.Process(elapsedSeconds, Particles, ActiveParticlesCount);

            for (i = 0; i < ActiveParticlesCount; i++)
            {
                ref Particle p = ref Particles[i];
                p.Position += p.Velocity * elapsedSeconds;
                p.Rotation += p.Spin * elapsedSeconds;
            }
        }

        /// <summary>Retires every live particle at once.</summary>
        public void Terminate()
        {
            ActiveParticlesCount = 0;
        }

        /// <summary>
        /// Where in the release area a particle starts, relative to the trigger position. The
        /// direction comes in drawn from Direction and Spread; a shape may replace it.
        /// </summary>
        protected virtual void GenerateOffset(ref Vector2 direction, out Vector2 offset)
        {
            offset = Vector2.Zero;
        }

        protected Vector2 RandomDirection()
        {
            float centre = (float)Math.Atan2(Direction.Y, Direction.X);
            float angle = centre + Spread * ((float)Random.NextDouble() - 0.5f);
            return new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
        }
    }
}
