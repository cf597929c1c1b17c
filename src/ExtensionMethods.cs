/*
 * Small shared helpers: status and expression labels, angle wrapping and conversion between angles
 * and vectors, an array sum, and random picks from lists. The random helpers share one generator
 * seeded at class load.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using FarseerPhysics.Dynamics;
using ProjectMercury;
using ProjectMercury.Renderers;

namespace PhysicsDemolition
{
    internal static class ExtensionMethods
    {
        private static Random random;

        static ExtensionMethods()
        {
            // One shared generator, so repeated calls give a varied sequence rather than the same
            // values from fresh instances created close together.
            random = new Random(Environment.TickCount);
        }

        public static string ToDisplayString(this LevelCompletionStatus levelCompletionStatus)
        {
            switch (levelCompletionStatus)
            {
                case LevelCompletionStatus.Locked:
                    return "Locked";
                case LevelCompletionStatus.Unlocked:
                    return "Unlocked";
                case LevelCompletionStatus.Completed:
                    return "Completed";
                case LevelCompletionStatus.Wipeout:
                    return "Wiped Out!";
            }
            // Reached for any value not named in the switch.
            return "Not known";
        }

        /// <summary>
        /// Several states share one texture suffix, for example both flying and falling map to
        /// "Fly".
        /// </summary>
        public static string ToTextureString(this ExpressionState expressionState)
        {
            switch (expressionState)
            {
                case ExpressionState.Idle:
                    return "Norm";
                case ExpressionState.FearOfBomb:
                    return "Bomb";
                case ExpressionState.HappyDueToFlying:
                    return "Fly";
                case ExpressionState.HappyDueToBelowThreshold:
                    return "Win";
                case ExpressionState.CuriousDueToRope:
                    return "Rope";
                case ExpressionState.FearDueToFalling:
                    return "Fly";
                case ExpressionState.HappyDueToLevelComplete:
                    return "Win";
                case ExpressionState.SadDueToLevelFailed:
                    return "Norm";
                default:
                    return "Norm";
            }

        }

        public static float WrapAngle(this float angleRadians)
        {
            // Adds or subtracts full turns until the angle lies in -π to π: 4 becomes 4 − 2π,
            // about −2.28. Exactly ±π is left unchanged.
            while (angleRadians < -MathHelper.Pi)
                angleRadians += MathHelper.TwoPi;
            while (angleRadians > MathHelper.Pi)
                angleRadians -= MathHelper.TwoPi;
            return angleRadians;
        }

        public static bool IsBetween(this float number, float min, float max)
        {
            // Lower bound exclusive, upper inclusive: IsBetween(1, 1, 2) is false, IsBetween(2, 1,
            // 2) is true.
            return ((number > min) && (number <= max));
        }

        public static float ToRadians(this Vector2 vector)
        {
            // Arguments are X then Y, so the angle is measured from the +Y axis toward +X: (0,1)
            // gives 0 and (1,0) gives π/2.
            return (float)Math.Atan2(vector.X, vector.Y);
        }

        public static Vector2 ToVector2(this float angle)
        {
            // Shifting by a quarter turn makes angle 0 point to (0,−1) and π/2 to (1,0).
            angle -= MathHelper.PiOver2;
            float X = (float)Math.Cos(angle);
            float Y = (float)Math.Sin(angle);
            return new Vector2(X, Y);
        }


        public static int SumAllEntries(this int[] sourceArray)
        {
            int returnVal = 0;

            // An empty array gives 0; the sum is unchecked, so overflow wraps around.
            foreach (int val in sourceArray)
            {
                returnVal += val;
            }

            return returnVal;
        }

        public static T GetRandomEntry<T>(this List<T> someListOfTypeT)
        {
            // count how many in the list
            int count = someListOfTypeT.Count;

            // if there are some, select a random one
            if (count > 0)
            {
                // Next's upper bound is exclusive, so every index from 0 to Count − 1 can be
                // chosen.
                return someListOfTypeT[random.Next(0, count)];
            }

            // if not, return the null value
            return default(T);

        }

        public static int GetRandomIndex<T>(this List<T> someListOfTypeT)
        {
            // count how many in the list
            int count = someListOfTypeT.Count;

            // if there are some, select a random one
            if (count > 0)
            {
                return random.Next(0, count);
            }

            // if not, return the first value
            return 0;

        }

    }
}
