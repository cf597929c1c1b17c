/*
 * XNA 3.1 device-capability surface over MonoGame DesktopGL: shader profiles, MultiSampleType and
 * the GraphicsAdapter checks. MonoGame on DesktopGL needs an OpenGL 3 class device, so the checks
 * answer what such a device can do.
 */
using System.Runtime.CompilerServices;

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>XNA 3.1 shader profiles (the pixel shader ones; GraphicsDeviceManager.MinimumPixelShaderProfile).</summary>
    public enum ShaderProfile
    {
        PS_1_1,
        PS_1_2,
        PS_1_3,
        PS_1_4,
        PS_2_0,
        PS_2_A,
        PS_2_B,
        PS_3_0,
    }

    /// <summary>XNA 3.1 multisampling; the numbered values are the sample counts.</summary>
    public enum MultiSampleType
    {
        None = 0,
        NonMaskable = 1,
        TwoSamples = 2,
        ThreeSamples = 3,
        FourSamples = 4,
        FiveSamples = 5,
        SixSamples = 6,
        SevenSamples = 7,
        EightSamples = 8,
        NineSamples = 9,
        TenSamples = 10,
        ElevenSamples = 11,
        TwelveSamples = 12,
        ThirteenSamples = 13,
        FourteenSamples = 14,
        FifteenSamples = 15,
        SixteenSamples = 16,
    }

    /// <summary>XNA 3.1 device types. MonoGame only has the hardware device.</summary>
    public enum DeviceType
    {
        Hardware = 1,
        Reference = 2,
        NullReference = 4,
    }

    /// <summary>XNA 3.1 texture usage flags (only None is used).</summary>
    [System.Flags]
    public enum TextureUsage
    {
        None = 0,
    }

    /// <summary>XNA 3.1 format-query usage flags (only None is used).</summary>
    [System.Flags]
    public enum QueryUsages
    {
        None = 0,
    }

    /// <summary>XNA 3.1 resource kinds for GraphicsAdapter.CheckDeviceFormat.</summary>
    public enum ResourceType
    {
        DepthStencilBuffer,
        Texture3DVolume,
        Texture2D,
        Texture3D,
        TextureCube,
        RenderTarget,
    }

    /// <summary>XNA 3.1 device capabilities, as far as callers read them.</summary>
    public sealed class GraphicsDeviceCapabilities
    {
        /// <summary>XNA 3.1 texture capabilities.</summary>
        public struct TextureCaps
        {
            internal TextureCaps(bool requiresPower2, bool requiresSquareOnly)
            {
                RequiresPower2 = requiresPower2;
                RequiresSquareOnly = requiresSquareOnly;
            }

            public bool RequiresPower2 { get; }
            public bool RequiresSquareOnly { get; }
        }

        internal GraphicsDeviceCapabilities(TextureCaps textureCapabilities, int maxTextureWidth, int maxTextureHeight)
        {
            TextureCapabilities = textureCapabilities;
            MaxTextureWidth = maxTextureWidth;
            MaxTextureHeight = maxTextureHeight;
        }

        public TextureCaps TextureCapabilities { get; }
        public int MaxTextureWidth { get; }
        public int MaxTextureHeight { get; }
    }

    public static class DeviceCapsXna31Extensions
    {
        /// <summary>
        /// Largest Texture2D side MonoGame allows under the HiDef profile, which a DesktopGL
        /// device gets; GL 3 hardware itself allows at least this much.
        /// </summary>
        const int MaxTextureSide = 4096;

        /// <summary>Sample counts every OpenGL 3 device can multisample (GL_MAX_SAMPLES is at least 4).</summary>
        const int MaxSamplesEveryDevice = 4;

        sealed class ProfileBox
        {
            public ShaderProfile Value = ShaderProfile.PS_1_1;
        }

        static readonly ConditionalWeakTable<GraphicsDeviceManager, ProfileBox> _minimumPixelShaderProfiles =
            new ConditionalWeakTable<GraphicsDeviceManager, ProfileBox>();

        extension(GraphicsDeviceManager manager)
        {
            /// <summary>
            /// XNA 3.1 minimum pixel shader profile (default PS_1_1). Kept as given; every device
            /// MonoGame DesktopGL runs on exceeds PS_3_0, so it never stops device creation.
            /// </summary>
            public ShaderProfile MinimumPixelShaderProfile
            {
                get { return _minimumPixelShaderProfiles.GetOrCreateValue(manager).Value; }
                set { _minimumPixelShaderProfiles.GetOrCreateValue(manager).Value = value; }
            }
        }

        extension(PresentationParameters parameters)
        {
            /// <summary>XNA 3.1 MultiSampleType, over MonoGame's MultiSampleCount.</summary>
            public MultiSampleType MultiSampleType
            {
                get { return parameters.MultiSampleCount < 2 ? MultiSampleType.None : (MultiSampleType)parameters.MultiSampleCount; }
                set { parameters.MultiSampleCount = value == MultiSampleType.NonMaskable ? 0 : (int)value; }
            }
        }

        extension(GraphicsAdapter adapter)
        {
            /// <summary>
            /// XNA 3.1 format check. The hardware device renders to the colour formats that GL 3
            /// requires to be renderable (Vector2 and the other float formats included), samples
            /// every uncompressed format and the DXT formats, and knows no other device type.
            /// </summary>
            public bool CheckDeviceFormat(DeviceType deviceType, SurfaceFormat adapterFormat, TextureUsage usage,
                                          QueryUsages queryUsages, ResourceType resourceType, SurfaceFormat checkFormat)
            {
                if (deviceType != DeviceType.Hardware)
                    return false;

                        switch (resourceType)
                {
                    case ResourceType.RenderTarget:
                        return IsRenderable(checkFormat);
                    case ResourceType.Texture2D:
                    case ResourceType.TextureCube:
                    case ResourceType.Texture3D:
                    case ResourceType.Texture3DVolume:
                        return !IsCompressed(checkFormat) || IsDxt(checkFormat);
                    default:
                        return false;
                }
            }

            /// <summary>XNA 3.1 multisample check: no multisampling, or up to four samples on a renderable format.</summary>
            public bool CheckDeviceMultiSampleType(DeviceType deviceType, SurfaceFormat surfaceFormat, bool isFullScreen,
                                                   MultiSampleType sampleType)
            {
                if (deviceType != DeviceType.Hardware)
                    return false;
                if (sampleType == MultiSampleType.None || sampleType == MultiSampleType.NonMaskable)
                    return true;
                return IsRenderable(surfaceFormat) && (int)sampleType <= MaxSamplesEveryDevice;
            }

            /// <summary>XNA 3.1 capabilities: any texture size up to MaxTextureSide, square or not.</summary>
            public GraphicsDeviceCapabilities GetCapabilities(DeviceType deviceType)
            {
                return new GraphicsDeviceCapabilities(
                    new GraphicsDeviceCapabilities.TextureCaps(requiresPower2: false, requiresSquareOnly: false),
                    MaxTextureSide, MaxTextureSide);
            }
        }

        static bool IsRenderable(SurfaceFormat format)
        {
            switch (format)
            {
                case SurfaceFormat.Color:
                case SurfaceFormat.ColorSRgb:
                case SurfaceFormat.Bgr565:
                case SurfaceFormat.Bgra5551:
                case SurfaceFormat.Bgra4444:
                case SurfaceFormat.Rgba1010102:
                case SurfaceFormat.Rg32:
                case SurfaceFormat.Rgba64:
                case SurfaceFormat.Single:
                case SurfaceFormat.Vector2:
                case SurfaceFormat.Vector4:
                case SurfaceFormat.HalfSingle:
                case SurfaceFormat.HalfVector2:
                case SurfaceFormat.HalfVector4:
                case SurfaceFormat.HdrBlendable:
                    return true;
                default:
                    return false;
            }
        }

        static bool IsDxt(SurfaceFormat format)
        {
            switch (format)
            {
                case SurfaceFormat.Dxt1:
                case SurfaceFormat.Dxt1a:
                case SurfaceFormat.Dxt3:
                case SurfaceFormat.Dxt5:
                case SurfaceFormat.Dxt1SRgb:
                case SurfaceFormat.Dxt3SRgb:
                case SurfaceFormat.Dxt5SRgb:
                    return true;
                default:
                    return false;
            }
        }

        static bool IsCompressed(SurfaceFormat format)
        {
            if (IsDxt(format))
                return true;
            switch (format)
            {
                case SurfaceFormat.RgbPvrtc2Bpp:
                case SurfaceFormat.RgbPvrtc4Bpp:
                case SurfaceFormat.RgbaPvrtc2Bpp:
                case SurfaceFormat.RgbaPvrtc4Bpp:
                case SurfaceFormat.RgbEtc1:
                case SurfaceFormat.Rgb8Etc2:
                case SurfaceFormat.Srgb8Etc2:
                case SurfaceFormat.Rgb8A1Etc2:
                case SurfaceFormat.Srgb8A1Etc2:
                case SurfaceFormat.Rgba8Etc2:
                case SurfaceFormat.SRgb8A8Etc2:
                case SurfaceFormat.RgbaAtcExplicitAlpha:
                case SurfaceFormat.RgbaAtcInterpolatedAlpha:
                case SurfaceFormat.Astc4X4Rgba:
                case SurfaceFormat.Astc5X5Rgba:
                case SurfaceFormat.Astc6X6Rgba:
                case SurfaceFormat.Astc8X8Rgba:
                case SurfaceFormat.Astc10X10Rgba:
                case SurfaceFormat.Astc12X12Rgba:
                    return true;
                default:
                    return false;
            }
        }
    }
}
