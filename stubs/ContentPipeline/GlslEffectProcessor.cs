// A replacement for MonoGame's HLSL effect compiler, which cannot run on Linux: builds an effect
// written as GLSL pixel shaders into MonoGame's DesktopGL effect format (MGFX), which the standard
// EffectReader loads with Content.Load<Effect>. The passes have no vertex shader, so the sprite
// batch's own vertex shader runs with them, as for the pixel-shader effects of XNA's samples.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Processors;

namespace ContentPipeline
{
    /// <summary>
    /// An effect as read from its XML file. Each parameter is "float Name", "vec2 Name",
    /// "float Name[N]", "vec2 Name[N]" or "sampler2D Name"; samplers take texture slots in the
    /// order they are listed (the first is the sprite texture). Each technique has one pass whose
    /// pixel shader is the GLSL main function; the processor declares the parameters before it,
    /// each value parameter as a vec4 (or vec4 array) uniform of the parameter's name, so the
    /// GLSL reads Name.x or Name[i].xy.
    /// </summary>
    public class GlslEffectDescription
    {
        public List<string> Parameters = new List<string>();
        public List<GlslTechnique> Techniques = new List<GlslTechnique>();
    }

    public class GlslTechnique
    {
        public string Name;
        public string PixelShader;
    }

    [ContentProcessor(DisplayName = "GLSL Effect")]
    public class GlslEffectProcessor : ContentProcessor<GlslEffectDescription, CompiledEffectContent>
    {
        // MonoGame's effect format: "MGFX", version 11, profile 0 (OpenGL).
        const int Signature = 0x5846474D;
        const byte FormatVersion = 11;

        // MonoGame's EffectParameterClass, EffectParameterType and SamplerType values.
        const byte ClassScalar = 0;
        const byte ClassVector = 1;
        const byte ClassObject = 3;
        const byte TypeSingle = 3;
        const byte TypeTexture2D = 7;
        const byte SamplerType2D = 0;

        class Parameter
        {
            public string Type;
            public string Name;
            public int Count;
        }

        public override CompiledEffectContent Process(GlslEffectDescription input, ContentProcessorContext context)
        {
            List<Parameter> parameters = new List<Parameter>();
            foreach (string line in input.Parameters)
            {
                string[] parts = line.Trim().Split(' ', '[', ']');
                parameters.Add(new Parameter
                {
                    Type = parts[0],
                    Name = parts[1],
                    Count = parts.Length > 2 ? int.Parse(parts[2]) : 0
                });
            }

            // What every pixel shader starts with: the varyings of MonoGame's sprite vertex
            // shader, then one uniform for each parameter.
            StringBuilder header = new StringBuilder();
            header.Append("#ifdef GL_ES\nprecision mediump float;\nprecision mediump int;\n#endif\n");
            header.Append("varying vec4 vFrontColor;\nvarying vec4 vTexCoord0;\n");
            foreach (Parameter p in parameters)
            {
                if (p.Type == "sampler2D")
                    header.Append("uniform sampler2D " + p.Name + ";\n");
                else
                    header.Append("uniform vec4 " + p.Name + (p.Count > 0 ? "[" + p.Count + "]" : "") + ";\n");
            }

            MemoryStream body = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(body);

            // One constant buffer for each value parameter, named as its uniform, each element in
            // its own 16-byte register.
            List<int> constantBuffers = new List<int>();
            for (int i = 0; i < parameters.Count; i++)
            {
                if (parameters[i].Type != "sampler2D")
                    constantBuffers.Add(i);
            }
            writer.Write(constantBuffers.Count);
            foreach (int i in constantBuffers)
            {
                writer.Write(parameters[i].Name);
                writer.Write((short)(16 * Math.Max(1, parameters[i].Count)));
                writer.Write(1);
                writer.Write(i);
                writer.Write((ushort)0);
            }

            // The pixel shaders, one for each technique.
            writer.Write(input.Techniques.Count);
            foreach (GlslTechnique technique in input.Techniques)
            {
                writer.Write(false);
                writer.Write(context.OutputFilename);
                writer.Write(technique.Name);
                byte[] glsl = Encoding.ASCII.GetBytes(header + technique.PixelShader);
                writer.Write(glsl.Length);
                writer.Write(glsl);

                List<int> samplers = parameters.FindAll(p => p.Type == "sampler2D").ConvertAll(p => parameters.IndexOf(p));
                writer.Write((byte)samplers.Count);
                for (int slot = 0; slot < samplers.Count; slot++)
                {
                    writer.Write(SamplerType2D);
                    writer.Write((byte)slot);
                    writer.Write((byte)slot);
                    writer.Write(false);
                    writer.Write(parameters[samplers[slot]].Name);
                    writer.Write((byte)samplers[slot]);
                }
                writer.Write((byte)constantBuffers.Count);
                for (int i = 0; i < constantBuffers.Count; i++)
                    writer.Write((byte)i);
                writer.Write((byte)0);
            }

            writer.Write(parameters.Count);
            foreach (Parameter p in parameters)
            {
                if (p.Type == "sampler2D")
                {
                    WriteParameter(writer, ClassObject, TypeTexture2D, p.Name, 0, 0);
                    writer.Write(0);
                    writer.Write(0);
                    continue;
                }
                byte parameterClass = p.Type == "float" ? ClassScalar : ClassVector;
                byte columns = (byte)(p.Type == "float" ? 1 : int.Parse(p.Type.Substring(3)));
                WriteParameter(writer, parameterClass, TypeSingle, p.Name, 1, columns);
                writer.Write(p.Count);
                for (int i = 0; i < p.Count; i++)
                {
                    WriteParameter(writer, parameterClass, TypeSingle, "", 1, columns);
                    writer.Write(0);
                    writer.Write(0);
                    for (int c = 0; c < columns; c++)
                        writer.Write(0f);
                }
                writer.Write(0);
                if (p.Count == 0)
                {
                    for (int c = 0; c < columns; c++)
                        writer.Write(0f);
                }
            }

            writer.Write(input.Techniques.Count);
            for (int t = 0; t < input.Techniques.Count; t++)
            {
                writer.Write(input.Techniques[t].Name);
                writer.Write(0);
                writer.Write(1);
                writer.Write("P0");
                writer.Write(0);
                writer.Write(-1);
                writer.Write(t);
                writer.Write(false);
                writer.Write(false);
                writer.Write(false);
            }
            writer.Write(Signature);
            writer.Flush();

            byte[] bodyBytes = body.ToArray();
            MemoryStream effect = new MemoryStream();
            BinaryWriter effectWriter = new BinaryWriter(effect);
            effectWriter.Write(Signature);
            effectWriter.Write(FormatVersion);
            effectWriter.Write((byte)0);
            // The device caches effects by this key, so it must differ between effects.
            effectWriter.Write(Hash(bodyBytes));
            effectWriter.Write(bodyBytes);
            effectWriter.Flush();
            return new CompiledEffectContent(effect.ToArray());
        }

        /// <summary>A parameter up to its elements: class, type, name, no semantic or annotations, size.</summary>
        static void WriteParameter(BinaryWriter writer, byte parameterClass, byte type, string name, byte rows, byte columns)
        {
            writer.Write(parameterClass);
            writer.Write(type);
            writer.Write(name);
            writer.Write("");
            writer.Write(0);
            writer.Write(rows);
            writer.Write(columns);
        }

        /// <summary>FNV-1a over the effect's bytes.</summary>
        static int Hash(byte[] data)
        {
            uint hash = 2166136261;
            foreach (byte b in data)
                hash = (hash ^ b) * 16777619;
            return (int)hash;
        }
    }
}
