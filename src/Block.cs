/*
 * Defines a physics-backed block that is built from a material, a shape and a personality, then
 * drawn from a shared sprite sheet or from a generated texture. The constructor creates the
 * physics body and collision geometry and wires collision events. Load must run after it: Load
 * picks the sprite name, the per-tile scale and origins, the animation controller and the eyes.
 * Each frame, Update periodically re-evaluates a facial expression from bombs, level status, the
 * threshold area, speed and ropes. That expression feeds both the sprite lookup and the scoring
 * done when a block leaves the threshold. Draw renders one sprite per stored origin, with optional
 * background, eyes and letter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Factories;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;
using SpriteSheetRuntime;
using ProjectMercury.Renderers;
using ProjectMercury.Emitters;
using ProjectMercury;

namespace PhysicsDemolition
{
    /// <summary>
    /// An actor whose body shape follows BlockStyle and whose look, scoring and reactions follow
    /// BlockPersonality; the gerbil personalities carry expression and animation state, while plank
    /// and letter blocks are drawn statically.
    /// </summary>
    public class Block : Actor
    {
        /// <summary>
        /// Countdown to the next spark emission while the trail started by OnHitByBombStrongly is
        /// active.
        /// </summary>
        protected float _particleTrailEmitTimer;
        /// <summary>
        /// Remaining lifetime of the whole spark trail; when it drops below zero the trail stops
        /// and both timers are re-armed.
        /// </summary>
        protected float _particleTrailEmitTotalDuration;
        protected bool _particleTrailActive;

        /// <summary>
        /// Full block size in world units, as passed to the physics factories.
        /// </summary>
        protected float _blockWidth;
        protected float _blockHeight;
        /// <summary>
        /// Size of one tile of a grid sprite such as "3x1"; equals the full block size for
        /// single-image configurations. SetTextureRectangleScale scales each sprite to this size.
        /// </summary>
        private float _blockWidthSingle;
        private float _blockHeightSingle;
        /// <summary>
        /// Set by SetTextureRectangleScale; when true, Draw first paints the named background
        /// sprite, tinted with _color, under every tile.
        /// </summary>
        private bool _blockUsesBackground;
        private string _blockBackgroundImageName;

        protected BlockStyle _blockStyle;
        protected BlockPersonality _blockPersonality;

        public BlockStyle BlockStyle { get { return _blockStyle; } }
        public BlockPersonality BlockPersonality { get { return _blockPersonality; } }
        public ExpressionState ExpressionState { get { return _expressionState; } }

        private ExpressionState _expressionStateBacker;
        /// <summary>
        /// Setting a different value tells the animation controller about the transition from the
        /// old state to the new one, passing the current color and config strings. Assigning the
        /// same value changes nothing. The backing field is updated either way, after the trigger
        /// runs.
        /// </summary>
        protected ExpressionState _expressionState
        {
            get { return _expressionStateBacker; }
            set
            {
                if (_expressionStateBacker != value)
                {
                    if (_animationController != null) _animationController.Trigger(_expressionStateBacker, value, _imageColorString, _imageConfigString); 
                }
                _expressionStateBacker = value;
            }
        }
        /// <summary>
        /// Starts at the full delay, so the first expression evaluation in Update happens one delay
        /// after creation; Load sets Idle directly before that.
        /// </summary>
        protected float _expressionSetTimer = Dashboard.DelayBetweenExpressionSets;

        /// <summary>
        /// Sprite name of the normal-map image: the main sprite name with "_Map" appended.
        /// </summary>
        protected string _imageNameMainNormalMap { get { return _imageNameMain + "_Map"; } }
        /// <summary>
        /// Builds the sprite-sheet key from color, expression and config. A grid config, recognised
        /// by an "x" as its second character (for example "2x1"), maps to the single "1x1" tile,
        /// because grid blocks are drawn as repeated tiles. Any other config, such as "Circle" or
        /// "BarLong", is used whole. The config string must have at least two characters.
        /// </summary>
        protected string _imageNameMain
        {
            get 
            {
                if (_imageConfigString.Substring(1, 1) == "x")
                {
                    return _imageColorString + _imageExpressionString + "1x1";
                }
                else
                {
                    return _imageColorString + _imageExpressionString + _imageConfigString;
                }
            }
        }

        protected Color _color;
        protected Color _borderColor;
        protected char _letter;
        protected Vector2 _letterScale;
        protected Vector2 _letterOrigin;
        protected LineBrush _lineBrush;

        protected string _imageColorString;
        protected string _imageExpressionString;
        /// <summary>
        /// Exposes the expression part of the sprite name so the animation controller can read it.
        /// </summary>
        public string ImageExpressionString { get { return _imageExpressionString; } }   // used by animation controller
        protected string _imageConfigString;

        /// <summary>
        /// One origin per drawn copy of the sprite; Draw renders the sprite once for each entry,
        /// all at the same position, so differing origins shift the copies apart.
        /// </summary>
        private List<Vector2> _blockOriginList = new List<Vector2>();

        /// <summary>
        /// Created only for the Gerbil personality; every use of it checks for null.
        /// </summary>
        private Eyes _eyes;

        /// <summary>
        /// Base points for the block. Load raises it for larger gerbil grids and for IronGerbil,
        /// and scoring multiplies it by the combo counter.
        /// </summary>
        protected int _score = 10;
        protected bool _hasScored;

        ///////////////////////////////////////////////

        public Block(string tagName, float x, float y, float blockWidth, float blockHeight, BlockStyle blockStyle
                    , Material blockMaterial, float massOverride, Color color, Color borderColor
                    , bool isFailureBlock, bool isIgnoredByThreshold
                    , BlockPersonality blockPersonality, char? letter
                    , PhysicsSimulator physicsSimulator, GameScreen gameScreen, ScreenManager screenManager, FarseerGames.FarseerPhysics.CollisionCategory collisionCategory)
            : base(tagName, x, y, physicsSimulator, gameScreen, screenManager)
        {
            // Drawing is enabled from the start; Draw returns at once whenever this flag is false.
            _supportsDrawing = true;

            _isFailureBlock = isFailureBlock;

            float mass;
            float friction;
            float restitution;

            // Each material sets a mass, a friction and a restitution; friction is 1.0 for every
            // material, and only Rubber and Wood bounce. An unknown material throws before any
            // body exists.
            switch (blockMaterial)
            {
                case Material.Rubber: mass = 0.2f; friction = 1.0f; restitution = 0.4f; break;
                case Material.Wood: mass = 0.8f; friction = 1.0f; restitution = 0.1f; break;
                case Material.Brick: mass = 0.9f; friction = 1.0f; restitution = 0.00f; break;
                case Material.Stone: mass = 1.0f; friction = 1.0f; restitution = 0.00f; break;
                case Material.Steel: mass = 1.1f; friction = 1.0f; restitution = 0.00f; break;
                case Material.Lead: mass = 2.8f; friction = 1.0f; restitution = 0.00f; break;
                default: throw new Exception("Material not known");
            }

            // A positive override replaces the material mass; zero or a negative value keeps the
            // material mass. For example, Wood with override 3 gives mass 3, friction 1.0 and
            // restitution 0.1.
            if (massOverride > 0)
            {
                mass = massOverride;
            }

            _blockWidth = blockWidth;
            _blockHeight = blockHeight;
            _blockStyle = blockStyle;
            _color = color;
            _borderColor = borderColor;

            // The body shape follows the style; a circle uses half the width as its radius and
            // ignores the height. Any other style throws here, so later branches on the style only
            // see these three.
            if (blockStyle == BlockStyle.Rectangle)
            {
                _body = BodyFactory.Instance.CreateRectangleBody(_physicsSimulator, blockWidth, blockHeight, mass);
            }
            else if (blockStyle == BlockStyle.Pyramid)
            {
                _body = BodyFactory.Instance.CreatePolygonBody(_physicsSimulator, Vertices.CreateSimplePyramid(blockWidth, blockHeight), mass);
            }
            else if (blockStyle == BlockStyle.Circle)
            {
                _body = BodyFactory.Instance.CreateCircleBody(_physicsSimulator, blockWidth / 2f, mass);
            }
            else
            {
                throw new Exception("BlockStyle not known");
            }

            _body.Position = _position;
            // Sets the body's minimum velocity and copies the failure and threshold flags onto the
            // body. Draw and SetExpressionState later read these flags back from _body.
            _body.MinimumVelocity = 5f;
            _body.Tag = _tagName;
            _body.IsFailure = _isFailureBlock;
            _body.IsIgnoredByThreshold = isIgnoredByThreshold;

            // Under the AABB narrow phase every style gets a plain rectangle geometry of the block
            // size, even pyramids and circles. Under GJK the geometry matches the body shape: a
            // pyramid is offset by its centroid, and a circle is approximated with 16 edges.
            if (PhysicsSimulator.NarrowPhaseCollider == NarrowPhaseCollider.AABB)
            {
                _geom = GeomFactory.Instance.CreateRectangleGeom(_physicsSimulator, _body, blockWidth, blockHeight);
            }
            else if (PhysicsSimulator.NarrowPhaseCollider == NarrowPhaseCollider.GJK)
            {
                if (blockStyle == BlockStyle.Rectangle)
                {
                    _geom = GeomFactory.Instance.CreatePolygonGeom(_physicsSimulator, _body, Vertices.CreateSimpleRectangle(blockWidth, blockHeight), 0f);
                }
                else if (blockStyle == BlockStyle.Pyramid)
                {
                    Vertices vertices = Vertices.CreateSimplePyramid(blockWidth, blockHeight);
                    Vector2 originTriangle = vertices.GetCentroid();
                    _geom = GeomFactory.Instance.CreatePolygonGeom(_physicsSimulator, _body, Vertices.CreateSimplePyramid(blockWidth, blockHeight), originTriangle, 0f, 0f);
                }
                else if (blockStyle == BlockStyle.Circle)
                {
                    _geom = GeomFactory.Instance.CreateCircleGeom(_physicsSimulator, _body, blockWidth / 2f, 16, Vector2.Zero, 0f, 0f);
                }
            }
            else
            {
                throw new Exception("Narrow phase collider not known");
            }

            // Material friction and restitution live on the geometry, not the body, so they are
            // applied only after the geometry exists.
            _geom.FrictionCoefficient = friction;
            _geom.RestitutionCoefficient = restitution;
            _geom.Tag = _tagName;

            _blockPersonality = blockPersonality;
            // A Letter block needs a non-null letter; the cast from char? throws when it is null.
            if (_blockPersonality == BlockPersonality.Letter)
            {
                _letter = (char)letter;
            }

            // Only plain Gerbil blocks get eyes; FailureGerbil and IronGerbil get none.
            if (_blockPersonality == BlockPersonality.Gerbil)
            {
                _eyes = new Eyes(this, _screenManager, _gameScreen);
            }

            // The geometry is placed in the given category and collides with that same category.
            _geom.CollisionCategories = collisionCategory;
            _geom.CollidesWith = collisionCategory;

            // Collision and separation events are routed to the Actor handlers OnCollision and
            // OnSeparation.
            _geom.OnCollision += new CollisionEventHandler(OnCollision);
            _geom.OnSeparation += new SeparationEventHandler(OnSeparation);
        }

        ///////////////////////////////////////////////

        public override void Load(Texture2D texture, Vector2? useThisNonCenterOrigin = null)
        {
            // Runs the base load first; the personality branches below then overwrite its texture,
            // origin and scale.
            base.Load(texture, useThisNonCenterOrigin);

            Color lineColor = Color.Blue;
            lineColor.A = 128;
            _lineBrush = new LineBrush(4, lineColor);
            _lineBrush.Load(Game1.GraphicsDevice);

            // An animation controller exists only for Gerbil and FailureGerbil. The
            // _expressionState setter and Draw skip animation when it is null, so IronGerbil,
            // Plank and Letter never animate.
            if (_blockPersonality == BlockPersonality.Gerbil || _blockPersonality == BlockPersonality.FailureGerbil)
            {
                _animationController = new AnimationController(_screenManager.AnimationRepository, this);
            }
            else
            {
                _animationController = null;
            }

            // Each gerbil branch follows the same order: set the Idle expression, set the color,
            // expression and config strings, derive the single-tile size, then look up the sprite.
            // The order matters because SetTextureRectangleScale reads both _imageNameMain and the
            // single-tile size.
            if (_blockStyle == BlockStyle.Rectangle)
            {
                if (_blockPersonality == BlockPersonality.Letter)
                {
                    // Letter blocks do not use the sprite sheet. They get a generated bordered
                    // rectangle texture of the block size, drawn at scale 1 around its centre.
                    _texture = DrawingHelper.CreateRectangleTexture(Game1.GraphicsDevice, (int)_blockWidth, (int)_blockHeight, 2, 0, 0, _color, _borderColor);
                    _origin = new Vector2(_blockWidth / 2, _blockHeight / 2);
                    _scale = Vector2.One;

                    // Stretches the large menu font's glyph to fill the block on each axis
                    // separately. For example, a 60x60 block and a glyph measuring 30x40 give a
                    // letter scale of (2, 1.5).
                    Vector2 letterSize = _gameScreen.ScreenManager.SpriteFonts.MenuSpriteFontLarge.MeasureString(_letter.ToString());
                    float scaleX = _blockWidth / letterSize.X;
                    float scaleY = _blockHeight / letterSize.Y;
                    _letterScale = new Vector2(scaleX, scaleY);
                    _letterOrigin = new Vector2(letterSize.X / 2, letterSize.Y / 2);
                }
                else if (_blockPersonality == BlockPersonality.Gerbil)
                {
                    // Assigning _expressionState here, before _imageColorString is set, means any
                    // animation trigger fired by this change receives the color string as it was
                    // before this branch.
                    _expressionState = ExpressionState.Idle;
                    _imageColorString = "Teal";
                    _imageExpressionString = _expressionState.ToTextureString();
                    // Picks the grid config such as "2x1" and, by reference, raises _score for
                    // blocks two or three tiles long.
                    _imageConfigString = GetImageConfigStringAndScoreGerbil(BlockStyle.Rectangle, _blockWidth, _blockHeight, ref _score);

                    SetBlockWidthHeightSingle();

                    SetTextureRectangleScale(true, "Gerbil_Background_Norm");
                }
                else if (_blockPersonality == BlockPersonality.IronGerbil)
                {
                    _expressionState = ExpressionState.Idle;
                    _imageColorString = "Iron";
                    _imageExpressionString = _expressionState.ToTextureString();
                    _imageConfigString = GetImageConfigStringAndScoreGerbil(BlockStyle.Rectangle, _blockWidth, _blockHeight, ref _score);

                    SetBlockWidthHeightSingle();

                    SetTextureRectangleScale(false, null);
                }
                else if (_blockPersonality == BlockPersonality.Plank)
                {
                    _imageColorString = string.Empty;
                    _imageExpressionString = string.Empty;
                    // Planks have empty color and expression strings, so their sprite name is just
                    // the bar config, for example "BarLong".
                    _imageConfigString = GetImageConfigStringPlank(_blockWidth, _blockHeight);

                    SetBlockWidthHeightSingle();

                    SetTextureRectangleScale(false, null);
                }
                else if (_blockPersonality == BlockPersonality.FailureGerbil)
                {
                    _expressionState = ExpressionState.Idle;
                    _imageColorString = "Red";
                    _imageExpressionString = _expressionState.ToTextureString();
                    _imageConfigString = GetImageConfigStringAndScoreGerbil(BlockStyle.Rectangle, _blockWidth, _blockHeight, ref _score);

                    SetBlockWidthHeightSingle();

                    SetTextureRectangleScale(true, "Gerbil_Background_Norm");
                }
            }
            else if (_blockStyle == BlockStyle.Pyramid)
            {
                if (_blockPersonality == BlockPersonality.Gerbil)
                {
                    _expressionState = ExpressionState.Idle;
                    _imageColorString = "Teal";
                    _imageExpressionString = _expressionState.ToTextureString();
                    _imageConfigString = GetImageConfigStringAndScoreGerbil(BlockStyle.Pyramid, _blockWidth, _blockHeight, ref _score);

                    SetBlockWidthHeightSingle();

                    SetTextureRectangleScale(true, "Gerbil_Background_Pyramid");
                }
                else if (_blockPersonality == BlockPersonality.FailureGerbil)
                {
                    _expressionState = ExpressionState.Idle;
                    _imageColorString = "Red";
                    _imageExpressionString = _expressionState.ToTextureString();
                    _imageConfigString = GetImageConfigStringAndScoreGerbil(BlockStyle.Pyramid, _blockWidth, _blockHeight, ref _score);

                    SetBlockWidthHeightSingle();

                    SetTextureRectangleScale(true, "Gerbil_Background_Pyramid");
                }
            }
            else if (_blockStyle == BlockStyle.Circle)
            {
                if (_blockPersonality == BlockPersonality.Gerbil)
                {
                    _expressionState = ExpressionState.Idle;
                    _imageColorString = "Teal";
                    _imageExpressionString = _expressionState.ToTextureString();
                    _imageConfigString = GetImageConfigStringAndScoreGerbil(BlockStyle.Circle, _blockWidth, _blockHeight, ref _score);

                    SetBlockWidthHeightSingle();

                    SetTextureRectangleScale(true, "Gerbil_Background_Circle");
                }
                else if (_blockPersonality == BlockPersonality.IronGerbil)
                {
                    _expressionState = ExpressionState.Idle;
                    _imageColorString = "Iron";
                    _imageExpressionString = _expressionState.ToTextureString();
                    _imageConfigString = GetImageConfigStringAndScoreGerbil(BlockStyle.Circle, _blockWidth, _blockHeight, ref _score);

                    SetBlockWidthHeightSingle();

                    SetTextureRectangleScale(false, null);
                }
            }
            else
            {
                throw new Exception("BlockStyle not known");
            }

            // Rectangle gerbils of every kind get their origins from AddToOriginList, using the
            // config string and the sprite rectangle just set; every other block draws one copy at
            // its single origin. _rectangle has a value here because the gerbil branches above set
            // it through SetTextureRectangleScale.
            if (_blockStyle == BlockStyle.Rectangle)
            {
                if (_blockPersonality == BlockPersonality.Gerbil || _blockPersonality == BlockPersonality.IronGerbil || _blockPersonality == BlockPersonality.FailureGerbil)
                {
                    AddToOriginList(_blockOriginList, _imageConfigString, _rectangle.Value, Vector2.Zero);
                }
                else
                {
                    _blockOriginList.Add(_origin);
                }
            }
            else
            {
                _blockOriginList.Add(_origin);
            }

            // With this cleared, DrawNormalMap returns without drawing.
            _supportsNormalMap = false;

            // IronGerbil gets 10 points on top of any grid bonus. For example, a 60x30 iron block
            // scores 10 base plus 10 for "2x1" plus 10, which is 30.
            if (_blockPersonality == BlockPersonality.IronGerbil)
            {
                _score += 10;
            }

            // Eyes are loaded after the texture and scale are final, so they match the block's
            // sprite.
            if (_eyes != null)
            {
                _eyes.Load(_texture, _scale, _imageConfigString);
            }
        }

        /// <summary>
        /// Splits the block into equal tiles when the config is a grid "NxM", reading single digits
        /// at positions 0 and 2. For example, "3x1" on a 90x30 block gives tiles of 30x30. Non-grid
        /// configs keep the full size.
        /// </summary>
        private void SetBlockWidthHeightSingle()
        {
            if (_imageConfigString.Substring(1, 1) == "x")
            {
                float xReps = Convert.ToInt32(_imageConfigString.Substring(0, 1));
                float yReps = Convert.ToInt32(_imageConfigString.Substring(2, 1));
                _blockWidthSingle = _blockWidth / xReps;
                _blockHeightSingle = _blockHeight / yReps;
            }
            else
            {
                _blockWidthSingle = _blockWidth;
                _blockHeightSingle = _blockHeight;
            }
        }

        /// <summary>
        /// Points the block at the shared sprite sheet and scales the sprite rectangle to one tile.
        /// For example, a 64x64 sprite drawn as a 30x30 tile gets a scale of about (0.47, 0.47).
        /// The origin is the sprite centre, so rotation turns about the middle.
        /// </summary>
        private void SetTextureRectangleScale(bool hasBackground, string backgroundTextureName)
        {
            _texture = _screenManager.GlobalSpriteSheet.Texture;
            _rectangle = _screenManager.GlobalSpriteSheet.SourceRectangle(_imageNameMain);

            float scaleX = _blockWidthSingle / _rectangle.Value.Width;
            float scaleY = _blockHeightSingle / _rectangle.Value.Height;
            _scale = new Vector2(scaleX, scaleY);
            _origin = new Vector2(_rectangle.Value.Width / 2f, _rectangle.Value.Height / 2f);

            if (hasBackground)
            {
                _blockUsesBackground = true;
                _blockBackgroundImageName = backgroundTextureName;
            }
            else
            {
                _blockUsesBackground = false;
                _blockBackgroundImageName = null;
            }
        }

        /// <summary>
        /// Chooses a bar sprite from the truncated width-to-height ratio alone. For example, 160x10
        /// gives 16 and "BarLong", 80x10 gives 8 and "BarShort", and 70x10 gives 7 and "BarWide". A
        /// plank taller than it is wide gives 0 and also "BarWide".
        /// </summary>
        private string GetImageConfigStringPlank(float width, float height)
        {
            int aspectRatio = (int)(width / height);   // no smallest edge, just ratio

            if (aspectRatio >= 16)
            {
                return "BarLong";
            }
            else if (aspectRatio >= 8)
            {
                return "BarShort";
            }
            else
            {
                return "BarWide";
            }
        }

        // 1. Calculates image texture name (without color or expression !!)
        // 2. Calculated score bump for large blocks and passes by reference
        private string GetImageConfigStringAndScoreGerbil(BlockStyle blockStyle, float width, float height, ref int score)
        {
            // A side of 1 or less short-circuits to "1x1" and leaves the score unchanged.
            if (width <= 1 || height <= 1)
            {
                return "1x1";
            }

            int multi = 0;
            string imageConfigString;

            switch (blockStyle)
            {
                // The truncated height/width ratio decides a vertical grid, capped at three tiles.
                // Otherwise the width/height ratio gives a horizontal grid, clamped to the range 1
                // to 3. For example, 30x90 gives "1x3", 60x30 gives "2x1", 30x30 gives "1x1", and
                // 40x30 truncates to 1 and also gives "1x1".
                case BlockStyle.Rectangle:
                    multi = (int)(height / width);
                    if (multi > 1)
                    {
                        if (multi > 3) multi = 3;
                        if (multi <= 0) multi = 1;
                        imageConfigString = "1x" + multi.ToString();
                    }
                    else
                    {
                        multi = (int)(width / height);
                        if (multi > 3) multi = 3;
                        if (multi <= 0) multi = 1;
                        imageConfigString = multi.ToString() + "x1";
                    }
                    break;
                // Non-rectangle styles keep multi at 0, so they never get the size bonus below.
                case BlockStyle.Circle: imageConfigString = "Circle"; break;
                case BlockStyle.Pyramid: imageConfigString = "Pyramid"; break;
                case BlockStyle.Path: imageConfigString = "Path"; break;
                default: imageConfigString = "1x1"; break;
            }

            if (multi > 1)
            {
                score = score + ((multi - 1) * 10);         // 0 --> 0, 1 --> 0, 2 --> 10, 3 --> 20
            }

            return imageConfigString;
        }

        ///////////////////////////////////////////////

        public override void OnHitByBombStrongly()
        {
            // Starts or restarts the spark trail: both timers are re-armed and Update takes over
            // from here.
            _particleTrailEmitTimer = Dashboard.GerbilTrailDelayBetweenEmitters;
            _particleTrailEmitTotalDuration = Dashboard.GerbilTrailTotalDuration;
            _particleTrailActive = true;
        }

        ///////////////////////////////////////////////

        public override void Update(float elapsedTime)
        {
            base.Update(elapsedTime);
            // Counts down to the next expression evaluation. The dirty flag is passed as the force
            // argument, so a dirty image is re-applied even when the state has not changed.
            _expressionSetTimer -= elapsedTime;

            if (_expressionSetTimer < 0)
            {
                _expressionSetTimer = Dashboard.DelayBetweenExpressionSets;
                SetExpressionState(ActorImageIsDirty);
            }

            if (_eyes != null)
            {
                _eyes.Update(elapsedTime);
            }

            // While the trail is active, a spark effect spawns at the current position each time
            // the emit timer runs out. When the total duration runs out, the trail ends and both
            // timers are reset for the next hit.
            if (_particleTrailActive)
            {
                _particleTrailEmitTimer -= elapsedTime;
                _particleTrailEmitTotalDuration -= elapsedTime;

                if (_particleTrailEmitTimer < 0)
                {
                    _screenManager.EffectsManager.CreateParticleEffect(ParticleEffectType.GerbilSparks_01, Position);
                    _particleTrailEmitTimer = Dashboard.GerbilTrailDelayBetweenEmitters;
                }

                if (_particleTrailEmitTotalDuration < 0)
                {
                    _particleTrailEmitTimer = Dashboard.GerbilTrailDelayBetweenEmitters;
                    _particleTrailEmitTotalDuration = Dashboard.GerbilTrailTotalDuration;
                    _particleTrailActive = false;
                }
            }
        }

        ///////////////////////////////////////////////

        protected void SetExpressionState(bool forceImageRecalc)
        {
            // The dirty flag is cleared up front, so even the early returns below count as
            // handling it.
            ActorImageIsDirty = false;

            // Blocks whose body is not gameplay relevant, and blocks without a gerbil personality,
            // keep their current expression.
            if (!_body.IsGameplayRelevant) { return; }

            if (_blockPersonality != BlockPersonality.Gerbil && _blockPersonality != BlockPersonality.IronGerbil && _blockPersonality != BlockPersonality.FailureGerbil) { return; }
            
            // The checks below run in priority order, and each returns once it matches: fear of a
            // bomb (Gerbil only), then level passed, then outside the threshold area, then flying
            // (Gerbil only), then roped (Gerbil only), then Idle. Each state re-applies its image,
            // eyes and sound only when it is newly entered or forced, so entry sounds play once
            // per entry.
            if (_blockPersonality == BlockPersonality.Gerbil)
            {
                foreach (Bomb bomb in _gameScreen.Bombs)
                {
                    // A bomb frightens the gerbil when the block's position lies inside a 200x200
                    // box centred on the bomb.
                    Vector2 vectorUpperLeft = Vector2.Subtract(bomb.Position, new Vector2(100, 100));
                    Vector2 vectorLowerRight = Vector2.Add(bomb.Position, new Vector2(100, 100));
                    AABB bombAabb = new AABB(vectorUpperLeft, vectorLowerRight);

                    if (bombAabb.Contains(Position))
                    {
                        if (_expressionState != ExpressionState.FearOfBomb || forceImageRecalc)
                        {
                            _expressionState = ExpressionState.FearOfBomb;
                            SetExpressionDefaultImage();
                            SetExpressionEyes(EyeState.Centered, EyeStateTracking.Nothing, Vector2.Zero);
                            _screenManager.AudioManager.PlaySound(SoundItemID.BlockFear, 1.0f, 0.0f, PositionPanForAudio);
                        }

                        return;
                    }
                }
            }

            if (_gameScreen is GameplayScreen && ((GameplayScreen)_gameScreen).LevelStatus == LevelStatus.Passed)
            {
                if (_expressionState != ExpressionState.HappyDueToLevelComplete || forceImageRecalc)
                {
                    _expressionState = ExpressionState.HappyDueToLevelComplete;
                    SetExpressionDefaultImage();
                    SetExpressionEyes(EyeState.Centered, EyeStateTracking.Nothing, Vector2.Zero);
                }

                return;
            }

            if (_gameScreen is GameplayScreen)
            {
                // Leaving the threshold area makes the gerbil happy and scores it at most once, as
                // guarded by _hasScored.
                if (!((GameplayScreen)_gameScreen).Threshold.Aabb.Contains(Position))
                {
                    if (_expressionState != ExpressionState.HappyDueToBelowThreshold || forceImageRecalc)
                    {
                        _expressionState = ExpressionState.HappyDueToBelowThreshold;
                        SetExpressionDefaultImage();
                        SetExpressionEyes(EyeState.Centered, EyeStateTracking.Nothing, Vector2.Zero);
                    }

                    if (!_hasScored)
                    {
                        // A block younger than 2 seconds is marked as scored without awarding
                        // anything, so it can never score later.
                        if(_lifeDuration < 2.0f)
                        {
                            _hasScored = true; 
                            return;                      
                        }

                        // Multiplies the block's points by one plus the current combo counter. For
                        // example, 10 points at combo 2 becomes 30; _score itself is changed,
                        // which is fine because scoring happens only once.
                        _score += _score * _screenManager.LevelRepository.ComboCounter;

                        // Set the score delta to add to the score target
                        // Set the combo counter delta to add +1 to the combo counter
                        _screenManager.LevelRepository.SetScoreDelta(_score);
                        _screenManager.LevelRepository.SetComboCounterDelta(1);

                        // The score popup sits 25 units left of the block and the combo popup 25
                        // units right, so they do not overlap.
                        Vector2 effectPosition = Position;
                        effectPosition.X -= 25;
                        _screenManager.EffectsManager.CreateEffect_Score(effectPosition, _score);

                        effectPosition = Position;
                        effectPosition.X += 25;
                        _screenManager.EffectsManager.CreateEffect_Combo(effectPosition, _screenManager.LevelRepository.ComboCounterString);

                        _screenManager.AudioManager.PlaySound(SoundItemID.BlockScoreEffect, 1.0f, 0.0f, PositionPanForAudio);

                        // The score voice plays only below the extra-effects combo count; at or
                        // above it, the high-combo sparks, label and sound play instead.
                        if (_screenManager.LevelRepository.ComboCounter < Dashboard.ComboCountForExtraEffects)
                        {
                            _screenManager.AudioManager.PlaySound(SoundItemID.BlockScoreVoice, 1.0f, 0.0f, PositionPanForAudio);
                        }

                        _screenManager.EffectsManager.CreateParticleEffect(ParticleEffectType.ScoreSparks_01, Position);

                        _hasScored = true;

                        if (_screenManager.LevelRepository.ComboCounter >= Dashboard.ComboCountForExtraEffects)
                        {
                            effectPosition = Position;
                            _screenManager.EffectsManager.CreateParticleEffect(ParticleEffectType.ScoreSparks_02, effectPosition);

                            effectPosition.Y -= 30;
                            _screenManager.EffectsManager.CreateEffect_Combo(effectPosition, "Combo-tastic!");

                            _screenManager.AudioManager.PlaySound(SoundItemID.BlockScoreHighCombo, 1.0f, 0.0f, PositionPanForAudio);
                        }
                    }

                    // if below threshold, then, flashy sparkles
                    return;
                }
            }

            // Speed above 27 counts as flying. This is checked only after the threshold checks, so
            // a fast block outside the threshold stays in the below-threshold state.
            if (_blockPersonality == BlockPersonality.Gerbil && _body.LinearVelocity.Length() > 27)
            {
                if (_expressionState != ExpressionState.HappyDueToFlying || forceImageRecalc)
                {
                    _expressionState = ExpressionState.HappyDueToFlying;
                    SetExpressionDefaultImage();
                    SetExpressionEyes(EyeState.Centered, EyeStateTracking.Nothing, Vector2.Zero);
                    _screenManager.AudioManager.PlaySound(SoundItemID.BlockFly, 1.0f, 0.0f, PositionPanForAudio);
                }

                return;
            }

            if (_blockPersonality == BlockPersonality.Gerbil && IsRoped)
            {
                if (_expressionState != ExpressionState.CuriousDueToRope || forceImageRecalc)
                {
                    _expressionState = ExpressionState.CuriousDueToRope;
                    SetExpressionDefaultImage();
                    SetExpressionEyes(EyeState.Centered, EyeStateTracking.Nothing, Vector2.Zero);
                    _screenManager.AudioManager.PlaySound(SoundItemID.BlockRope, 1.0f, 0.0f, PositionPanForAudio);
                }

                return;
            }

            // The fallback state points the eyes at the cursor's world position, which is sampled
            // only when Idle is newly entered or forced.
            if (_expressionState != ExpressionState.Idle || forceImageRecalc)
            {
                _expressionState = ExpressionState.Idle;
                SetExpressionDefaultImage();
                SetExpressionEyes(EyeState.Tracking, EyeStateTracking.Cursor, _gameScreen.CursorPositionWorldCoords);
            }
        }

        /// <summary>
        /// Refreshes the expression part of the sprite name and looks the sprite up again. For
        /// example, "Teal" plus the expression string plus "1x1" for a grid gerbil. It must run
        /// after _expressionState changes.
        /// </summary>
        private void SetExpressionDefaultImage()
        {
            _imageExpressionString = _expressionState.ToTextureString();
            _texture = _gameScreen.ScreenManager.GlobalSpriteSheet.Texture;
            _rectangle = _gameScreen.ScreenManager.GlobalSpriteSheet.SourceRectangle(_imageNameMain);
        }

        /// <summary>
        /// Only Gerbil blocks have eyes, so for the other personalities this does nothing.
        /// </summary>
        private void SetExpressionEyes(EyeState eyeState, EyeStateTracking eyeStateTracking, Vector2 eyeStateTrackingTarget)
        {
            if (_eyes != null)
            {
                _eyes.EyeState = eyeState;
                _eyes.EyeStateTracking = eyeStateTracking;
                _eyes.EyeStateTrackingTarget = eyeStateTrackingTarget;
            }
        }

        public override void Draw(float elapsedTime, SpriteBatch spriteBatch, SpriteFont spriteFont, byte drawAlpha)
        {
            if (!_supportsDrawing)
            {
                return;
            }

            // Failure bodies are tinted pink and others white; planks then replace that tint with
            // their own color.
            if (_body.IsFailure)
            {
                _drawColor = Color.Pink;
            }
            else
            {
                _drawColor = Color.White;
            }

            if (_blockPersonality == BlockPersonality.Plank)
            {
                _drawColor = _color;
            }

            // While an animation plays, the current frame's rectangle replaces _rectangle. The
            // field keeps the last frame until SetExpressionDefaultImage or a later frame
            // overwrites it.
            if (_animationController != null)
            {
                if (_animationController.IsActive)
                {
                    _rectangle = _gameScreen.ScreenManager.GlobalSpriteSheet.SourceRectangle(_animationController.CurrentAnimationFrameImageName);
                }
            }

            // Alpha is applied after the tint is chosen, so every tint fades the same way.
            _drawColor.A = drawAlpha;
            foreach (Vector2 blockOrigin in _blockOriginList)
            {
                // The background is drawn under each tile with the block color, at the same
                // position, rotation, origin and scale as the tile.
                if (_blockUsesBackground)
                {
                    Color bgColor = _color;
                    bgColor.A = drawAlpha;
                    Rectangle bgRectangle = _gameScreen.ScreenManager.GlobalSpriteSheet.SourceRectangle(_blockBackgroundImageName);
                    spriteBatch.Draw(_texture, _position, bgRectangle, bgColor, _rotation, blockOrigin, _scale, SpriteEffects.None, 0);
                }


                spriteBatch.Draw(_texture, _position, _rectangle, _drawColor, _rotation, blockOrigin, _scale, SpriteEffects.None, 0);
            }

            if (_eyes != null)
            {
                // Eyes are hidden while an animation plays or while the image is dirty, so they
                // never sit over a face that is animating or stale.
                if ((_animationController == null) || (_animationController != null && (!_animationController.IsActive) && (!ActorImageIsDirty)))
                {
                    _eyes.Draw(elapsedTime, spriteBatch, spriteFont, drawAlpha);
                }
            }

            // The letter is drawn last, on top of the rectangle texture, using the origin and
            // scale computed in Load.
            if (_blockPersonality == BlockPersonality.Letter)
            {
                spriteBatch.DrawString(_gameScreen.ScreenManager.SpriteFonts.MenuSpriteFontLarge, _letter.ToString(), _position, _drawColor, _rotation, _letterOrigin, _letterScale, SpriteEffects.None, 0);
            }
        }

        public override void DrawNormalMap(float elapsedTime, SpriteBatch spriteBatch, SpriteFont spriteFont, byte drawAlpha)
        {
            // Returns at once unless normal maps are enabled for this block.
            if (!_supportsNormalMap)
            {
                return;
            }

            // Uses the "_Map" variant of the main sprite, or of the current animation frame while
            // one plays, drawn white at each tile origin.
            Rectangle blockRectangleNormalMap = _gameScreen.ScreenManager.GlobalSpriteSheet.SourceRectangle(_imageNameMainNormalMap);

            if (_animationController != null)
            {
                if (_animationController.IsActive)
                {
                    blockRectangleNormalMap = _gameScreen.ScreenManager.GlobalSpriteSheet.SourceRectangle(_animationController.CurrentAnimationFrameImageNameNormalMap);
                }
            }

            _drawColor = Color.White;
            _drawColor.A = drawAlpha;
            foreach (Vector2 blockOrigin in _blockOriginList)
            {
                spriteBatch.Draw(_texture, _position, blockRectangleNormalMap, _drawColor, _rotation, blockOrigin, _scale, SpriteEffects.None, 0);
            }
        }

        public void FailureCollisionHappened()
        {
            // Only a FailureGerbil pyramid reacts to a failure collision. Setting the alarmed
            // state through the property triggers its animation transition.
            if (_blockPersonality == BlockPersonality.FailureGerbil && _blockStyle == BlockStyle.Pyramid)
            {
                _expressionState = ExpressionState.AlarmedDueToHit;
            }
        }
    }
}
