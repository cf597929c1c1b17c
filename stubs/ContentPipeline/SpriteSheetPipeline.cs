// Builds the game's sprite sheet (Content/SpriteSheet.spritesheet) for the stand-in
// SpriteSheetRuntime library in stubs/SpriteSheetRuntime: every image the definition lists is
// painted as simple placeholder art at build time and packed into one atlas texture, and each
// name, aliases too, gets its rectangle in the atlas. This project does not reference MonoGame's
// runtime types, so the atlas is written as raw RGBA bytes and the runtime reader makes the
// texture.
//
// The definition has one entry a line (a line starting with '#' is a comment):
//   image <name> <width>x<height> <art> [key=value ...]
//   alias <name> <name of an image>
// Arts: background shape=S | face shape=S edge=C [fill=C] mouth=M [eyes=painted] [rivets=true]
//       | eyes shape=S look=L | bar fill=C edge=C
// S: square, circle or triangle; C: #RRGGBB; M: flat, smile, grin, o, wavy or scream;
// L: NN, NE, EE, SE, SS, SW, WW, NW or Blink.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Numerics;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization.Compiler;

namespace ContentPipeline
{
    /// <summary>
    /// Turns a line-based definition into a packed atlas. The importer parses each line into a
    /// SpriteSheetDefinition and throws InvalidContentException, with the line number, on any
    /// malformed line. The processor places every image on shelves, tallest first, before any pixel
    /// is painted. It then paints each image with SpriteArt.Paint and copies its pixels into the
    /// rectangle already reserved for it. Aliases are resolved only after all images are placed,
    /// and an alias may not name another alias. The writer emits the atlas size, the RGBA bytes and
    /// the name-rectangle pairs in ordinal name order.
    /// </summary>
    public class SpriteSheetImage
    {
        public string Name;
        public int Width;
        public int Height;
        public string Art;
        public Dictionary<string, string> Settings = new Dictionary<string, string>();
    }

    public class SpriteSheetDefinition
    {
        public List<SpriteSheetImage> Images = new List<SpriteSheetImage>();
        public List<KeyValuePair<string, string>> Aliases = new List<KeyValuePair<string, string>>();
    }

    public struct SpriteRectangle
    {
        public int X, Y, Width, Height;
    }

    public class SpriteSheetContent
    {
        public int Width;
        public int Height;
        /// <summary>Width * Height pixels, row by row, 4 bytes each: red, green, blue, alpha.</summary>
        public byte[] Rgba;
        public List<KeyValuePair<string, SpriteRectangle>> Rectangles = new List<KeyValuePair<string, SpriteRectangle>>();
    }

    [ContentImporter(".spritesheet", DisplayName = "Sprite Sheet - SpriteSheetRuntime stand-in", DefaultProcessor = "SpriteSheetProcessor")]
    public class SpriteSheetImporter : ContentImporter<SpriteSheetDefinition>
    {
        public override SpriteSheetDefinition Import(string filename, ContentImporterContext context)
        {
            var definition = new SpriteSheetDefinition();
            string[] lines = File.ReadAllLines(filename);
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i];
                string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0 || words[0].StartsWith('#'))
                    continue;

                var where = new ContentIdentity(filename, null, (i + 1).ToString(CultureInfo.InvariantCulture));
                if (words[0] == "alias" && words.Length == 3)
                {
                    definition.Aliases.Add(new KeyValuePair<string, string>(words[1], words[2]));
                }
                else if (words[0] == "image" && words.Length >= 4)
                {
                    var image = new SpriteSheetImage { Name = words[1], Art = words[3] };
                    string[] size = words[2].Split('x');
                    if (size.Length != 2 || !int.TryParse(size[0], out image.Width) || !int.TryParse(size[1], out image.Height)
                        || image.Width <= 0 || image.Height <= 0)
                        throw new InvalidContentException($"'{words[2]}' is not a size such as 128x128.", where);
                    foreach (string setting in words.Skip(4))
                    {
                        int eq = setting.IndexOf('=');
                        if (eq <= 0)
                            throw new InvalidContentException($"'{setting}' is not key=value.", where);
                        if (!image.Settings.TryAdd(setting.Substring(0, eq), setting.Substring(eq + 1)))
                            throw new InvalidContentException($"'{setting.Substring(0, eq)}' is given twice.", where);
                    }
                    definition.Images.Add(image);
                }
                else
                {
                    throw new InvalidContentException($"Expected 'image <name> <size> <art> ...' or 'alias <name> <image>', found '{line.Trim()}'.", where);
                }
            }
            return definition;
        }
    }

    [ContentProcessor(DisplayName = "Sprite Sheet - paints and packs placeholder art")]
    public class SpriteSheetProcessor : ContentProcessor<SpriteSheetDefinition, SpriteSheetContent>
    {
        // Transparent pixels kept between images, so filtering at a scale of a half or more
        // does not bleed one image into the next.
        const int Padding = 2;
        const int MaxAtlasSize = 2048;

        public override SpriteSheetContent Process(SpriteSheetDefinition input, ContentProcessorContext context)
        {
            var rectangles = new Dictionary<string, SpriteRectangle>(StringComparer.Ordinal);

            // Shelf packing: tallest first, left to right, a new shelf when the row is full.
            int x = 0, y = 0, shelfHeight = 0, atlasWidth = 0;
            foreach (SpriteSheetImage image in input.Images.OrderByDescending(i => i.Height).ThenByDescending(i => i.Width))
            {
                if (x > 0 && x + image.Width > MaxAtlasSize)
                {
                    x = 0;
                    y += shelfHeight + Padding;
                    shelfHeight = 0;
                }
                if (!rectangles.TryAdd(image.Name, new SpriteRectangle { X = x, Y = y, Width = image.Width, Height = image.Height }))
                    throw new InvalidContentException($"Image '{image.Name}' is defined twice.");
                x += image.Width + Padding;
                atlasWidth = Math.Max(atlasWidth, x - Padding);
                shelfHeight = Math.Max(shelfHeight, image.Height);
            }
            int atlasHeight = y + shelfHeight;
            if (atlasWidth > MaxAtlasSize || atlasHeight > MaxAtlasSize)
                throw new InvalidContentException($"The images need {atlasWidth}x{atlasHeight}, more than {MaxAtlasSize}x{MaxAtlasSize}.");

            var content = new SpriteSheetContent { Width = Math.Max(atlasWidth, 1), Height = Math.Max(atlasHeight, 1) };
            content.Rgba = new byte[content.Width * content.Height * 4];
            foreach (SpriteSheetImage image in input.Images)
            {
                Rgba[] pixels;
                try
                {
                    pixels = SpriteArt.Paint(image);
                }
                catch (FormatException e)
                {
                    throw new InvalidContentException($"Image '{image.Name}': {e.Message}", e);
                }
                SpriteRectangle r = rectangles[image.Name];
                for (int py = 0; py < r.Height; py++)
                    for (int px = 0; px < r.Width; px++)
                    {
                        Rgba c = pixels[py * r.Width + px];
                        int at = ((r.Y + py) * content.Width + r.X + px) * 4;
                        content.Rgba[at] = c.R;
                        content.Rgba[at + 1] = c.G;
                        content.Rgba[at + 2] = c.B;
                        content.Rgba[at + 3] = c.A;
                    }
            }

            foreach (var alias in input.Aliases)
            {
                if (!rectangles.TryGetValue(alias.Value, out SpriteRectangle r) || input.Aliases.Any(a => a.Key == alias.Value))
                    throw new InvalidContentException($"Alias '{alias.Key}' names '{alias.Value}', which is no image.");
                if (!rectangles.TryAdd(alias.Key, r))
                    throw new InvalidContentException($"Alias '{alias.Key}' is defined twice.");
            }

            content.Rectangles.AddRange(rectangles.OrderBy(p => p.Key, StringComparer.Ordinal));
            return content;
        }
    }

    [ContentTypeWriter]
    public class SpriteSheetWriter : ContentTypeWriter<SpriteSheetContent>
    {
        protected override void Write(ContentWriter output, SpriteSheetContent value)
        {
            // As a BinaryWriter, so that no overload taking a MonoGame type is considered.
            BinaryWriter writer = output;
            writer.Write(value.Width);
            writer.Write(value.Height);
            writer.Write(value.Rgba);
            writer.Write(value.Rectangles.Count);
            foreach (var pair in value.Rectangles)
            {
                writer.Write(pair.Key);
                writer.Write(pair.Value.X);
                writer.Write(pair.Value.Y);
                writer.Write(pair.Value.Width);
                writer.Write(pair.Value.Height);
            }
        }

        public override string GetRuntimeReader(TargetPlatform targetPlatform)
        {
            return "SpriteSheetRuntime.SpriteSheetReader, SpriteSheetRuntime";
        }

        public override string GetRuntimeType(TargetPlatform targetPlatform)
        {
            return "SpriteSheetRuntime.SpriteSheet, SpriteSheetRuntime";
        }
    }

    /// <summary>
    /// Paints one placeholder image with hard edges (every pixel is opaque or fully transparent,
    /// so it looks the same under premultiplied and straight alpha blending). Shapes are laid out
    /// on a 128 by 128 grid and stretched to the image's size.
    /// </summary>
    internal struct Rgba
    {
        public byte R, G, B, A;

        public Rgba(int r, int g, int b)
        {
            R = (byte)r;
            G = (byte)g;
            B = (byte)b;
            A = 255;
        }

        public static readonly Rgba White = new Rgba(255, 255, 255);

        public Rgba Scaled(float factor)
        {
            return new Rgba((int)(R * factor), (int)(G * factor), (int)(B * factor));
        }
    }

    internal static class SpriteArt
    {
        static readonly Rgba Ink = new Rgba(0x20, 0x20, 0x20);
        static readonly Rgba MouthColour = new Rgba(0x2A, 0x10, 0x10);
        static readonly Rgba Tongue = new Rgba(0xC0, 0x40, 0x50);

        // Where a block's face features sit, in the 128 grid. The eyes art is for the Eyes class,
        // which draws it over the block with its origin moved by the offsets in Eyes.Load
        // ((-24,-34) rectangle, (-15,-25) circle, (-15,-10) pyramid) added to the image centre,
        // so the image shows that far right and down of the block's image: the eyes are painted
        // that far up and left of where they should be seen.
        sealed class Layout
        {
            public Func<Vector2, float> Body;
            public Vector2 Eyes;
            public float EyeSpacing;
            public float EyeRadius;
            public Vector2 EyesShift;
            public Vector2 Mouth;
            public float MouthScale;
            public Vector2[] Rivets;
        }

        static Layout LayoutOf(string shape)
        {
            switch (shape)
            {
                case "square":
                    return new Layout
                    {
                        Body = p => RoundBox(p, new Vector2(64, 64), new Vector2(62, 62), 14),
                        Eyes = new Vector2(64, 48), EyeSpacing = 20, EyeRadius = 11, EyesShift = new Vector2(24, 34),
                        Mouth = new Vector2(64, 88), MouthScale = 1f,
                        Rivets = new[] { new Vector2(16, 16), new Vector2(112, 16), new Vector2(16, 112), new Vector2(112, 112) }
                    };
                case "circle":
                    return new Layout
                    {
                        Body = p => Circle(p, new Vector2(64, 64), 62),
                        Eyes = new Vector2(64, 50), EyeSpacing = 18, EyeRadius = 10, EyesShift = new Vector2(15, 25),
                        Mouth = new Vector2(64, 88), MouthScale = 0.9f,
                        Rivets = new[] { new Vector2(64, 14), new Vector2(114, 64), new Vector2(64, 114), new Vector2(14, 64) }
                    };
                case "triangle":
                    return new Layout
                    {
                        Body = p => Triangle(p, new Vector2(64, 2), new Vector2(126, 126), new Vector2(2, 126)),
                        Eyes = new Vector2(64, 82), EyeSpacing = 13, EyeRadius = 8, EyesShift = new Vector2(15, 10),
                        Mouth = new Vector2(64, 108), MouthScale = 0.6f,
                        Rivets = new[] { new Vector2(64, 30), new Vector2(110, 118), new Vector2(18, 118) }
                    };
                default:
                    throw new FormatException($"unknown shape '{shape}' (square, circle or triangle)");
            }
        }

        static readonly Dictionary<string, Vector2> Looks = new Dictionary<string, Vector2>
        {
            ["NN"] = new Vector2(0, -1), ["NE"] = Vector2.Normalize(new Vector2(1, -1)),
            ["EE"] = new Vector2(1, 0), ["SE"] = Vector2.Normalize(new Vector2(1, 1)),
            ["SS"] = new Vector2(0, 1), ["SW"] = Vector2.Normalize(new Vector2(-1, 1)),
            ["WW"] = new Vector2(-1, 0), ["NW"] = Vector2.Normalize(new Vector2(-1, -1)),
        };

        sealed class Canvas
        {
            public readonly int Width, Height;
            public readonly Rgba[] Pixels;
            readonly float _sx, _sy;

            public Canvas(int width, int height)
            {
                Width = width;
                Height = height;
                Pixels = new Rgba[width * height];
                _sx = width / 128f;
                _sy = height / 128f;
            }

            /// <summary>Sets every pixel whose centre, in the 128 grid, the distance function puts inside.</summary>
            public void Fill(Func<Vector2, float> distance, Rgba colour)
            {
                for (int y = 0; y < Height; y++)
                    for (int x = 0; x < Width; x++)
                        if (distance(new Vector2((x + 0.5f) / _sx, (y + 0.5f) / _sy)) <= 0)
                            Pixels[y * Width + x] = colour;
            }
        }

        sealed class Settings
        {
            readonly SpriteSheetImage _image;
            readonly HashSet<string> _used = new HashSet<string>();

            public Settings(SpriteSheetImage image) { _image = image; }

            public string Get(string key, string fallback = null)
            {
                _used.Add(key);
                if (_image.Settings.TryGetValue(key, out string value))
                    return value;
                return fallback ?? throw new FormatException($"the {_image.Art} art needs '{key}='");
            }

            public Rgba? Colour(string key, bool required)
            {
                string value = Get(key, required ? null : "");
                return value.Length == 0 ? (Rgba?)null : ParseColour(value);
            }

            public void CheckAllUsed()
            {
                foreach (string key in _image.Settings.Keys)
                    if (!_used.Contains(key))
                        throw new FormatException($"the {_image.Art} art takes no '{key}='");
            }
        }

        public static Rgba[] Paint(SpriteSheetImage image)
        {
            var canvas = new Canvas(image.Width, image.Height);
            var settings = new Settings(image);
            switch (image.Art)
            {
                case "background":
                    canvas.Fill(LayoutOf(settings.Get("shape")).Body, Rgba.White);
                    break;
                case "face":
                    PaintFace(canvas, settings);
                    break;
                case "eyes":
                {
                    Layout layout = LayoutOf(settings.Get("shape"));
                    PaintEyes(canvas, layout, layout.Eyes - layout.EyesShift, settings.Get("look"));
                    break;
                }
                case "bar":
                    PaintBar(canvas, settings.Colour("fill", true).Value, settings.Colour("edge", true).Value);
                    break;
                default:
                    throw new FormatException($"unknown art '{image.Art}' (background, face, eyes or bar)");
            }
            settings.CheckAllUsed();
            return canvas.Pixels;
        }

        static void PaintFace(Canvas canvas, Settings settings)
        {
            Layout layout = LayoutOf(settings.Get("shape"));
            Rgba edge = settings.Colour("edge", true).Value;
            Rgba? fill = settings.Colour("fill", false);
            string eyes = settings.Get("eyes", "none");
            bool rivets = bool.Parse(settings.Get("rivets", "false"));
            string mouth = settings.Get("mouth");

            if (fill.HasValue)
                canvas.Fill(layout.Body, fill.Value);
            canvas.Fill(p => Math.Max(layout.Body(p), -5 - layout.Body(p)), edge);
            if (rivets)
                foreach (Vector2 r in layout.Rivets)
                    canvas.Fill(p => Circle(p, r, 4), edge);
            if (eyes == "painted")
                PaintEyes(canvas, layout, layout.Eyes, "ahead");
            else if (eyes != "none")
                throw new FormatException($"eyes='{eyes}' must be painted or none");
            PaintMouth(canvas, layout.Mouth, layout.MouthScale, mouth);
        }

        static void PaintEyes(Canvas canvas, Layout layout, Vector2 centre, string look)
        {
            float r = layout.EyeRadius;
            Vector2 gaze = Vector2.Zero;
            if (look != "ahead" && look != "Blink" && !Looks.TryGetValue(look, out gaze))
                throw new FormatException($"unknown look '{look}' (NN, NE, EE, SE, SS, SW, WW, NW or Blink)");

            foreach (float side in new[] { -1f, 1f })
            {
                Vector2 c = centre + new Vector2(side * layout.EyeSpacing, 0);
                if (look == "Blink")
                {
                    canvas.Fill(p => Segment(p, c - new Vector2(r, 0), c + new Vector2(r, 0)) - 2f, Ink);
                    continue;
                }
                canvas.Fill(p => Circle(p, c, r + 2), Ink);
                canvas.Fill(p => Circle(p, c, r), Rgba.White);
                canvas.Fill(p => Circle(p, c + gaze * r * 0.45f, r * 0.5f), Ink);
            }
        }

        static void PaintMouth(Canvas canvas, Vector2 m, float k, string mouth)
        {
            switch (mouth)
            {
                case "flat":
                    canvas.Fill(p => Segment(p, m - new Vector2(14 * k, 0), m + new Vector2(14 * k, 0)) - 2.5f * k, MouthColour);
                    break;
                case "smile":
                {
                    Vector2 c = m - new Vector2(0, 8 * k);
                    canvas.Fill(p => Math.Max(Math.Abs(Vector2.Distance(p, c) - 14 * k) - 2.5f * k, c.Y + 4 * k - p.Y), MouthColour);
                    break;
                }
                case "grin":
                {
                    Vector2 c = m - new Vector2(0, 5 * k);
                    canvas.Fill(p => Math.Max(Circle(p, c, 15 * k), c.Y - p.Y), MouthColour);
                    canvas.Fill(p => Math.Max(Math.Max(Circle(p, c, 15 * k), c.Y - p.Y), Circle(p, c + new Vector2(0, 13 * k), 7 * k)), Tongue);
                    break;
                }
                case "o":
                    canvas.Fill(p => Ellipse(p, m, 6 * k, 8 * k), MouthColour);
                    break;
                case "scream":
                    canvas.Fill(p => Ellipse(p, m, 10 * k, 15 * k), MouthColour);
                    canvas.Fill(p => Math.Max(Ellipse(p, m, 10 * k, 15 * k), Circle(p, m + new Vector2(0, 13 * k), 8 * k)), Tongue);
                    break;
                case "wavy":
                    canvas.Fill(p => Math.Max(Math.Abs(p.Y - m.Y - 3 * k * (float)Math.Sin((p.X - m.X) * 0.35f / k)) - 2 * k,
                                              Math.Abs(p.X - m.X) - 15 * k), MouthColour);
                    break;
                default:
                    throw new FormatException($"unknown mouth '{mouth}' (flat, smile, grin, o, wavy or scream)");
            }
        }

        static void PaintBar(Canvas canvas, Rgba fill, Rgba edge)
        {
            // Bars keep their edge and grain a fixed number of pixels thick whatever their length.
            var grain = fill.Scaled(0.85f);
            for (int y = 0; y < canvas.Height; y++)
                for (int x = 0; x < canvas.Width; x++)
                {
                    bool border = x < 2 || y < 2 || x >= canvas.Width - 2 || y >= canvas.Height - 2;
                    bool line = y == canvas.Height / 3 || y == 2 * canvas.Height / 3 && x % 23 < 17;
                    canvas.Pixels[y * canvas.Width + x] = border ? edge : line ? grain : fill;
                }
        }

        static Rgba ParseColour(string s)
        {
            if (s.Length != 7 || s[0] != '#' || !int.TryParse(s.AsSpan(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int rgb))
                throw new FormatException($"colour '{s}' is not #RRGGBB");
            return new Rgba((rgb >> 16) & 0xFF, (rgb >> 8) & 0xFF, rgb & 0xFF);
        }

        // Signed distances: negative inside, zero on the edge.
        static float Circle(Vector2 p, Vector2 c, float r) => Vector2.Distance(p, c) - r;

        static float Ellipse(Vector2 p, Vector2 c, float rx, float ry)
        {
            Vector2 q = (p - c) / new Vector2(rx, ry);
            return (q.Length() - 1) * Math.Min(rx, ry);
        }

        static float RoundBox(Vector2 p, Vector2 c, Vector2 half, float radius)
        {
            Vector2 q = new Vector2(Math.Abs(p.X - c.X), Math.Abs(p.Y - c.Y)) - half + new Vector2(radius);
            return Vector2.Max(q, Vector2.Zero).Length() + Math.Min(Math.Max(q.X, q.Y), 0) - radius;
        }

        // Exact inside a convex, clockwise triangle (in screen axes), and near enough outside.
        static float Triangle(Vector2 p, Vector2 a, Vector2 b, Vector2 c)
        {
            return Math.Max(Edge(p, a, b), Math.Max(Edge(p, b, c), Edge(p, c, a)));
        }

        static float Edge(Vector2 p, Vector2 from, Vector2 to)
        {
            Vector2 d = Vector2.Normalize(to - from);
            Vector2 outward = new Vector2(d.Y, -d.X);
            return Vector2.Dot(p - from, outward);
        }

        static float Segment(Vector2 p, Vector2 a, Vector2 b)
        {
            Vector2 ab = b - a;
            float t = Math.Clamp(Vector2.Dot(p - a, ab) / ab.LengthSquared(), 0, 1);
            return Vector2.Distance(p, a + ab * t);
        }
    }
}
