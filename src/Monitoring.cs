/*
 * Draws a debug overlay with the frame rate, managed memory, a version label and the average
 * milliseconds per frame, optionally over a safe-area texture. Draw counts each frame, and Update
 * turns the count into the shown figures once more than a second has built up, so the numbers
 * change about once a second. The component registers itself as a game service and loads its font
 * and texture through its own content manager.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;
namespace PhysicsDemolition
{
    /// <summary>
    /// This is a game component that implements IUpdateable.
    /// </summary>
    public class Monitoring : DrawableGameComponent
    {
        private bool _displaySafeAreaAlso;
        private ContentManager _content;
        private SpriteBatch _spriteBatch;
        private SpriteFont _spriteFont;
        private Texture2D safeAreaOverlayTexture;
        private int frameRate, frameCounter, averageMilliSecondsPerFrame, memUsed;

        public bool DisplaySafeAreaAlso
        {
            get { return _displaySafeAreaAlso; }
            set { _displaySafeAreaAlso = value; }
        }

        private TimeSpan elapsedTime = TimeSpan.Zero;

        public Monitoring(Game game)
            : base(game)
        {
            _content = new ContentManager(game.Services);
            // Registering by type lets other code fetch this overlay from game.Services. A second
            // Monitoring on the same game would fail here, because the type is already registered.
            game.Services.AddService(typeof(Monitoring), this);
        }

        protected override void LoadContent()
        {
            _spriteBatch = new SpriteBatch(GraphicsDevice);
            // The paths include the Content folder because this manager is created without a root
            // directory.
            _spriteFont = _content.Load<SpriteFont>("Content/Fonts/monitorFont");
            safeAreaOverlayTexture = _content.Load<Texture2D>("Content/Textures/System/safe_area");
        }

        protected override void UnloadContent()
        {
            // Unloading only this manager's content leaves assets loaded through the game's own
            // manager in place.
            _content.Unload();
            base.UnloadContent();
        }

        public override void Update(GameTime gameTime)
        {
            elapsedTime += gameTime.ElapsedGameTime;
            if (elapsedTime > TimeSpan.FromSeconds(1))
            {
                if (frameCounter > 0)
                {
                    // This is integer milliseconds divided by frames counted, so 1016 ms over 60
                    // frames gives 16.
                    averageMilliSecondsPerFrame = (int)elapsedTime.TotalMilliseconds / frameCounter;
                }
                else
                {
                    averageMilliSecondsPerFrame = 0;
                }

                // Subtracting one second rather than zeroing keeps the overshoot, so 1016 ms
                // leaves 16 ms toward the next window.
                elapsedTime -= TimeSpan.FromSeconds(1);

                frameRate = frameCounter;
                frameCounter = 0;
            
                // Managed heap size in kilobytes, read without forcing a collection.
                memUsed = (int)(GC.GetTotalMemory(false) / 1024);
            }
        }

        public override void Draw(GameTime gameTime)
        {
            frameCounter++;
            string fps = string.Format("fps: {0}", frameRate);
            string mem = string.Format("mem: {0}", memUsed);
            string ver = string.Format("ver: {0}", Dashboard.Version);
            string ms = string.Format("ms:  {0}", averageMilliSecondsPerFrame);

            _spriteBatch.Begin();

            if (_displaySafeAreaAlso)
            {
                Rectangle screenRectangle = new Rectangle(0, 0, Game1.ScreenX, Game1.ScreenY);
                Color overlayColor = Color.White;
                // An alpha of 100 out of 255 lets the game show through the safe-area image, which
                // is stretched over the whole screen.
                overlayColor.A = 100;
                _spriteBatch.Draw(safeAreaOverlayTexture, screenRectangle, overlayColor);
            }

            // The four lines sit in a fixed column, 30 pixels apart, in black.
            _spriteBatch.DrawString(_spriteFont, fps, new Vector2(1140, 43), Color.Black);
            _spriteBatch.DrawString(_spriteFont, mem, new Vector2(1140, 73), Color.Black);
            _spriteBatch.DrawString(_spriteFont, ver, new Vector2(1140, 103), Color.Black);
            _spriteBatch.DrawString(_spriteFont, ms, new Vector2(1140, 133), Color.Black);
            
            _spriteBatch.End();
        }
    }
}
