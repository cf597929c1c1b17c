// Replacement for the Mercury particle library (ProjectMercury): the content reader for particle effects.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using ProjectMercury.Emitters;
using ProjectMercury.Modifiers;

namespace ProjectMercury
{
    /// <summary>
    /// Reads a particle effect built by the content pipeline's ParticleEffectWriter: the .xnb
    /// holds the effect's definition text (see Content/Emitters/*.particles), parsed here.
    /// </summary>
    public sealed class ParticleEffectReader : ContentTypeReader<ParticleEffect>
    {
        protected override ParticleEffect Read(ContentReader input, ParticleEffect existingInstance)
        {
            string definition = input.ReadString();
            return ParticleEffectDefinition.Parse(definition, input.AssetName);
        }
    }

    /// <summary>
    /// Parses the XML definition of a particle effect. Every attribute and element must be known:
    /// a misspelt one fails the load rather than being ignored.
    /// </summary>
    public static class ParticleEffectDefinition
    {
        public static ParticleEffect Parse(string xml, string assetName)
        {
            try
            {
                XElement root = XDocument.Parse(xml).Root;
                Expect(root, "ParticleEffect");
                CheckAttributes(root, "name");
                string name = (string)root.Attribute("name") ?? assetName;
                var emitters = root.Elements().Select(ParseEmitter).ToList();
                if (emitters.Count == 0)
                    throw new InvalidDataException("the effect has no emitter");
                return new ParticleEffect(name, emitters);
            }
            catch (Exception e) when (e is FormatException || e is InvalidDataException || e is System.Xml.XmlException || e is ArgumentException)
            {
                throw new ContentLoadException($"Particle effect '{assetName}': {e.Message}", e);
            }
        }

        private static readonly string[] EmitterAttributes =
        {
            "name", "shape", "budget", "quantity", "life", "speed", "size", "rotation", "spin", "opacity",
            "colour", "direction", "spread", "blend", "texture",
            "radius", "ring", "radiate", "width", "height", "frame"
        };

        private static Emitter ParseEmitter(XElement e)
        {
            Expect(e, "Emitter");
            CheckAttributes(e, EmitterAttributes);

            string shape = (string)e.Attribute("shape") ?? "Point";
            Emitter emitter;
            switch (shape)
            {
                case "Point":
                    CheckAbsent(e, shape, "radius", "ring", "radiate", "width", "height", "frame");
                    emitter = new Emitter();
                    break;
                case "Circle":
                    CheckAbsent(e, shape, "width", "height", "frame");
                    emitter = new CircleEmitter
                    {
                        Radius = Float(e, "radius", 0f),
                        Ring = Bool(e, "ring", false),
                        Radiate = Bool(e, "radiate", false)
                    };
                    break;
                case "Rect":
                    CheckAbsent(e, shape, "radius", "ring", "radiate");
                    emitter = new RectEmitter
                    {
                        Width = Float(e, "width", 0f),
                        Height = Float(e, "height", 0f),
                        Frame = Bool(e, "frame", false)
                    };
                    break;
                default:
                    throw new InvalidDataException($"unknown emitter shape '{shape}' (Point, Circle or Rect)");
            }

            emitter.Name = (string)e.Attribute("name") ?? shape;
            emitter.Budget = (int)Float(e, "budget", emitter.Budget);
            if (emitter.Budget <= 0)
                throw new InvalidDataException($"emitter '{emitter.Name}' has no budget");
            emitter.Quantity = RangeOf(e, "quantity", emitter.Quantity);
            emitter.Life = RangeOf(e, "life", emitter.Life);
            emitter.Speed = RangeOf(e, "speed", emitter.Speed);
            emitter.Size = RangeOf(e, "size", emitter.Size);
            emitter.Rotation = Degrees(RangeOf(e, "rotation", new Range(0, 0)));
            emitter.Spin = Degrees(RangeOf(e, "spin", new Range(0, 0)));
            emitter.Opacity = RangeOf(e, "opacity", emitter.Opacity);
            emitter.Spread = MathHelper.ToRadians(Float(e, "spread", 360f));

            string colour = (string)e.Attribute("colour");
            if (colour != null)
            {
                string[] parts = colour.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length < 1 || parts.Length > 2)
                    throw new FormatException($"colour '{colour}' must be one or two #RRGGBB values");
                emitter.ColourA = Colour(parts[0]);
                emitter.ColourB = Colour(parts[parts.Length - 1]);
            }

            string direction = (string)e.Attribute("direction");
            if (direction != null)
            {
                Vector2 d = Vector(direction);
                if (d == Vector2.Zero)
                    throw new FormatException("direction must not be 0 0");
                emitter.Direction = Vector2.Normalize(d);
            }

            string blend = (string)e.Attribute("blend") ?? "Alpha";
            if (!Enum.TryParse(blend, false, out EmitterBlendMode blendMode) || !Enum.IsDefined(blendMode))
                throw new FormatException($"blend '{blend}' must be Alpha or Add");
            emitter.BlendMode = blendMode;

            emitter.ParticleTextureAssetName = (string)e.Attribute("texture")
                ?? throw new InvalidDataException($"emitter '{emitter.Name}' names no texture");

            foreach (XElement m in e.Elements())
                emitter.Modifiers.Add(ParseModifier(m));

            return emitter;
        }

        private static Modifier ParseModifier(XElement m)
        {
            switch (m.Name.LocalName)
            {
                case "Fade":
                    CheckAttributes(m, "from", "to");
                    return new OpacityInterpolator { Initial = Float(m, "from", 1f), Final = Float(m, "to", 0f) };
                case "Grow":
                    CheckAttributes(m, "from", "to");
                    return new ScaleInterpolator { Initial = Float(m, "from", 1f), Final = Float(m, "to", 1f) };
                case "Tint":
                    CheckAttributes(m, "to");
                    return new ColourInterpolator { FinalColour = Colour(Required(m, "to")) };
                case "Gravity":
                    CheckAttributes(m, "x", "y");
                    return new LinearGravityModifier { Gravity = new Vector2(Float(m, "x", 0f), Float(m, "y", 0f)) };
                case "Damping":
                    CheckAttributes(m, "coefficient");
                    return new DampingModifier { Coefficient = Float(m, "coefficient", 0f) };
                default:
                    throw new InvalidDataException($"unknown modifier <{m.Name.LocalName}> (Fade, Grow, Tint, Gravity or Damping)");
            }
        }

        private static void Expect(XElement e, string name)
        {
            if (e.Name.LocalName != name)
                throw new InvalidDataException($"expected <{name}>, found <{e.Name.LocalName}>");
        }

        private static void CheckAttributes(XElement e, params string[] known)
        {
            foreach (XAttribute a in e.Attributes())
                if (Array.IndexOf(known, a.Name.LocalName) < 0)
                    throw new InvalidDataException($"<{e.Name.LocalName}> has unknown attribute '{a.Name.LocalName}'");
        }

        private static void CheckAbsent(XElement e, string shape, params string[] names)
        {
            foreach (string name in names)
                if (e.Attribute(name) != null)
                    throw new InvalidDataException($"a {shape} emitter takes no '{name}'");
        }

        private static string Required(XElement e, string name)
        {
            return (string)e.Attribute(name)
                ?? throw new InvalidDataException($"<{e.Name.LocalName}> needs '{name}'");
        }

        private static float Float(XElement e, string name, float fallback)
        {
            string s = (string)e.Attribute(name);
            return s == null ? fallback : float.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        private static bool Bool(XElement e, string name, bool fallback)
        {
            string s = (string)e.Attribute(name);
            return s == null ? fallback : bool.Parse(s);
        }

        private static Range RangeOf(XElement e, string name, Range fallback)
        {
            string s = (string)e.Attribute(name);
            return s == null ? fallback : Range.Parse(s);
        }

        private static Range Degrees(Range r)
        {
            return new Range(MathHelper.ToRadians(r.Min), MathHelper.ToRadians(r.Max));
        }

        private static Vector2 Vector(string s)
        {
            string[] parts = s.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 2)
                throw new FormatException($"'{s}' is not a vector: give two numbers");
            return new Vector2(float.Parse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture),
                               float.Parse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture));
        }

        private static Vector3 Colour(string s)
        {
            if (s.Length != 7 || s[0] != '#' || !int.TryParse(s.AsSpan(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int rgb))
                throw new FormatException($"colour '{s}' is not #RRGGBB");
            return new Vector3((rgb >> 16) & 0xFF, (rgb >> 8) & 0xFF, rgb & 0xFF) / 255f;
        }
    }
}
