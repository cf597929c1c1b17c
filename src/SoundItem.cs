/*
 * Holds the settings for one playable sound: the effect variants to pick from, how much the pitch
 * may vary, a cap on plays per second and a chance of playing at all.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Content;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Factories;
using FarseerGames.FarseerPhysics.Mathematics;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Collisions;

namespace PhysicsDemolition
{
    public class SoundItem
    {
        public List<SoundEffect> SoundEffects;
        public float PitchVariance = 0.0f;
        public float MaxSoundsPerSecond = 0f; // If we are about to play too many sounds in a timespan, we will just not make a sound at all.
        public float ProbabilityOfPlayingAtAll;

        public SoundItem()
        {
            SoundEffects = new List<SoundEffect>(4);
            // With probability 1, the sound plays every time unless the value is lowered.
            ProbabilityOfPlayingAtAll = 1;
        }
    }
}
