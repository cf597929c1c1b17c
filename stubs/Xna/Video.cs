// Plain stand-in for XNA's Video and VideoPlayer (MonoGame's throw NotImplementedException on
// DesktopGL). Declared in the game's own namespace, they win over the ones from
// Microsoft.Xna.Framework.Media in the game's files: a video that holds only its frame size, and a
// player that plays nothing and hands out a black frame of that size.
using System;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace PhysicsDemolition
{
    public sealed class Video : IDisposable
    {
        private Texture2D _blankFrame;

        internal Video(GraphicsDevice graphicsDevice, int width, int height)
        {
            Width = width;
            Height = height;
            _blankFrame = new Texture2D(graphicsDevice, width, height);
            var black = new Microsoft.Xna.Framework.Color[width * height];
            Array.Fill(black, Microsoft.Xna.Framework.Color.Black);
            _blankFrame.SetData(black);
        }

        public int Width { get; }
        public int Height { get; }

        internal Texture2D BlankFrame
        {
            get
            {
                ObjectDisposedException.ThrowIf(_blankFrame == null, this);
                return _blankFrame;
            }
        }

        public void Dispose()
        {
            _blankFrame?.Dispose();
            _blankFrame = null;
        }
    }

    public sealed class VideoPlayer
    {
        private Video _video;

        public bool IsLooped { get; set; }
        public bool IsMuted { get; set; }

        public void Play(Video video)
        {
            _video = video ?? throw new ArgumentNullException(nameof(video));
        }

        /// <summary>The current frame: always black, at the video's size.</summary>
        public Texture2D GetTexture()
        {
            if (_video == null)
                throw new InvalidOperationException("GetTexture needs a video: call Play first.");
            return _video.BlankFrame;
        }
    }

    /// <summary>
    /// Reads a video stand-in built by the content pipeline's VideoStandInWriter: its width and
    /// height. The black frame is made on the device of the loading content manager.
    /// </summary>
    public sealed class VideoStandInReader : ContentTypeReader<Video>
    {
        protected override Video Read(ContentReader input, Video existingInstance)
        {
            int width = input.ReadInt32();
            int height = input.ReadInt32();
            var graphics = (IGraphicsDeviceService)input.ContentManager.ServiceProvider.GetService(typeof(IGraphicsDeviceService));
            if (graphics == null || graphics.GraphicsDevice == null)
                throw new ContentLoadException("Loading a video needs an IGraphicsDeviceService with a device.");
            return new Video(graphics.GraphicsDevice, width, height);
        }
    }
}
