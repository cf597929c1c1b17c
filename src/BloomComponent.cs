/*
 * Adds a glow to the finished frame in four passes. The back buffer is copied into a texture and
 * its bright parts are extracted into a half-size target. That image is blurred horizontally and
 * then vertically between two half-size targets, and finally combined with the original scene back
 * onto the screen. Settings supplies threshold, blur and intensity values, read on every Draw, and
 * ShowBuffer can stop the chain early for inspection. DrawBright is a separate single pass that
 * redraws the back buffer through a brightening shader. LoadContent must run before either draw,
 * since it creates the sprite batch, shaders and targets.
 */
#region Using Statements
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
#endregion

namespace PhysicsDemolition
{
    /// <summary>
    /// Custom drawable game component performs bloom postprocessing.
    /// </summary>
    public class BloomComponent : DrawableGameComponent
    {
        #region Constructor

        public BloomComponent(Game game)
            : base(game)
        {
            if (game == null)
                throw new ArgumentNullException("game");

            // Registers itself as a game service under its own type so other code can find it; a
            // second instance on the same game would clash with this registration.
            game.Services.AddService(typeof(BloomComponent), this);
        }

        #endregion

        #region Fields


        // Custom effects for the bloom postprocess.
        Effect bloomExtractEffect;
        Effect bloomCombineEffect;
        Effect gaussianBlurEffect;

        /// <summary>
        /// Brightening shader used only by DrawBright, never by the bloom chain.
        /// </summary>
        private Effect _effectBrighten;

        // Render targets used for bloom.
        ResolveTexture2D resolveTarget;
        /// <summary>
        /// The two half-size targets that passes 1 to 3 alternate between.
        /// </summary>
        RenderTarget2D renderTarget1;
        RenderTarget2D renderTarget2;


        #endregion

        #region Public Properties


        /// <summary>
        /// Shorthand for changing bloom settings.
        /// </summary>
        public BloomSettings Settings
        {
            get { return settings; }
            set { settings = value; }
        }


        /// <summary>
        /// Stages are listed in chain order; the order matters because DrawFullscreenQuad compares
        /// values with &gt;=.
        /// </summary>
        public enum IntermediateBuffer
        {
            PreBloom,
            BlurredHorizontally,
            BlurredBothWays,
            FinalResult,
        }
        /// <summary>
        /// FinalResult runs every shader; an earlier value turns the later passes into plain
        /// copies.
        /// </summary>
        IntermediateBuffer showBuffer = IntermediateBuffer.FinalResult;
        BloomSettings settings = BloomSettings.PresetSettings[0];
        public IntermediateBuffer ShowBuffer
        {
            get { return showBuffer; }
            set { showBuffer = value; }
        }
        #endregion

        #region Load and Unload Content

        SpriteBatch spriteBatch;

        /// <summary>
        /// Load your graphics content.
        /// </summary>
        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(this.GraphicsDevice);
            // Load the bloom postprocess effects.
            bloomExtractEffect = Game.Content.Load<Effect>("Shaders/BloomExtract");
            bloomCombineEffect = Game.Content.Load<Effect>("Shaders/BloomCombine");
            gaussianBlurEffect = Game.Content.Load<Effect>("Shaders/GaussianBlur");

            _effectBrighten = Game.Content.Load<Effect>("Shaders/Brighten");

            // Create two rendertargets for the bloom processing. These are half the
            // size of the backbuffer, in order to minimize fillrate costs. Reducing
            // the resolution in this way doesn't hurt quality, because we are going
            // to be blurring the bloom images in any case.
            PresentationParameters pp = GraphicsDevice.PresentationParameters;

            // The resolve texture must match the full back buffer in size and format, so only the
            // two working targets are halved.
            int width = pp.BackBufferWidth;
            int height = pp.BackBufferHeight;

            SurfaceFormat format = pp.BackBufferFormat;

            resolveTarget = new ResolveTexture2D(GraphicsDevice, width, height, 1, format);

            // Integer division, e.g. 1280 by 720 becomes 640 by 360.
            width /= 2;
            height /= 2;

            renderTarget1 = new RenderTarget2D(GraphicsDevice, width, height, false, format, DepthFormat.None);
            renderTarget2 = new RenderTarget2D(GraphicsDevice, width, height, false, format, DepthFormat.None);
        }


        /// <summary>
        /// Unload your graphics content.
        /// </summary>
        protected override void UnloadContent()
        {
            // Release render targets.
            if (resolveTarget != null)
                resolveTarget.Dispose();

            // Each target is checked for null, so unloading before LoadContent has created them
            // does nothing.
            if (renderTarget1 != null)
                renderTarget1.Dispose();

            if (renderTarget2 != null)
                renderTarget2.Dispose();
        }
        #endregion

        public void DrawBright(GameTime gameTime, float intensity)
        {
            // Intensity is set before the effect begins, so the pass uses the new value.
            _effectBrighten.Parameters["Intensity"].SetValue(intensity);

            // Copies the current frame into resolveTarget, which is then drawn back over the
            // screen through the shader.
            GraphicsDevice.ResolveBackBuffer(resolveTarget);
            // Immediate mode sends the sprite straight to the device, so the effect begun below
            // applies to it; no blending means the result replaces the screen pixels.
            spriteBatch.Begin(SpriteBlendMode.None, SpriteSortMode.Immediate, SaveStateMode.None);

            _effectBrighten.Begin();
            _effectBrighten.CurrentTechnique.Passes[0].Begin();
            spriteBatch.Draw(resolveTarget, new Vector2(0, 0), Color.White);
            _effectBrighten.CurrentTechnique.Passes[0].End();
            _effectBrighten.End();

            spriteBatch.End();
        }



        #region Draw


        /// <summary>
        /// Perform the bloom post processing
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // Resolve the scene into a texture, so we can
            // use it as input data for the bloom processing.
            GraphicsDevice.ResolveBackBuffer(resolveTarget);

            // Pass 1: draw the scene into rendertarget 1, using a
            // shader that extracts only the brightest parts of the image.
            bloomExtractEffect.Parameters["BloomThreshold"].SetValue(Settings.BloomThreshold);

            // Target 1 now holds only the bright parts, at half size.
            DrawFullscreenQuad(resolveTarget, renderTarget1, bloomExtractEffect, IntermediateBuffer.PreBloom);
            // Pass 2: draw from rendertarget 1 into rendertarget 2,
            // using a shader to apply a horizontal gaussian blur filter.
            SetBlurEffectParameters(1.0f / (float)renderTarget1.Width, 0);

            // The step set above is one texel of the half-size target, e.g. 1/640 horizontally and
            // 0 vertically, so this pass blurs along rows only.
            DrawFullscreenQuad(renderTarget1.GetTexture(), renderTarget2, gaussianBlurEffect, IntermediateBuffer.BlurredHorizontally);

            // Pass 3: draw from rendertarget 2 back into rendertarget 1,
            // using a shader to apply a vertical gaussian blur filter.
            SetBlurEffectParameters(0, 1.0f / (float)renderTarget1.Height);

            // After this pass, target 1 holds the fully blurred bloom image that pass 4 combines
            // with the scene.
            DrawFullscreenQuad(renderTarget2.GetTexture(), renderTarget1, gaussianBlurEffect, IntermediateBuffer.BlurredBothWays);

            // Pass 4: draw both rendertarget 1 and the original scene
            // image back into the main backbuffer, using a shader that
            // combines them to produce the final bloomed result.
            GraphicsDevice.SetRenderTarget(0, null);

            // Combine parameters are read from Settings every frame, so a change to Settings takes
            // effect on the next Draw.
            EffectParameterCollection parameters = bloomCombineEffect.Parameters;

            parameters["BloomIntensity"].SetValue(Settings.BloomIntensity);
            parameters["BaseIntensity"].SetValue(Settings.BaseIntensity);
            parameters["BloomSaturation"].SetValue(Settings.BloomSaturation);
            parameters["BaseSaturation"].SetValue(Settings.BaseSaturation);

            // The combine shader reads the original scene from texture slot 1, while the sprite
            // batch supplies the blurred bloom in slot 0.
            GraphicsDevice.Textures[1] = resolveTarget;

            // The final pass draws at viewport size, stretching the half-size bloom image back to
            // full screen.
            Viewport viewport = GraphicsDevice.Viewport;

            DrawFullscreenQuad(renderTarget1.GetTexture(), viewport.Width, viewport.Height,
                               bloomCombineEffect, IntermediateBuffer.FinalResult);
        }


        /// <summary>
        /// Helper for drawing a texture into a rendertarget, using
        /// a custom shader to apply postprocessing effects.
        /// </summary>
        void DrawFullscreenQuad(Texture2D texture, RenderTarget2D renderTarget,
                                Effect effect, IntermediateBuffer currentBuffer)
        {
            // Binds the given target and resets to the back buffer afterwards, so a working target
            // never stays bound after the call.
            GraphicsDevice.SetRenderTarget(0, renderTarget);

            DrawFullscreenQuad(texture, renderTarget.Width, renderTarget.Height,
                               effect, currentBuffer);

            GraphicsDevice.SetRenderTarget(0, null);
        }


        /// <summary>
        /// Helper for drawing a texture into the current rendertarget,
        /// using a custom shader to apply postprocessing effects.
        /// </summary>
        void DrawFullscreenQuad(Texture2D texture, int width, int height,
                                Effect effect, IntermediateBuffer currentBuffer)
        {
            spriteBatch.Begin(SpriteBlendMode.None, SpriteSortMode.Immediate, SaveStateMode.None);
            // The shader is applied only when the requested stage is at or beyond this pass. For
            // example, with ShowBuffer set to PreBloom, the blur and combine passes copy their
            // input unchanged, so the screen shows the extracted bright parts.
            if (showBuffer >= currentBuffer)
            {
                effect.Begin();
                effect.CurrentTechnique.Passes[0].Begin();
            }

            // Stretches the source over the full width and height, which also handles the change
            // between half and full size.
            spriteBatch.Draw(texture, new Rectangle(0, 0, width, height), Color.White);
            spriteBatch.End();

            if (showBuffer >= currentBuffer)
            {
                effect.CurrentTechnique.Passes[0].End();
                effect.End();
            }
        }


        /// <summary>
        /// Computes sample weightings and texture coordinate offsets
        /// for one pass of a separable gaussian blur filter.
        /// </summary>
        void SetBlurEffectParameters(float dx, float dy)
        {
            EffectParameter weightsParameter, offsetsParameter;

            weightsParameter = gaussianBlurEffect.Parameters["SampleWeights"];
            offsetsParameter = gaussianBlurEffect.Parameters["SampleOffsets"];

            // Look up how many samples our gaussian blur effect supports.
            int sampleCount = weightsParameter.Elements.Count;

            // Create temporary arrays for computing our filter settings.
            float[] sampleWeights = new float[sampleCount];
            // The arrays are sized from the length of the shader's own SampleWeights array, so the
            // tap count follows the effect file.
            Vector2[] sampleOffsets = new Vector2[sampleCount];

            // The first sample always has a zero offset.
            sampleWeights[0] = ComputeGaussian(0);
            sampleOffsets[0] = new Vector2(0);

            // Maintain a sum of all the weighting values.
            float totalWeights = sampleWeights[0];

            // Add pairs of additional sample taps, positioned
            // along a line in both directions from the center.
            for (int i = 0; i < sampleCount / 2; i++)
            {
                // Store weights for the positive and negative taps.
                float weight = ComputeGaussian(i + 1);

                // Pairs follow the centre tap: iteration i fills slots 2i+1 and 2i+2, e.g. with 15
                // samples, 7 iterations fill slots 1 to 14.
                sampleWeights[i * 2 + 1] = weight;
                sampleWeights[i * 2 + 2] = weight;

                // Each weight is counted twice, once for each side.
                totalWeights += weight * 2;

                // To get the maximum amount of blurring from a limited number of
                // pixel shader samples, we take advantage of the bilinear filtering
                // hardware inside the texture fetch unit. If we position our texture
                // coordinates exactly half way between two texels, the filtering unit
                // will average them for us, giving two samples for the price of one.
                // This allows us to step in units of two texels per sample, rather
                // than just one at a time. The 1.5 offset kicks things off by
                // positioning us nicely in between two texels.
                float sampleOffset = i * 2 + 1.5f;

                // Scales the one-texel step, so the taps sit at 1.5, 3.5, 5.5 texels and so on, on
                // each side.
                Vector2 delta = new Vector2(dx, dy) * sampleOffset;

                // Store texture coordinate offsets for the positive and negative taps.
                sampleOffsets[i * 2 + 1] = delta;
                sampleOffsets[i * 2 + 2] = -delta;
            }

            // Normalize the list of sample weightings, so they will always sum to one.
            for (int i = 0; i < sampleWeights.Length; i++)
            {
                // Dividing by the total, doubled pair weights included, keeps the blur from
                // brightening or darkening the image.
                sampleWeights[i] /= totalWeights;
            }

            // Tell the effect about our new filter settings.
            weightsParameter.SetValue(sampleWeights);
            offsetsParameter.SetValue(sampleOffsets);
        }


        /// <summary>
        /// Evaluates a single point on the gaussian falloff curve.
        /// Used for setting up the blur filter weightings.
        /// </summary>
        float ComputeGaussian(float n)
        {
            // BlurAmount acts as the spread of the curve: larger values weight distant taps more
            // heavily and give a wider blur.
            float theta = Settings.BlurAmount;

            // For n = 1 and a spread of 4, the exponent is -1/32, giving about 0.97 of the centre
            // weight. The leading constant cancels out once the weights are normalized.
            return (float)((1.0 / Math.Sqrt(2 * Math.PI * theta)) *
                           Math.Exp(-(n * n) / (2 * theta * theta)));
        }


        #endregion
    }
}
