// Replacement for the Mercury particle library (ProjectMercury): a range of release values.
using System;
using System.Globalization;

namespace ProjectMercury
{
    /// <summary>A closed interval that release values are drawn from, uniformly.</summary>
    public readonly struct Range
    {
        public readonly float Min;
        public readonly float Max;

        public Range(float min, float max)
        {
            if (max < min)
                throw new ArgumentException($"Range maximum {max} is below its minimum {min}.");
            Min = min;
            Max = max;
        }

        public float Sample(Random random)
        {
            return Min + (Max - Min) * (float)random.NextDouble();
        }

        /// <summary>Parses "value" or "min max".</summary>
        public static Range Parse(string text)
        {
            string[] parts = text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 1)
            {
                float v = float.Parse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture);
                return new Range(v, v);
            }
            if (parts.Length == 2)
            {
                return new Range(float.Parse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture),
                                 float.Parse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture));
            }
            throw new FormatException($"'{text}' is not a range: give one number or two.");
        }
    }
}
