/*
 * Hands out random numbers from one shared generator, seeded once at start-up, so the game's
 * random choices (sound pitch, blinks, explosions, falling blocks, fireworks) do not repeat each
 * other. Ranges are half-open: the upper bound is never returned.
 */
using System;

namespace PhysicsDemolition
{
    public static class RandomHelper
    {
        static readonly Random _random = new Random();

        /// <summary>
        /// A float from 0 up to (not including) 1.
        /// </summary>
        public static float NextFloat()
        {
            return (float)_random.NextDouble();
        }

        /// <summary>
        /// A float from min up to (not including) max.
        /// </summary>
        public static float NextFloat(float min, float max)
        {
            return min + (float)_random.NextDouble() * (max - min);
        }

        /// <summary>
        /// An int from 0 up to (not including) max.
        /// </summary>
        public static int NextInt(int max)
        {
            return _random.Next(max);
        }

        /// <summary>
        /// An int from min up to (not including) max.
        /// </summary>
        public static int NextInt(int min, int max)
        {
            return _random.Next(min, max);
        }

        /// <summary>
        /// True or false with even odds.
        /// </summary>
        public static bool NextBool()
        {
            return _random.Next(2) == 0;
        }
    }
}
