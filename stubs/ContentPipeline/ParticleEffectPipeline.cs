// Builds a ProjectMercury particle effect (Content/Emitters/*.particles) for the stand-in
// ProjectMercury library in stubs/ProjectMercury. The .xnb carries the effect's XML definition,
// which the runtime's ParticleEffectReader parses and checks; here it is only checked to be
// well-formed XML with a <ParticleEffect> root.
using System.IO;
using System.Xml;
using System.Xml.Linq;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization.Compiler;

namespace ContentPipeline
{
    public class ParticleEffectDefinitionContent
    {
        public string Xml;
    }

    [ContentImporter(".particles", DisplayName = "Particle Effect - ProjectMercury stand-in", DefaultProcessor = "PassThroughProcessor")]
    public class ParticleEffectImporter : ContentImporter<ParticleEffectDefinitionContent>
    {
        public override ParticleEffectDefinitionContent Import(string filename, ContentImporterContext context)
        {
            string xml = File.ReadAllText(filename);
            XElement root;
            try
            {
                root = XDocument.Parse(xml).Root;
            }
            catch (XmlException e)
            {
                throw new InvalidContentException("Not well-formed XML: " + e.Message, new ContentIdentity(filename), e);
            }
            if (root.Name.LocalName != "ParticleEffect")
                throw new InvalidContentException("The root element must be <ParticleEffect>.", new ContentIdentity(filename));
            return new ParticleEffectDefinitionContent { Xml = xml };
        }
    }

    [ContentTypeWriter]
    public class ParticleEffectWriter : ContentTypeWriter<ParticleEffectDefinitionContent>
    {
        protected override void Write(ContentWriter output, ParticleEffectDefinitionContent value)
        {
            // As a BinaryWriter, so that no overload taking a MonoGame type is considered.
            ((BinaryWriter)output).Write(value.Xml);
        }

        public override string GetRuntimeReader(TargetPlatform targetPlatform)
        {
            return "ProjectMercury.ParticleEffectReader, ProjectMercury";
        }

        public override string GetRuntimeType(TargetPlatform targetPlatform)
        {
            return "ProjectMercury.ParticleEffect, ProjectMercury";
        }
    }
}
