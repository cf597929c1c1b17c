/*
 * Holds one immutable set of bloom postprocess parameters, plus a static table of named presets.
 * Each value is fixed by the constructor, so a different look means choosing or building another
 * instance. The preset array field is not readonly, so its entries can be replaced while the game
 * runs.
 */
using System;
using System.Linq;

namespace PhysicsDemolition
{
    /// <summary>
    /// This class encapsulates all the settings that can be tweaked to
    /// control the appearance of the bloom postprocess. It defines three
    /// different sample presets.
    /// </summary>
    public class BloomSettings
    {
        // Names of the preset settings.
        public readonly string Name;


        // Controls how bright a pixel needs to be before it will bloom.
        // Zero makes everything bloom equally, while higher values select
        // only brighter colors. Somewhere between 0.25 and 0.5 is good.
        public readonly float BloomThreshold;


        // Controls how much blurring is applied to the bloom image.
        // The typical range is from 1 up to 10 or so.
        public readonly float BlurAmount;


        // Controls the amount of the bloom and base images that
        // will be mixed into the final scene. Range 0 to 1.
        public readonly float BloomIntensity;
        /// <summary>
        /// Base-image counterpart of BloomIntensity, weighting the original scene in the final mix.
        /// </summary>
        public readonly float BaseIntensity;


        // Independently controls the color saturation for the bloom and
        // base images. Zero is totally desaturated, 1.0 leaves saturation
        // unchanged, while higher values increase the saturation level.
        public readonly float BloomSaturation;
        /// <summary>
        /// Base-image counterpart of BloomSaturation, applied to the original scene.
        /// </summary>
        public readonly float BaseSaturation;

        /// <summary>
        /// The name comes last in the parameter list, after the six numeric values given in field
        /// order.
        /// </summary>
        public BloomSettings(float bloomThreshold, float blurAmount, float bloomIntensity,
            float baseIntensity, float bloomSaturation, float baseSaturation, string name)
        {
            Name = name;
            BloomThreshold = bloomThreshold;
            BlurAmount = blurAmount;
            BloomIntensity = bloomIntensity;
            BaseIntensity = baseIntensity;
            BloomSaturation = bloomSaturation;
            BaseSaturation = baseSaturation;
        }

        // Table of preset bloom settings, used by the sample program.
        public static BloomSettings[] PresetSettings = 
            {
                new BloomSettings(0.5f, 0.5f, 0.1f, 0.9f, 1, 1, "Bomb flash 01"),
                new BloomSettings(0.4f, 2, 0.5f, 0.5f, 2, 2, "Used by HornSwaggleIslands"),
                new BloomSettings(1, 5, 0.1f, 0.9f, 1, 1, "Blur")
            };
    }


}
