/*
 * Runs the game's visual effects as a drawable component: Mercury particle effects, one loaded per
 * ParticleEffectType, plus its own pooled explosion sprites, floating text popups and pulsing
 * rectangle highlights. The public CreateEffect methods build an entry and put it into the first
 * inactive slot of the matching list, and append only while the list is under its cap. Each
 * unpaused Update advances ages, positions, scales and alpha, and marks expired entries inactive
 * instead of removing them, so list indices stay stable. Draw renders the Mercury effects through
 * the camera matrix, then the explosion sprites additively, then text and highlights
 * alpha-blended.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using ProjectMercury;
using ProjectMercury.Emitters;
using ProjectMercury.Modifiers;
using ProjectMercury.Renderers;

#endregion

namespace PhysicsDemolition
{
    /// <summary>
    /// Registers itself as a game service in the constructor, so other components can look it up by
    /// type and call the CreateEffect methods.
    /// </summary>
    public class EffectsManager : DrawableGameComponent
    {
        #region Private Data

        // Constants
        private const int _offset = 2; // (Texture Width) + 2 * _offset = dist between two consec particles

        // Sub objects
        ScreenManager _screenManager = null;
        /// <summary>
        /// Its CameraMatrix is passed to every renderer and sprite batch in Draw, so all effects
        /// are positioned in the same space as the camera view.
        /// </summary>
        Camera _camera = null;
        /// <summary>
        /// Owned by this component and rooted at "Content"; UnloadContent unloads everything it
        /// loaded.
        /// </summary>
        ContentManager _contentManager;
        SpriteBatch _spriteBatch;
        SpriteFont _spriteFont;
        /// <summary>
        /// Used only for the highlight description text in DrawHighlights.
        /// </summary>
        SpriteFont _spriteFontPopups;

        // Textures
        Texture2D _explosionTexture01;
        Texture2D _explosionTexture02;
        Texture2D _highlightLineTexture;

        // Vectors
        Vector2 _explosionCentre01 = new Vector2(256f, 256f);
        /// <summary>
        /// Half the highlight line texture's size, used as the rotation pivot for the left
        /// highlight line.
        /// </summary>
        Vector2 _highlightLineOffset;

        // Mercury Related Stuff
        GraphicsDeviceManager _graphicsDeviceManager = null;
        /// <summary>
        /// Renders every Mercury effect in Draw; it needs the graphics device service set in
        /// Initialize before its content can load.
        /// </summary>
        private PointSpriteRenderer EmitterPointSpriteRenderer { get; set; }
        private SpriteBatchRenderer EmitterSpriteBatchRenderer { get; set; }
        private ParticleEffect SmokePuffEffect { get; set; }

        /// <summary>
        /// Indexed by (int)ParticleEffectType, because LoadContent adds one effect per enum value
        /// in order; CreateParticleEffect relies on this ordering.
        /// </summary>
        private List<ParticleEffect> _particleEffects;

        // Particle list                
        List<ParticleData> _particleListForExplosions;

        // Text Popups
        List<TextData> _textList;

        // Highlights
        List<HighlightData> _highlightList;

        #endregion


        // ------------------ //
        // Constructor        //
        // ------------------ //
        #region Constructor
        public EffectsManager(Game game)
            : base(game)
        {
            // Registering here, in the constructor, makes the instance available through the
            // services before Initialize runs.
            game.Services.AddService(typeof(EffectsManager), this);
            _contentManager = new ContentManager(game.Services);
            _contentManager.RootDirectory = "Content";

            // Only the starting capacity; the real cap is Dashboard.maximumConcurrentParticles,
            // checked in AddExplosionParticle.
            _particleListForExplosions = new List<ParticleData>(128);
            _textList = new List<TextData>(Dashboard.maximumConcurrentTexts);
            // Starting capacity only; AddHighlight allows up to 32 entries.
            _highlightList = new List<HighlightData>(4);
        }
        #endregion


        // ------------------ //
        // Public Methods     //
        // ------------------ //
        #region Initializing Methods
        public override void Initialize()
        {
            // Set up Sub Services
            _screenManager = (ScreenManager)Game1.GameServices.GetService(typeof(ScreenManager));
            // Camera and graphics device manager are fetched before base.Initialize, which goes on
            // to call LoadContent, where the renderers and camera are first used.
            _camera = (Camera)Game1.GameServices.GetService(typeof(Camera));
            _graphicsDeviceManager = (GraphicsDeviceManager)Game1.GameServices.GetService(typeof(IGraphicsDeviceManager));

            // Loads the "PointSprite" shader through the content manager when LoadContent is
            // called on this renderer.
            EmitterPointSpriteRenderer = new PointSpriteRenderer() { GraphicsDeviceService = _graphicsDeviceManager, ShaderContentPath = "PointSprite" };
            EmitterSpriteBatchRenderer = new SpriteBatchRenderer() { GraphicsDeviceService = _graphicsDeviceManager };

            // Must stay last: the base call triggers LoadContent, which needs the services and
            // renderers set up above.
            base.Initialize();
        }
        #endregion
        #region Content Loading/Unloading Methods
        protected override void LoadContent()
        {
            _spriteBatch = new SpriteBatch(GraphicsDevice);

            // Load Various Particle Particle Effects
            _particleEffects = new List<ParticleEffect>();
            // Loads one effect per enum value from 0 up to but not including Maximum, so an enum
            // member added before Maximum needs a matching asset.
            for (int i = 0; i < (int)ParticleEffectType.Maximum; i++)
            {
                // The asset name is the enum member's name under the Emitters folder, so renaming
                // an enum member requires renaming the asset too.
                string assetName = "Emitters\\" + (ParticleEffectType)i;

                ParticleEffect pEffect = _contentManager.Load<ParticleEffect>(assetName);
                pEffect.Initialise();

                _particleEffects.Add(pEffect);
            }

            // Load Particle Effects and Renderers
            EmitterPointSpriteRenderer.LoadContent(_contentManager);
            EmitterSpriteBatchRenderer.LoadContent(_contentManager);
            // Each effect is initialised again after its own content is loaded.
            foreach (var effect in _particleEffects)
            {
                effect.LoadContent(_contentManager);
                effect.Initialise();
            }

            // Load textures
            _explosionTexture01 = _contentManager.Load<Texture2D>("Textures//Effects//explosion01");
            _explosionTexture02 = _contentManager.Load<Texture2D>("Textures//Effects//explosion02");

            // Font & Texture
            _spriteFont = _screenManager.SpriteFonts.MenuSpriteFont;
            _spriteFontPopups = _screenManager.SpriteFonts.MenuSpriteFont;
            _highlightLineTexture = _contentManager.Load<Texture2D>("Textures//Effects//highlight_line");
            // Integer division, so an odd texture dimension gives a pivot rounded down, e.g. a
            // width of 5 gives an X of 2.
            _highlightLineOffset = new Vector2(_highlightLineTexture.Width / 2, _highlightLineTexture.Height / 2);

            base.LoadContent();
        }
        protected override void UnloadContent()
        {
            // Releases every texture and effect loaded through this component's own content
            // manager.
            _contentManager.Unload();
            base.UnloadContent();
        }
        #endregion

        #region Updating Methods
        public override void Update(GameTime gameTime)
        {
            // While paused nothing ages or moves, but Draw still runs, so effects stay frozen on
            // screen.
            if (_screenManager.IsGamePaused)
            {
                base.Update(gameTime);
                return;
            }

            // Every lifetime in this class (maxAge, currentAge) is measured in seconds, matching
            // this value.
            var elapsedTime = (float)gameTime.ElapsedGameTime.TotalSeconds;

            foreach (var e in _particleEffects)
                e.Update(elapsedTime);

            // If any text is active, update them
            if (_textList.Count > 0)
                UpdateTexts(elapsedTime);

            // Each Update helper is skipped when its list is empty; inactive entries still count,
            // so once any entry exists the helper runs every frame.
            if (_particleListForExplosions.Count > 0)
                UpdateParticles(elapsedTime);

            if (_highlightList.Count > 0)
                UpdateHighlights(elapsedTime);

            base.Update(gameTime);
        }
        #endregion

        #region Drawing Methods
        public override void Draw(GameTime gameTime)
        {
            #region Mercury Stuff
            var cameraMatrix = _camera.CameraMatrix;

            // Mercury effects are drawn first, so the sprite-batch effects below appear on top of
            // them.
            foreach (var e in _particleEffects)
                EmitterPointSpriteRenderer.RenderEffect(e, ref cameraMatrix);

            #endregion

            // Additive blending brightens overlapping explosion sprites; Immediate sort draws in
            // call order.
            _spriteBatch.Begin(SpriteBlendMode.Additive, SpriteSortMode.Immediate, SaveStateMode.None, _camera.CameraMatrix);
            DrawParticles();
            _spriteBatch.End();

            // Immediate sort mode keeps call order, which is what puts each shadow beneath the
            // text or line drawn after it.
            _spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.None, _camera.CameraMatrix);
            DrawTexts();
            DrawHighlights();
            _spriteBatch.End();

            base.Draw(gameTime);
        }
        #endregion

        #region Misc Methods
        /// <summary>
        /// Terminates the Mercury effects and empties all three lists, so every previously returned
        /// highlight handle stops referring to anything.
        /// </summary>
        public void DeleteAllEffects()
        {
            foreach (var e in _particleEffects)
                e.Terminate();

            _particleListForExplosions.Clear();
            _textList.Clear();
            _highlightList.Clear();
        }
        /// <summary>
        /// Does not deactivate at once: UpdateHighlights ends the highlight only once its pulse has
        /// passed 0.9, so it fades out at its faint point. Handles that are out of range, including
        /// the -1 from a full list, are ignored.
        /// </summary>
        public void DeleteEffect_Highlight(int highlightHandle)
        {
            if (highlightHandle < _highlightList.Count && highlightHandle >= 0)
            {
                // HighlightData is a struct, so the list returns a copy; the flag must be written
                // back into the list or the request is lost.
                var highlight = _highlightList[highlightHandle];
                highlight.deletionIsRequested = true;
                _highlightList[highlightHandle] = highlight;
            }
        }

        /// <summary>
        /// Returns the list index as a handle for DeleteEffect_Highlight, or -1 if the list is
        /// full. The handle is valid only while that highlight is active; after it ends its slot
        /// can be given to a new highlight.
        /// </summary>
        public int CreateEffect_Highlight(Rectangle rect, string desc, Vector2 descLoc)
        {
            // Pulses at 3.5 radians per second (one cycle about every 1.8 seconds), lasts up to
            // 200 seconds and grows by up to 0.3 in scale.
            return AddHighlight(rect, 3.5f, 200f, 0.3f, Color.Red, desc, descLoc);
        }

        public void CreateEffect_Generic(Vector2 origin, string text, Color color)
        {
            var direction = -Vector2.UnitY;

            // The text is centred on origin using its size at scale 1, e.g. text measuring 100x20
            // at (400,300) starts at (350,290); it then grows from there, so it does not stay
            // exactly centred.
            var textSize = _spriteFont.MeasureString(text);
            origin.X = origin.X - (textSize.X / 2);
            origin.Y = origin.Y - (textSize.Y / 2);

            // Moves 1 unit per second toward negative Y for 1.5 seconds, scaling from 1 to 1.3.
            AddText(  origin,
                    direction,
                    1f, 
                    text,
                    1.5f,
                    1f,
                    0.3f,
                    color,
                    false);
                    
        }

        public void CreateEffectGeneric_Large(Vector2 origin, string text, Color color)
        {
            var direction = -Vector2.UnitY;

            var textSize = _spriteFont.MeasureString(text);
            origin.X = origin.X - (textSize.X / 2);
            origin.Y = origin.Y - (textSize.Y / 2);

            // Moves 12 units per second toward negative Y for 4 seconds, about 48 units in all,
            // growing from scale 1.3 to 1.7.
            AddText(origin,
                    direction,
                    12,
                    text,
                    4f,
                    1.3f,
                    0.4f,
                    color,
                    false);
        }

        public void CreateEffectGeneric_Stationary(Vector2 origin, string text, Color color)
        {
            // A zero direction leaves the text in place even though its speed is 1.
            var direction = Vector2.Zero;
            
            var textSize = _spriteFont.MeasureString(text);
            origin.X = origin.X - (textSize.X / 2);
            origin.Y = origin.Y - (textSize.Y / 2);

            // Zero extra scale keeps the text at 1.4 for its whole life while it fades out over
            // 1.5 seconds.
            AddText(origin,
                    direction,
                    1f,
                    text,
                    1.5f,
                    1.4f,
                    0f,
                    color,
                    false);
        }

        public void CreateEffect_FloatingText(Vector2 origin, int numberToDisplay)
        {
            // Speed 0 skips the position update entirely; the number is not centred, so origin is
            // its top-left corner.
            AddText(origin,
                    Vector2.Zero,
                    0f,
                    numberToDisplay.ToString(),
                    0.8f,
                    1f,
                    0.4f,
                    Color.Wheat,
                    false);
        }
        public void CreateEffect_Score(Vector2 origin, int numberToDisplay)
        {
            // Combined with speed 50, this moves the text 5 units per second toward negative X and
            // 50 toward negative Y.
            var direction = new Vector2(-0.1f, -1f);

            AddText(origin,
                    direction,
                    50f,
                    numberToDisplay.ToString(),
                    0.8f,
                    0.4f,
                    0.4f,
                    Color.LightBlue,
                    false);
        }
        /// <summary>
        /// Same motion and timing as CreateEffect_Score, but straight toward negative Y and drawn
        /// in Wheat.
        /// </summary>
        public void CreateEffect_Combo(Vector2 origin, string stringToDisplay)
        {
            var direction = new Vector2(0f, -1f);

            AddText(origin,
                    direction,
                    50f,
                    stringToDisplay,
                    0.8f,
                    0.4f,
                    0.4f,
                    Color.Wheat,
                    false);
        }

        public void CreateEffect_Explosion(Vector2 origin)
        {
            // Ten sprites, a spread of 100, a two-second life, tinted white.
            AddExplosion(origin, 10, 100f, 2f, Color.White);
        }

        /// <summary>
        /// Call this when you want all the particles to be emitted at once
        /// </summary>
        /// <param name="particleEffectType"></param>
        /// <param name="origin"></param>
        public void CreateParticleEffect(ParticleEffectType particleEffectType, Vector2 origin)
        {
            // Indexes by the enum value, so it depends on LoadContent having loaded one effect per
            // enum value in order; Maximum itself has no effect.
            _particleEffects[(int)particleEffectType].Trigger(origin);
        }
        #endregion

        // ------------------ //
        // Private Methods    //
        // ------------------ //
        #region Drawing Methods
        private void DrawParticles()
        {
            // Inactive slots stay in the list as free slots, so they are skipped rather than
            // drawn.
            for (int i = 0; i < _particleListForExplosions.Count; i++)
            {
                if (_particleListForExplosions[i].isActive == true)
                {
                    // The list index, used as an angle in radians, gives each sprite a different
                    // fixed rotation; (256,256) in the texture is the pivot for rotation and
                    // scaling.
                    _spriteBatch.Draw(  _explosionTexture01,
                                        _particleListForExplosions[i].currentPosition,
                                        null,
                                        _particleListForExplosions[i].modColor,
                                        (float)i,
                                        _explosionCentre01,
                                        _particleListForExplosions[i].scaling,
                                        SpriteEffects.None,
                                        0f
                                     );
                }
            }
        }
        private void DrawTexts()
        {
            // Each active text is drawn twice: a shadow first, then the text itself on top.
            for (int i = 0; i < _textList.Count; i++)
            {
                if (_textList[i].isActive == true)
                {
                    // Draw Shadow
                    var temppos = _textList[i].currentPosition;
                    // Shifts the shadow one unit right and down.
                    temppos.X += 1;
                    temppos.Y += 1;
                    // The shadow uses the same scale as the text, and its alpha is faded by
                    // UpdateTexts together with the text's own alpha.
                    _spriteBatch.DrawString(_spriteFont,                //Font
                                        _textList[i].text,              // Text
                                        temppos,                        // Position
                                        _textList[i].shadowColor,       // Shadow Color
                                        0f,                             // Rotation
                                        Vector2.Zero,                   // Origin
                                        _textList[i].currentScale,      // Scaling
                                        SpriteEffects.None,             // Effect
                                        0f                              // Draw Order
                                        );

                    // Draw Word
                    _spriteBatch.DrawString(_spriteFont,
                    _textList[i].text,
                    _textList[i].currentPosition,
                    _textList[i].color,
                    0f,
                    Vector2.Zero,
                    _textList[i].currentScale,
                    SpriteEffects.None,
                    0f
                    );
                }
            }
        }
        /// <summary>
        /// Each active highlight is drawn as four shadow lines, four main lines and a description
        /// with its shadow, ten draws in all.
        /// </summary>
        private void DrawHighlights()
        {
            for (int i = 0; i < _highlightList.Count; i++)
            {
                if (_highlightList[i].isActive == true)
                {
                    // Every shadow line is shifted 3 units right and down from its main line.
                    var shadowOffset = new Vector2(3f, 3f);

                    // Draw Shadow
                    _spriteBatch.Draw(_highlightLineTexture,
                                        _highlightList[i].lineTopOrigin + shadowOffset,
                                        null,
                                        _highlightList[i].shadowColor,
                                        0f,
                                        Vector2.Zero,
                                        _highlightList[i].lineTopScale,
                                        SpriteEffects.None,
                                        0f
                                     );

                    _spriteBatch.Draw(_highlightLineTexture,
                                        _highlightList[i].lineBottomOrigin + shadowOffset,
                                        null,
                                        _highlightList[i].shadowColor,
                                        0f,
                                        Vector2.Zero,
                                        _highlightList[i].lineBottomScale,
                                        SpriteEffects.None,
                                        0f
                                     );

                    // The vertical sides are the same texture rotated 90 degrees; the scale's X
                    // multiplies the texture along its length, so it holds the rectangle's height.
                    _spriteBatch.Draw(_highlightLineTexture,
                                        _highlightList[i].lineLeftOrigin + shadowOffset,
                                        null,
                                        _highlightList[i].shadowColor,
                                        MathHelper.ToRadians(90),
                                        _highlightLineOffset,
                                        _highlightList[i].lineLeftScale,
                                        SpriteEffects.None,
                                        0f
                                     );

                    // Unlike the left side, this line pivots on the texture's corner rather than
                    // its centre.
                    _spriteBatch.Draw(_highlightLineTexture,
                                        _highlightList[i].lineRightOrigin + shadowOffset,
                                        null,
                                        _highlightList[i].shadowColor,
                                        MathHelper.ToRadians(90),
                                        Vector2.Zero,
                                        _highlightList[i].lineRightScale,
                                        SpriteEffects.None,
                                        0f
                                     );

                    // Draw Main

                    _spriteBatch.Draw(_highlightLineTexture,
                                        _highlightList[i].lineTopOrigin,
                                        null,
                                        _highlightList[i].color,
                                        0f,
                                        Vector2.Zero,
                                        _highlightList[i].lineTopScale,
                                        SpriteEffects.None,
                                        0f
                                     );

                    _spriteBatch.Draw(_highlightLineTexture,
                                        _highlightList[i].lineBottomOrigin,
                                        null,
                                        _highlightList[i].color,
                                        0f,
                                        Vector2.Zero,
                                        _highlightList[i].lineBottomScale,
                                        SpriteEffects.None,
                                        0f
                                     );

                    // Rotated about the texture centre, via _highlightLineOffset, as its shadow
                    // is.
                    _spriteBatch.Draw(_highlightLineTexture,
                                        _highlightList[i].lineLeftOrigin,
                                        null,
                                        _highlightList[i].color,
                                        MathHelper.ToRadians(90),
                                        _highlightLineOffset,
                                        _highlightList[i].lineLeftScale,
                                        SpriteEffects.None,
                                        0f
                                     );

                    _spriteBatch.Draw(_highlightLineTexture,
                                        _highlightList[i].lineRightOrigin,
                                        null,
                                        _highlightList[i].color,
                                        MathHelper.ToRadians(90),
                                        Vector2.Zero,
                                        _highlightList[i].lineRightScale,
                                        SpriteEffects.None,
                                        0f
                                     );

                    // Draw Popup
                    var textTempPos = _highlightList[i].descLoc;
                    // The description's shadow is shifted 2 units, less than the 3 used for the
                    // lines.
                    textTempPos.X += 2;
                    textTempPos.Y += 2;
                    // The description keeps a fixed scale of 1.2; only its alpha follows the
                    // pulse.
                    _spriteBatch.DrawString(_spriteFontPopups,  // font
                                            _highlightList[i].desc, // text
                                            textTempPos,            // pos
                                            _highlightList[i].shadowColor, // color
                                            0f,                     // rotation
                                            Vector2.Zero,           // origin
                                            1.2f,                   // scaling
                                            SpriteEffects.None,     // SpriteEffects
                                            0f                      // depth
                                            );

                    _spriteBatch.DrawString(  _spriteFontPopups,
                                              _highlightList[i].desc,
                                              _highlightList[i].descLoc,
                                              _highlightList[i].color,
                                              0f,
                                              Vector2.Zero,
                                              1.2f,
                                              SpriteEffects.None,
                                              0f
                                           );
                }
            }
        }
        #endregion

        #region Adding FX Methods
        /// <summary>
        /// Each particle gets its own random speed and angle; if the pool fills up partway, the
        /// rest are dropped.
        /// </summary>
        private void AddExplosion(Vector2 explosionPos, int numberOfParticles, float size, float maxAge, Color col)
        {
            for (int i = 0; i < numberOfParticles; i++)
                AddExplosionParticle(explosionPos, size, maxAge, col);
        }

        private void AddExplosionParticle(Vector2 explosionPos, float explosionSize, float maxAge, Color col)
        {
            ParticleData p = new ParticleData();

            p.isActive = true;
            p.originalPosition = explosionPos;
            p.currentPosition = p.originalPosition;
            p.currentAge = 0;
            p.maxAge = maxAge;
            p.scaling = 1f;
            p.modColor = col;

            // The speed is NextFloat scaled by explosionSize, so the spread of the explosion
            // depends on the range RandomHelper returns.
            float speed = (RandomHelper.NextFloat() * explosionSize);
            Vector2 direction = new Vector2(speed, 0);
            // A whole number of degrees from NextInt(360), turned to radians, then used to rotate
            // the (speed,0) vector about Z.
            float angle = MathHelper.ToRadians(RandomHelper.NextInt(360));
            direction = Vector2.Transform(direction, Matrix.CreateRotationZ(angle));
            // Direction holds the total displacement over a full lifetime rather than a velocity
            // per second, because UpdateParticles multiplies it by the age ratio, not by seconds.
            p.direction = direction * 1.1f;
            // Opposes the direction, so the particle slows as it ages: at the end of its life it
            // has moved 0.975 times its direction (1 - 0.5 * 0.05).
            p.acceleration = -(p.direction) * .05f; // Just a constant - experiment

            bool found = false;
            // Reuses the first inactive slot so the list does not grow while old particles can be
            // recycled.
            for (int i = 0; i < _particleListForExplosions.Count; i++)
            {
                if (_particleListForExplosions[i].isActive == false)
                {
                    found = true;
                    _particleListForExplosions[i] = p; // Store to list (It is still a struct which means it will copy the value, thank god)
                    break;
                }
            }
            // When every slot is active and the list has reached the Dashboard cap, the new
            // particle is dropped without notice.
            if (!found)
            {
                if (_particleListForExplosions.Count < Dashboard.maximumConcurrentParticles)
                    _particleListForExplosions.Add(p);
            }
        }

        /// <summary>
        /// isWorthMoney is accepted but not stored in the entry.
        /// </summary>
        private void AddText(Vector2 startPos, Vector2 direction, float speed, string text, float maxAge, float startScale, float maxExtraScale, Color col, bool isWorthMoney)
        {
            // TextData is a class, so a new object is made for each text, and the list keeps a
            // reference to it.
            TextData t = new TextData();

            t.isActive = true;
            t.originalPosition = startPos;
            t.currentPosition = t.originalPosition;
            t.direction = direction;
            t.speed = speed;
            t.text = text;
            t.currentAge = 0;
            t.maxAge = maxAge;
            t.startScale = startScale;
            t.currentScale = startScale;
            t.maxExtraScale = maxExtraScale;
            t.color = col;
            // The shadow starts opaque black; UpdateTexts fades its alpha with the text's.
            t.shadowColor = Color.Black;

            bool found = false;
            // The first inactive entry is replaced with the new object rather than reused field by
            // field.
            for (int i = 0; i < _textList.Count; i++)
            {
                if (_textList[i].isActive == false)
                {
                    found = true;
                    _textList[i] = t;
                    break;
                }
            }
            // When all entries are active and the cap is reached, the text is dropped without
            // notice.
            if (!found)
            {
                if (_textList.Count < Dashboard.maximumConcurrentTexts)
                    _textList.Add(t);
            }
        }
        /// <summary>
        /// Compares by reference, because TextData is a class: an entry is replaced only when it is
        /// the same object, otherwise the text is appended while under the cap.
        /// </summary>
        private void AddText(ref TextData textData)
        {
            bool found = false;
            for (int i = 0; i < _textList.Count; i++)
            {
                if (_textList[i] == textData)
                {
                    found = true;
                    _textList[i] = textData;
                    break;
                }
            }
            if (!found)
            {
                if (_textList.Count < Dashboard.maximumConcurrentTexts)
                    _textList.Add(textData);
            }
        }

        /// <summary>
        /// Returns the slot index where the highlight was stored, or -1 when all 32 slots are taken
        /// and active.
        /// </summary>
        private int AddHighlight(Rectangle rect, float freq, float maxAge, float maxExtraScale, Color color, string desc, Vector2 descLoc)
        {
            int index = 0;
            var h = new HighlightData();
            h.isActive = true;
            h.deletionIsRequested = false;
            h.currentAge = 0;
            h.maxAge = maxAge;
            h.pulseFreq = freq;
            // currentScale and maxExtraScale are updated by UpdateHighlights, but the line sizes
            // drawn come from the four line scale vectors below.
            h.currentScale = 1f;
            h.maxExtraScale = maxExtraScale;
            h.color = color;
            // A dark, fully opaque grey; its alpha is rewritten each frame from the pulse.
            h.shadowColor = new Color(20, 20, 20, 255);

            // Set Origins
            h.lineTopOrigin = new Vector2(rect.Left, rect.Top);
            // The Y scale of 1 keeps the texture's own thickness; X stretches it along the
            // rectangle's width.
            h.lineTopScale = new Vector2(rect.Width, 1);
            // Raised 6 units above the rectangle's bottom edge.
            h.lineBottomOrigin = new Vector2(rect.Left, rect.Bottom - 6);
            h.lineBottomScale = new Vector2(rect.Width, 1);
            // The vertical lines are placed 2 units right and down of their corners before the 90
            // degree rotation in DrawHighlights.
            h.lineLeftOrigin = new Vector2(rect.Left + 2, rect.Top + 2);
            h.lineLeftScale = new Vector2(rect.Height, 1);
            h.lineRightOrigin = new Vector2(rect.Right + 2, rect.Top + 2);
            h.lineRightScale = new Vector2(rect.Height, 1);

            // Popups
            h.desc = desc;
            h.descLoc = descLoc;

            bool found = false;
            // A slot is reused only once its previous highlight has become inactive, so a handle
            // kept past that point may later point at a new highlight.
            for (int i = 0; i < _highlightList.Count; i++)
            {
                if (_highlightList[i].isActive == false)
                {
                    found = true;
                    _highlightList[i] = h;
                    index = i;
                    break;
                }
            }
            if (!found)
            {
                // A fixed cap of 32, separate from the Dashboard caps used for texts and
                // particles.
                if (_highlightList.Count < 32)
                {
                    _highlightList.Add(h);
                    index = _highlightList.Count - 1;
                }
                else
                {
                    index = -1;
                }
            }

            // Return the index of where this highlight was set
            return index;
        }
        #endregion

        #region Mics Methods

        #region Base Methods
        /// <summary>
        /// TextData is a class, so each entry is changed in place through the local variable.
        /// </summary>
        private void UpdateTexts(float elapsedTime)
        {
            for (int i = 0; i < _textList.Count; i++)
            {
                var text = _textList[i];
                if (text.isActive == true)
                {
                    // Ages are in seconds, because elapsedTime comes from
                    // ElapsedGameTime.TotalSeconds.
                    text.currentAge += elapsedTime;

                    // Reactivate Loop
                    if (text.currentAge > text.maxAge)
                    {
                        text.isActive = false;
                        // Skipping the write-back below is harmless here, because the flag was set
                        // on the shared object itself.
                        continue;
                    }

                    // Once the age is past maxAge the loop continues above, so the ratio seen here
                    // is never above 1.
                    float ageRatio = text.currentAge / text.maxAge; // Between 0~1

                    // Update Position
                    if (text.speed != 0)
                    {
                        Vector2 moveDist = text.speed * text.direction;
                        // Speed times direction is a velocity per second, e.g. speed 50 with
                        // direction (0,-1) moves 50 units in one second.
                        text.currentPosition += moveDist * elapsedTime;
                    }

                    // Update Scale
                    text.currentScale = text.startScale + text.maxExtraScale * ageRatio;

                    // Update Alpha
                    text.color.A = (byte)(255 - (255 * Math.Pow(ageRatio, 2)));
                    // Alpha falls off quadratically: at half of maxAge it is 255 - 63.75, stored
                    // as 191, and it reaches 0 at the end.
                    text.shadowColor.A = (byte)(255 - (255 * Math.Pow(ageRatio, 2)));
                }
                _textList[i] = text;
            }
        }

        /// <summary>
        /// The exit checks run before pulse is recomputed, so they test the previous frame's pulse;
        /// a new entry starts with pulse 0 and cannot end on its first update.
        /// </summary>
        private void UpdateHighlights(float elapsedTime)
        {
            for (int i = 0; i < _highlightList.Count; i++)
            {
                var h = _highlightList[i];
                if (h.isActive == true)
                {
                    h.currentAge += elapsedTime;

                    // Ends an expired highlight only near the top of its pulse (above 0.9), where
                    // the colour is almost transparent, so it does not vanish while bright.
                    if ((h.currentAge > h.maxAge) && (h.pulse > 0.9f))
                    {
                        h.isActive = false;
                        // HighlightData is a struct, so the change must be written back before
                        // continue skips the write at the end of the loop.
                        _highlightList[i] = h;
                        continue;
                    }
                    else if ((h.deletionIsRequested == true) &&
                             (h.pulse > 0.9f))
                    {
                        // A requested deletion waits for the same faint point in the pulse as
                        // expiry does.
                        h.isActive = false;
                        _highlightList[i] = h;
                        continue;
                    }

                    // The pulse go between 0~1 (animate from negative pi ~ positive pi)                    
                    h.pulse = (float)(Math.Cos(h.currentAge * h.pulseFreq) + 1) / 2;

                    // Update Scale
                    h.currentScale = 1f + (h.maxExtraScale * h.pulse);

                    // Update Alpha - lerp between fully visible and faint
                    h.color.A = (byte)MathHelper.Lerp(255f, 10f, h.pulse);
                    // Pulse 1 gives alpha 10 and pulse 0 gives 255; because cos(0) is 1, a new
                    // highlight starts faint and becomes opaque half a cycle later.
                    h.shadowColor.A = (byte)MathHelper.Lerp(255f, 10f, h.pulse);                    
                }
                // Writes the updated copy back; without it the struct changes would be lost.
                _highlightList[i] = h;
            }
        }

        /// <summary>
        /// ParticleData is a struct, so every change is made on a copy and written back to the
        /// list.
        /// </summary>
        private void UpdateParticles(float elapsedTime)
        {
            for (int i = _particleListForExplosions.Count - 1; i >= 0; i--)
            {
                var ex = _particleListForExplosions[i];
                if (ex.isActive == true)
                {
                    ex.currentAge += elapsedTime;

                    // Make it deactive when its age is out
                    if (ex.currentAge > ex.maxAge)
                    { // Deactivation
                        ex.isActive = false;
                        // Written back before continue, because the write at the end of the loop
                        // is skipped.
                        _particleListForExplosions[i] = ex;
                        continue;
                    }

                    // Update Position
                    var timeRatio = (ex.currentAge / ex.maxAge);
                    // Position follows 0.5*a*t^2 + d*t from the origin, with t the age ratio from
                    // 0 to 1; e.g. direction length 55 gives 53.6 units travelled by the end.
                    ex.currentPosition = (0.5f * ex.acceleration * timeRatio * timeRatio) + (ex.direction * timeRatio) + ex.originalPosition;

                    // Update Alpha
                    float ageAlpha = 1 - timeRatio;
                    // Alpha falls linearly from full to zero over the particle's life, using the 1
                    // - timeRatio value.
                    ex.modColor = new Color(ex.modColor.R, ex.modColor.G, ex.modColor.B, ageAlpha);

                    // Update Scale
                    // First Get the distance from origin (distance becomes smalled as it gets older)
                    float distance = (ex.currentPosition - ex.originalPosition).Length();
                    // Grows with distance travelled: 0.25 at the origin and 1.0 at 150 units, e.g.
                    // 53.6 units gives about 0.52.
                    ex.scaling = (50 + distance) / (50 + 150);
                }
                // Stores the updated copy; inactive entries are written back unchanged.
                _particleListForExplosions[i] = ex;
            }
        }
        #endregion

        #endregion

        #region Struct/Class to hold data

        /// <summary>
        /// A class rather than a struct, so list entries are shared objects that Update methods
        /// change in place.
        /// </summary>
        class TextData
        {
            public bool isActive;
            public string text;
            public float currentAge;
            /// <summary>
            /// The lifetime in seconds; once currentAge passes it the entry becomes inactive and
            /// its slot can be reused.
            /// </summary>
            public float maxAge;
            public Vector2 currentPosition;
            public Vector2 originalPosition;

            /// <summary>
            /// A direction that is multiplied by speed to give units per second.
            /// </summary>
            public Vector2 direction;
            public float speed;

            public float startScale;
            public float currentScale;
            /// <summary>
            /// The scale added by the end of life; currentScale runs linearly from startScale to
            /// startScale plus this.
            /// </summary>
            public float maxExtraScale;
            public Color color;
            public Color shadowColor;
        }

        /// <summary>
        /// Stored by value, so every change must be written back with the list indexer.
        /// </summary>
        struct HighlightData
        {
            public bool isActive;
            /// <summary>
            /// Set by DeleteEffect_Highlight; honoured only once the pulse is above 0.9.
            /// </summary>
            public bool deletionIsRequested;
            public float currentAge;
            public float maxAge;

            /// <summary>
            /// The angular rate, in radians per second, fed to the cosine that drives the pulse.
            /// </summary>
            public float pulseFreq;
            /// <summary>
            /// Runs from 0 to 1; 1 is the faintest and largest point of the pulse.
            /// </summary>
            public float pulse;

            public Vector2 lineTopOrigin;
            public Vector2 lineBottomOrigin;
            public Vector2 lineLeftOrigin;
            public Vector2 lineRightOrigin;

            /// <summary>
            /// X stretches the texture along the line's length; Y is the thickness factor, always 1
            /// as set by AddHighlight.
            /// </summary>
            public Vector2 lineTopScale;
            public Vector2 lineBottomScale;
            public Vector2 lineLeftScale;
            public Vector2 lineRightScale;

            public float currentScale;
            public float maxExtraScale;
            public Color color;
            public Color shadowColor;

            public string desc;
            public Vector2 descLoc; // right below origin
        }

        /// <summary>
        /// Stored by value; its slot counts as free whenever isActive is false.
        /// </summary>
        struct ParticleData
        {
            public bool isActive;
            public float currentAge;
            public float maxAge;
            public Vector2 currentPosition;
            public Vector2 originalPosition;

            /// <summary>
            /// Always set to -0.05 times direction, so the particle slows as it moves.
            /// </summary>
            public Vector2 acceleration;
            /// <summary>
            /// The full displacement at an age ratio of 1 before the pull of the acceleration, not
            /// a speed per second.
            /// </summary>
            public Vector2 direction;

            /// <summary>
            /// Derived each update from the distance from originalPosition.
            /// </summary>
            public float scaling;
            public Color modColor;
        }

        #endregion
    }
}
