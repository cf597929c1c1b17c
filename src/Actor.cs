/*
 * Base of every physics actor on a screen: blocks, bombs, plain blocks, flora, ground, pickups and
 * the threshold. A subclass creates the body and geom and wires the geom's collision events to
 * OnCollision and OnSeparation. Update and PostUpdate copy the body's position and rotation into
 * the drawn position, Draw draws the texture there, and Dispose takes the body out of the
 * simulator. Collisions play a sound by impact speed, raise the static failure event when a
 * gameplay-relevant body touches a failure block, and call OnEnterCollision once per new contact.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;

namespace PhysicsDemolition
{
    public abstract class Actor : IDisposable
    {
        #region Fields

        public static event EventHandler<ActorCollisionEventArgs> EventFailureBlockCollision;

        protected Body _body;
        protected Geom _geom;
        protected PhysicsSimulator _physicsSimulator;
        protected GameScreen _gameScreen;
        protected ScreenManager _screenManager;

        protected Vector2 _position;
        protected float _rotation;
        protected Vector2 _scale = Vector2.One;
        protected Vector2 _origin;
        protected Texture2D _texture;
        protected Rectangle? _rectangle;
        protected Color _drawColor = Color.White;

        protected string _tagName;
        protected bool _isFailureBlock;
        protected bool _supportsDrawing;
        protected bool _supportsNormalMap;
        protected bool _isActive = true;
        protected float _lifeDuration;
        protected AnimationController _animationController;

        // Geoms touching this actor's geom, so a contact reported on every step is entered once
        private List<Geom> _contacts = new List<Geom>();
        private float _collisionAudioTimer;
        private bool _isDisposed;

        #endregion

        #region Properties

        public Body Body { get { return _body; } }
        public Vector2 Position { get { return _position; } }
        public float Rotation { get { return _rotation; } }
        public Vector2 Scale { get { return _scale; } }
        public Vector2 Origin { get { return _origin; } }

        /// <summary>
        /// Stereo pan from -1 at the left screen edge to 1 at the right.
        /// </summary>
        public float PositionPanForAudio
        {
            get { return MathHelper.Clamp(_position.X / (Game1.ScreenX / 2) - 1.0f, -1, 1); }
        }

        public bool IsActive
        {
            get { return _isActive; }
            set { _isActive = value; }
        }

        public bool IsRoped { get; set; }
        public Vector2 RopeConnectionPoint { get; set; }
        public bool IsWelded { get; set; }
        public bool ActorImageIsDirty { get; set; }

        /// <summary>
        /// Moving bodies may be disintegrated, unless welded or marked as failure blocks.
        /// </summary>
        public bool IsDisintegratable
        {
            get { return _body != null && !_body.IsStatic && !IsWelded && !_isFailureBlock; }
        }

        #endregion

        #region Initialization

        public Actor(Vector2 position, PhysicsSimulator physicsSimulator, GameScreen gameScreen, ScreenManager screenManager)
        {
            _position = position;
            _physicsSimulator = physicsSimulator;
            _gameScreen = gameScreen;
            _screenManager = screenManager;
        }

        public Actor(float x, float y, PhysicsSimulator physicsSimulator, GameScreen gameScreen, ScreenManager screenManager)
            : this(new Vector2(x, y), physicsSimulator, gameScreen, screenManager)
        {
        }

        public Actor(string tagName, float x, float y, PhysicsSimulator physicsSimulator, GameScreen gameScreen, ScreenManager screenManager)
            : this(new Vector2(x, y), physicsSimulator, gameScreen, screenManager)
        {
            _tagName = tagName;
        }

        /// <summary>
        /// Keeps the texture and centres the origin on it unless another origin is given.
        /// </summary>
        public virtual void Load(Texture2D texture, Vector2? useThisNonCenterOrigin = null)
        {
            _texture = texture;

            if (useThisNonCenterOrigin != null)
            {
                _origin = useThisNonCenterOrigin.Value;
            }
            else if (_texture != null)
            {
                _origin = new Vector2(_texture.Width / 2f, _texture.Height / 2f);
            }
        }

        #endregion

        #region Update and Draw

        public virtual void Update(float elapsedTime)
        {
            _lifeDuration += elapsedTime;
            _collisionAudioTimer -= elapsedTime;

            if (_animationController != null)
            {
                _animationController.Update(elapsedTime);
            }

            SyncWithBody();
        }

        /// <summary>
        /// Runs after the physics step, so drawing uses the body's new position.
        /// </summary>
        public virtual void PostUpdate(float elapsedTime)
        {
            SyncWithBody();
        }

        private void SyncWithBody()
        {
            if (_body != null)
            {
                _position = _body.Position;
                _rotation = _body.Rotation;
            }
        }

        public virtual void Draw(float elapsedTime, SpriteBatch spriteBatch, SpriteFont spriteFont, byte drawAlpha)
        {
            if (!_supportsDrawing || _texture == null)
            {
                return;
            }

            Color color = _drawColor;
            color.A = drawAlpha;
            spriteBatch.Draw(_texture, _position, _rectangle, color, _rotation, _origin, _scale, SpriteEffects.None, 0);
        }

        public virtual void DrawNormalMap(float elapsedTime, SpriteBatch spriteBatch, SpriteFont spriteFont, byte drawAlpha)
        {
        }

        /// <summary>
        /// Builds one origin per tile of a block drawn as several tiles ("2x1", "1x3" and so on),
        /// each shifted by a tile from the centre; other image configurations give one origin.
        /// </summary>
        public static void AddToOriginList(List<Vector2> originList, string imageConfigString, Rectangle rectangle, Vector2 origin)
        {
            int xReps = 1;
            int yReps = 1;
            if (imageConfigString != null && imageConfigString.Length == 3 && imageConfigString[1] == 'x')
            {
                xReps = imageConfigString[0] - '0';
                yReps = imageConfigString[2] - '0';
            }

            Vector2 center = new Vector2(rectangle.Width / 2f, rectangle.Height / 2f);
            for (int x = 0; x < xReps; x++)
            {
                for (int y = 0; y < yReps; y++)
                {
                    Vector2 offset = new Vector2((x - (xReps - 1) / 2f) * rectangle.Width, (y - (yReps - 1) / 2f) * rectangle.Height);
                    originList.Add(origin + center - offset);
                }
            }
        }

        public static bool IsInactive(Actor actor)
        {
            return !actor.IsActive;
        }

        #endregion

        #region Physics

        public abstract void OnHitByBombStrongly();

        /// <summary>
        /// Pushes every moving body within the bomb radius away from the position, harder the
        /// closer it is. Owners of bodies hit near the centre are told they were hit strongly.
        /// </summary>
        public void ApplyExplosionPhysics(Vector2 position)
        {
            foreach (Body body in _physicsSimulator.BodyList)
            {
                if (body.IsStatic)
                {
                    continue;
                }

                Vector2 direction = body.Position - position;
                float distance = direction.Length();
                if (distance > Dashboard.BombRadius)
                {
                    continue;
                }

                if (distance > 0)
                {
                    direction /= distance;
                }
                else
                {
                    direction = -Vector2.UnitY;
                }

                float strength = 1.0f - distance / Dashboard.BombRadius;
                body.ApplyForceAtLocalPoint(direction * Dashboard.ExplosionForce * strength, Vector2.Zero);

                if (strength > Dashboard.BombAdjustmentFactor_ThresholdForStrongHit)
                {
                    Actor owner = body.ActorOwningThisBody as Actor;
                    if (owner != null)
                    {
                        owner.OnHitByBombStrongly();
                    }
                }
            }
        }

        /// <summary>
        /// Called on every step while the geoms touch; a new contact sounds, may raise the failure
        /// event and goes to OnEnterCollision, whose answer decides whether the contact stays.
        /// </summary>
        protected bool OnCollision(Geom geom1, Geom geom2, ContactList contactList)
        {
            if (_contacts.Contains(geom2))
            {
                return true;
            }
            _contacts.Add(geom2);

            if (_body != null && !_body.IsStatic)
            {
                PlayCollisionSound(geom2);
            }

            if (_isFailureBlock && geom2.Body.IsGameplayRelevant && EventFailureBlockCollision != null)
            {
                ActorCollisionEventArgs e = new ActorCollisionEventArgs();
                e.PositionPanForAudio = PositionPanForAudio;
                EventFailureBlockCollision(this, e);
            }

            return OnEnterCollision(geom1, geom2, contactList);
        }

        protected void OnSeparation(Geom geom1, Geom geom2)
        {
            _contacts.Remove(geom2);
        }

        protected virtual bool OnEnterCollision(Geom self, Geom other, ContactList contactList)
        {
            return true;
        }

        private void PlayCollisionSound(Geom other)
        {
            if (_collisionAudioTimer > 0)
            {
                return;
            }

            float impactSpeed = (_body.LinearVelocity - other.Body.LinearVelocity).Length();
            SoundItemID soundItemID;
            if (impactSpeed > 220f)
            {
                soundItemID = SoundItemID.CollisionStrong;
            }
            else if (impactSpeed > 120f)
            {
                soundItemID = SoundItemID.CollisionMedium;
            }
            else if (impactSpeed > 40f)
            {
                soundItemID = SoundItemID.CollisionWeak;
            }
            else
            {
                return;
            }

            _screenManager.AudioManager.PlaySound(soundItemID, 1.0f, 0.0f, PositionPanForAudio);
            _collisionAudioTimer = Dashboard.physicsAudioDelayBetweenCollisions;
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Takes the body and geom out of the simulator, unless the disintegrator already did.
        /// Runs more than once: only the first call does anything.
        /// </summary>
        public virtual void Dispose()
        {
            if (_isDisposed)
            {
                return;
            }
            _isDisposed = true;

            if (_geom != null)
            {
                _geom.OnCollision -= OnCollision;
                _geom.OnSeparation -= OnSeparation;
            }

            if (_body != null && _physicsSimulator.BodyList.Contains(_body))
            {
                _physicsSimulator.Remove(_body);
                if (_geom != null)
                {
                    _physicsSimulator.Remove(_geom);
                }
            }
        }

        #endregion
    }
}
