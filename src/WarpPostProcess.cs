/*
 * Warps a full-screen texture around expanding ripple bubbles placed at world positions. Each
 * Update eases every bubble's width toward a fixed diameter, drains its strength until it drops
 * below zero and the bubble is removed, and maps its world centre to 0-to-1 screen coordinates
 * through the camera matrix. Each Draw first rebuilds a displacement render target by running the
 * shader's WarpBuffer technique once per bubble, each pass reading the previous result. It then
 * draws the source texture through the WarpRender technique using that map. LoadContent must run
 * before Update or Draw, and the effect stays inactive unless the render target could be made in
 * the Vector2 format.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Input;

namespace PhysicsDemolition
{
    /// <summary>
    /// WarpPostProcess class
    /// </summary>
    public class WarpPostProcess
    {
        // related to XNA rendering

        private SpriteBatch _spriteBatch;
        /// <summary>
        /// A private content manager, so that UnloadContent releases only what this class loaded
        /// through it.
        /// </summary>
        private ContentManager _contentManager;
        private Effect _warpEffect;
        /// <summary>
        /// Off-screen buffer that collects the displacement from all bubbles; it is cleared and
        /// rebuilt on every Draw.
        /// </summary>
        private RenderTarget2D _displacementBufferRenderTarget;
        /// <summary>
        /// The other target of the pair: each bubble pass reads one and draws into the other.
        /// </summary>
        private RenderTarget2D _displacementBackBufferRenderTarget;
        private Rectangle _fullScreenRectangle;
        /// <summary>
        /// Latest camera transform passed to Update, used to turn bubble world positions into
        /// screen pixels.
        /// </summary>
        private Matrix _cameraMatrix;

        // this is the main texture we are going to warp
        private Texture2D _textureSourceToWarp;
        /// <summary>
        /// Snapshot of the displacement buffer; after each bubble pass it is re-read so the next
        /// pass builds on the bubbles already drawn.
        /// </summary>
        private Texture2D _warpDisplacementTexture;
        /// <summary>
        /// Must be set to a non-null texture before Draw renders anything.
        /// </summary>
        public Texture2D TextureToWarp
        {
            get { return _textureSourceToWarp; }
            set
            {
                _textureSourceToWarp = value;
            }
        }

        private GraphicsDevice _graphicsDevice;
        private bool _isActive;
        public bool IsActive
        {
            get { return _isActive; }
        }

        /// <summary>
        /// Active bubbles; Update changes them in place and removes a bubble once its strength goes
        /// below zero.
        /// </summary>
        LinkedList<WarpInstance> _warpBubbles;

        /// <summary>
        /// Every new bubble starts at this strength, and Update clamps surviving bubbles to it.
        /// </summary>
        private const float _maxstrength = 2.0f;

        /// <summary>
        /// Scales how fast strength drains in Update.
        /// </summary>
        private float _animSpeed = 0.2f;
        /// <summary>
        /// Width that each bubble's growth eases toward, and the upper clamp for that growth.
        /// </summary>
        private float _diameter = 0.18f;

        /// <summary>
        /// main constructor
        /// </summary>
        public WarpPostProcess(ContentManager contentManager, GraphicsDevice graphicsDevice)
        {
            // The passed content manager is not stored; assets load through the private manager
            // created below.
            this._graphicsDevice = graphicsDevice;



            // create a new instance of the content manager
            // which means we have individual control over loading and
            // unloading the content
            // as we'll be mucking around with rendertargets and effects
            _contentManager = new ContentManager(Game1.GameServices);

            // init our linked list of warp bubble centre points
            _warpBubbles = new LinkedList<WarpInstance>();

        }


        /// <summary>
        /// This adds a new warp instance to the linked list of warp bubbles
        /// </summary>
        /// <param name="warpPositionWorldCoords"></param>
        public void AddWarpBubble(Vector2 warpPositionWorldCoords)
        {
            // build a new warp instance
            WarpInstance warpInstance = new WarpInstance(warpPositionWorldCoords);
            // add to our linked list
            _warpBubbles.AddLast(warpInstance);
        }

        public void LoadContent()
        {
            // Load the screen warping shader
            _warpEffect = _contentManager.Load<Effect>("Content\\Warp\\Warp");

            // create our spritebatch
            _spriteBatch = new SpriteBatch(_graphicsDevice);

            // work out our full screen rectangle
            this._fullScreenRectangle = new Rectangle(0, 0, Game1.ScreenX, Game1.ScreenY);

            // Asks for one mip level in the Vector2 surface format; CreateRenderTarget may fall
            // back to another format.
            this._displacementBufferRenderTarget = PhysicsDemolition.WarpPostProcess.CreateRenderTarget(_graphicsDevice, 1, SurfaceFormat.Vector2);
            this._displacementBackBufferRenderTarget = PhysicsDemolition.WarpPostProcess.CreateRenderTarget(_graphicsDevice, 1, SurfaceFormat.Vector2);
            // A fallback format means the displacement data can't be held as intended, so Update
            // and Draw are left switched off.
            if (this._displacementBufferRenderTarget.Format == SurfaceFormat.Vector2)
            { _isActive = true; }
            else
            { _isActive = false; }
        }

        public static RenderTarget2D CreateRenderTarget(GraphicsDevice device, int numberLevels, SurfaceFormat surface)
        {
            // store our current settings in case they have changed and we need to use them later
            MultiSampleType multiSampleCount = device.PresentationParameters.MultiSampleType;

            // If the adapter can't render to the requested format under the current display mode,
            // the display mode's format is used instead. The multisample check in the else branch
            // runs only when the requested format is supported.
            if (!GraphicsAdapter.DefaultAdapter.CheckDeviceFormat(Microsoft.Xna.Framework.Graphics.DeviceType.Hardware, GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Format, TextureUsage.None, Microsoft.Xna.Framework.Graphics.QueryUsages.None, Microsoft.Xna.Framework.Graphics.ResourceType.RenderTarget, surface))
            {
                surface = device.DisplayMode.Format;
            }

            else if (!GraphicsAdapter.DefaultAdapter.CheckDeviceMultiSampleType(DeviceType.Hardware, surface, device.PresentationParameters.IsFullScreen, multiSampleCount))
            {
                // Multisampling the adapter can't support for this format is dropped rather than
                // failing target creation.
                multiSampleCount = MultiSampleType.None;
            }

            int newwidth;
            int newheight;
            // Fits the back buffer size to the device's texture limits before sizing the target.
            CheckTextureSize(device.PresentationParameters.BackBufferWidth, device.PresentationParameters.BackBufferHeight, out newwidth, out newheight);

            // The last argument is the multisample quality level.
            return new RenderTarget2D(device, newwidth, newheight, numberLevels != 1, surface, DepthFormat.None, (int)multiSampleCount, RenderTargetUsage.PreserveContents);
        }

        /// <summary>
        /// Returns true when a power-of-two or square rule applied, even if the size came out
        /// unchanged. For example, 1280x720 on a power-of-two device becomes 2048x1024, then
        /// 2048x2048 if square textures are also required, and each side is then capped at the
        /// device's maximum texture size.
        /// </summary>
        public static bool CheckTextureSize(int width, int height, out int newwidth, out int newheight)
        {

            //less likely, on Xbox 360, the graphic card for the xbox does not support textures that are not to the power of 2
            // so we have to change the texture size to the next power of 2
            bool resize = false;
            GraphicsDeviceCapabilities deviceCap = GraphicsAdapter.DefaultAdapter.GetCapabilities(DeviceType.Hardware);

            if (deviceCap.TextureCapabilities.RequiresPower2)
            {
                resize = true;
                // Rounds up to the next power of two through log base 2: log2(720) is about 9.49,
                // which rounds up to 10, giving 1024.
                width = (int)Math.Pow(2, Math.Ceiling(Math.Log(width) / Math.Log(2)));
                height = (int)Math.Pow(2, Math.Ceiling(Math.Log(height) / Math.Log(2)));
            }

            // on Xbox 360, the graphic card for the xbox only supports square textures, so we have to make our texture square
            if (deviceCap.TextureCapabilities.RequiresSquareOnly)
            {
                resize = true;
                width = height = Math.Max(width, height);
            }

            // we cannot have a texture larger then the max allowed texture size
            newwidth = Math.Min(deviceCap.MaxTextureWidth, width);
            newheight = Math.Min(deviceCap.MaxTextureHeight, height);

            return resize;
            
        }

        /// <summary>
        /// Releases only assets loaded through the private manager; the sprite batch and render
        /// target were created directly and aren't covered by this call.
        /// </summary>
        public void UnloadContent()
        {
            _contentManager.Unload();
        }

        /// <summary>
        /// Main update method for the warp stuff
        /// </summary>
        /// <param name="gameTime"></param>
        public void Update(GameTime gameTime, Matrix cameraMatrix)
        {
            // Nothing is updated when the render target couldn't be made in the Vector2 format.
            if (!this._isActive)
            {
                return;
            }

            // update the camera matrix from main game
            _cameraMatrix = cameraMatrix;

            // gametime
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // update the warp offset position
            elapsed *= 1.2f;

            // copy the value out of each LinkedListNode, work on it and put it back in
            // The next node is taken first: a node removed from the list has no Next.
            for (LinkedListNode<WarpInstance> node = _warpBubbles.First, next; node != null; node = next)
            {
                next = node.Next;

                // WarpInstance is a struct, so this is a copy; the changes reach the list only
                // through the write-back to node.Value at the end of the loop.
                WarpInstance warpInstance = node.Value;
                warpInstance.TimeElapsed += elapsed * _animSpeed;
                // Closes 10% of the remaining gap each frame: from 0 the width goes to 0.018, then
                // 0.0342, and so on toward 0.18.
                warpInstance.WidthGrowth += ((_diameter - warpInstance.WidthGrowth) * 0.1f);
                warpInstance.WidthGrowth = MathHelper.Clamp(warpInstance.WidthGrowth, 0f, _diameter);
                // With elapsed scaled by 1.2, at 60 frames per second this takes 0.02 × 7 × 0.2 =
                // 0.028 off each frame, so a bubble starting at 2.0 drops below zero after about
                // 72 frames, roughly 1.2 seconds.
                warpInstance.Strength -= (elapsed * 7.0f) * this._animSpeed;
                if (warpInstance.Strength < 0f)
                {
                    // strength <0 means remove from the LinkedList
                    node.List.Remove(node);
                }
                else
                {
                    warpInstance.Strength = MathHelper.Clamp(warpInstance.Strength, 0f, _maxstrength);
                }

                // work out the screen coordinates that relate to this world coords point
                warpInstance.CenterScreenCoordsPixels = Vector2.Transform(warpInstance.CenterWorldCoords, this._cameraMatrix);
                // and in a useful range for warpy purposes
                float x = warpInstance.CenterScreenCoordsPixels.X / Game1.ScreenX;
                // Divides pixel position by screen size to get the 0-to-1 range the shader's
                // centre parameter uses; a point at 640,360 on a 1280x720 screen gives 0.5,0.5.
                float y = warpInstance.CenterScreenCoordsPixels.Y / Game1.ScreenY;
                warpInstance.CenterScreenCoords0to1 = new Vector2(x, y);

                // write back the modified strength value in to the linked list
                node.Value = warpInstance;
            }



        }

        /// <summary>
        /// Draws the distorted background screenshot using a "displacement map"-based vertex distortion approach.
        /// Idea and some code based on an article in XNA UI magazine issue 12, May 2007.
        /// </summary>
        public void Draw(GameTime gameTime)
        {
            // Both checks come before any render-target work, so an unready or inactive effect
            // leaves the device untouched.
            if (this._textureSourceToWarp == null)
            {
                // if no value has been assigned then we're not ready to render nowt
                return;
            }

            // just return if not good to go
            if (!this._isActive)
            {
                return;
            }

            // update the warp texture
            CreateWarpDisplacementTexture();

            // Clear the backbuffer to black, so all areas that are not covered by the screenshot or the warp effect are black.
            // The shader will only draw those parts of the screenshot texture that are displaced from their intended position.
            _graphicsDevice.Clear(Color.Black);

            // Set the technique for rendering a distorted screenshot
            _warpEffect.CurrentTechnique = _warpEffect.Techniques["WarpRender"];

            // Set the warp map parameter to the displacement buffer texture
            _warpEffect.Parameters["warpMap"].SetValue(_warpDisplacementTexture);

            // Start the effect and spritebatch
            EffectPass effectPass = _warpEffect.CurrentTechnique.Passes[0];
            // The effect begins first, then the sprite batch, then the pass; they end in reverse
            // order.
            _warpEffect.Begin();
            _spriteBatch.Begin(SpriteBlendMode.None, SpriteSortMode.Immediate, SaveStateMode.None);
            effectPass.Begin();

            // Draw the texture we are going to warp
            _spriteBatch.Draw(this._textureSourceToWarp, _fullScreenRectangle, Color.White);

            // End the effect and spritebatch
            effectPass.End();
            _spriteBatch.End();
            _warpEffect.End();
        }

        /// <summary>
        /// Create a texture encoding vertex displacement information
        /// Details based on  XNA UI magazine issue 12, May 2007
        /// </summary>
        private void CreateWarpDisplacementTexture()
        {
            // Setup the displacement buffer
            _graphicsDevice.SetRenderTarget(0, _displacementBufferRenderTarget);

            // clear the texture
            _graphicsDevice.Clear(Color.Black);

            // clear the render target
            _graphicsDevice.SetRenderTarget(0, null);

            // update texture
            _warpDisplacementTexture = _displacementBufferRenderTarget.GetTexture();

            // With no bubbles, the loop is skipped and the warp map is the plain cleared buffer.
            foreach (WarpInstance warpInstance in _warpBubbles)
            {

                // WARP BUFFER

                // A target cannot be read while drawn into: swap the pair and draw into the one not read
                RenderTarget2D readRenderTarget = _displacementBufferRenderTarget;
                _displacementBufferRenderTarget = _displacementBackBufferRenderTarget;
                _displacementBackBufferRenderTarget = readRenderTarget;

                // set our render target for this instance
                _graphicsDevice.SetRenderTarget(0, _displacementBufferRenderTarget);

                // begin drawing to the render target
                _spriteBatch.Begin(SpriteBlendMode.None, SpriteSortMode.Immediate, SaveStateMode.None);

                // set the effect
                _warpEffect.CurrentTechnique = _warpEffect.Techniques["WarpBuffer"];

                // set up the parameters to control the warp effect based on the properties of the WarpInstance
                _warpEffect.Parameters["growth"].SetValue(warpInstance.WidthGrowth);
                // Strength and growth come from the values Update computed, so Update must run
                // before Draw for the current camera to be reflected.
                _warpEffect.Parameters["mag"].SetValue(warpInstance.Strength);
                _warpEffect.Parameters["center"].SetValue(warpInstance.CenterScreenCoords0to1);

                // Set the warp map parameter to the displacement buffer texture
                _warpEffect.Parameters["warpMap"].SetValue(_warpDisplacementTexture);

                // start the effect
                _warpEffect.Begin();
                _warpEffect.CurrentTechnique.Passes[0].Begin();

                // need this additional draw call even though we won't see it because our render target is the buffer!
                _spriteBatch.Draw(_warpDisplacementTexture, Vector2.Zero, Color.White);

                // end the spritebatch and effect
                _spriteBatch.End();
                _warpEffect.CurrentTechnique.Passes[0].End();
                _warpEffect.End();

                // Clear render target
                _graphicsDevice.SetRenderTarget(0, null);

                // update texture
                _warpDisplacementTexture = _displacementBufferRenderTarget.GetTexture();

                // WARP BUFFER

            }

            // Clear render target - needed
            _graphicsDevice.SetRenderTarget(0, null);

        }

        /// <summary>
        /// This struct captures the charactersitics of any objects that interact with the warp post effect
        /// </summary>
        private struct WarpInstance
        {
            public float TimeElapsed;
            public float WidthGrowth;
            public float Strength;
            public Vector2 CenterScreenCoords0to1;
            public Vector2 CenterScreenCoordsPixels;
            public Vector2 CenterWorldCoords;
            public WarpInstance(Vector2 centerWorldCoords)
            {
                CenterScreenCoords0to1 = Vector2.Zero;
                CenterScreenCoordsPixels = Vector2.Zero;
                CenterWorldCoords = centerWorldCoords;
                TimeElapsed = 0f;
                WidthGrowth = 0f;
                Strength = _maxstrength;
            }
        }
    }

}
