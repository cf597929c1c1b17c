// Builds a video stand-in (Content/Video/*.video) for the Video class in stubs/Xna/Video.cs:
// MonoGame cannot play video on DesktopGL, so only the frame size is kept. The file is one line,
// "<width>x<height>", e.g. "640x480".
using System.IO;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization.Compiler;

namespace ContentPipeline
{
    public class VideoStandInContent
    {
        public int Width;
        public int Height;
    }

    [ContentImporter(".video", DisplayName = "Video - stand-in (frame size only)", DefaultProcessor = "PassThroughProcessor")]
    public class VideoStandInImporter : ContentImporter<VideoStandInContent>
    {
        public override VideoStandInContent Import(string filename, ContentImporterContext context)
        {
            string text = File.ReadAllText(filename).Trim();
            string[] parts = text.Split('x');
            if (parts.Length != 2 || !int.TryParse(parts[0], out int width) || !int.TryParse(parts[1], out int height)
                || width <= 0 || height <= 0)
            {
                throw new InvalidContentException($"Expected '<width>x<height>', found '{text}'.", new ContentIdentity(filename));
            }
            return new VideoStandInContent { Width = width, Height = height };
        }
    }

    [ContentTypeWriter]
    public class VideoStandInWriter : ContentTypeWriter<VideoStandInContent>
    {
        protected override void Write(ContentWriter output, VideoStandInContent value)
        {
            // As a BinaryWriter, so that no overload taking a MonoGame type is considered.
            BinaryWriter writer = output;
            writer.Write(value.Width);
            writer.Write(value.Height);
        }

        public override string GetRuntimeReader(TargetPlatform targetPlatform)
        {
            return "PhysicsDemolition.VideoStandInReader, XnaStubs";
        }

        public override string GetRuntimeType(TargetPlatform targetPlatform)
        {
            return "PhysicsDemolition.Video, XnaStubs";
        }
    }
}
