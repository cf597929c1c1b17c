// Replacement for the Mercury particle library (ProjectMercury): a particle effect.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using ProjectMercury.Emitters;

namespace ProjectMercury
{
    /// <summary>
    /// A named set of emitters that fire together: Trigger releases a burst from each, Update
    /// moves and retires their particles, and a renderer draws them. Loaded from content with
    /// Content.Load&lt;ParticleEffect&gt;; Initialise must run before the first Trigger and may run
    /// again (it clears the live particles), and LoadContent loads the particle textures.
    /// </summary>
    public sealed class ParticleEffect
    {
        public ParticleEffect(string name, IEnumerable<Emitter> emitters)
        {
            Name = name;
            Emitters = new List<Emitter>(emitters);
        }

        public string Name { get; }
        public IReadOnlyList<Emitter> Emitters { get; }

        public int ActiveParticlesCount
        {
            get
            {
                int count = 0;
                foreach (Emitter emitter in Emitters)
                    count += emitter.ActiveParticlesCount;
                return count;
            }
        }

        public void Initialise()
        {
            foreach (Emitter emitter in Emitters)
                emitter.Initialise();
        }

        public void LoadContent(ContentManager content)
        {
            foreach (Emitter emitter in Emitters)
                emitter.LoadContent(content);
        }

        public void Trigger(Vector2 position)
        {
            foreach (Emitter emitter in Emitters)
                emitter.Trigger(position);
        }

        public void Update(float elapsedSeconds)
        {
            foreach (Emitter emitter in Emitters)
                emitter.Update(elapsedSeconds);
        }

        public void Terminate()
        {
            foreach (Emitter emitter in Emitters)
                emitter.Terminate();
        }
    }
}
