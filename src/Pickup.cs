/*
 * A bomb, rope or disintegrator hanging in the air of a level, drawn with the item's HUD image.
 * It is a static body that nothing bounces off: the first gameplay-relevant body to touch it hands
 * its item to the gameplay screen, and the pickup goes.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Factories;

namespace PhysicsDemolition
{
    public class Pickup : Actor
    {
        const float _size = 40f;

        private PickupType _pickupType;

        public PickupType PickupType { get { return _pickupType; } }

        public Pickup(string tagName, float x, float y, PickupType pickupType,
            PhysicsSimulator physicsSimulator, GameplayScreen gameplayScreen, ScreenManager screenManager)
            : base(tagName, x, y, physicsSimulator, gameplayScreen, screenManager)
        {
            _supportsDrawing = true;
            _isFailureBlock = false;
            _pickupType = pickupType;

            _body = BodyFactory.Instance.CreateRectangleBody(_physicsSimulator, _size, _size, 1);
            _body.Position = _position;
            _body.IsStatic = true;
            _body.Tag = _tagName;
            _body.IsFailure = false;
            _body.IsIgnoredByThreshold = true;

            _geom = GeomFactory.Instance.CreateRectangleGeom(_physicsSimulator, _body, _size, _size);
            _geom.CollisionResponseEnabled = false;
            _geom.Tag = _tagName;
            _geom.OnCollision += OnCollision;
            _geom.OnSeparation += OnSeparation;
        }

        /// <summary>
        /// Without a texture of its own, the pickup shows the HUD image of its item.
        /// </summary>
        public override void Load(Texture2D texture, Vector2? useThisNonCenterOrigin = null)
        {
            if (texture == null)
            {
                switch (_pickupType)
                {
                    case PickupType.Bomb:
                        texture = _screenManager.bombTexture;
                        break;
                    case PickupType.Rope:
                        texture = _screenManager.ContentManager.Load<Texture2D>("Content/Textures/HUD/rope_hudB");
                        break;
                    case PickupType.Disintegrator:
                        texture = _screenManager.ContentManager.Load<Texture2D>("Content/Textures/HUD/disint_hudB");
                        break;
                }
            }

            base.Load(texture, useThisNonCenterOrigin);

            // Shown at the size of its body
            _scale = new Vector2(_size / _texture.Width, _size / _texture.Height);
        }

        protected override bool OnEnterCollision(Geom self, Geom other, ContactList contactList)
        {
            if (_isActive && other.Body.IsGameplayRelevant)
            {
                ((GameplayScreen)_gameScreen).AddPickupItem(_pickupType);
                _screenManager.AudioManager.PlaySound(SoundItemID.MenuSelect, 1.0f, 0.0f, PositionPanForAudio);
                _screenManager.EffectsManager.CreateParticleEffect(ParticleEffectType.ScoreSparks_01, _position);
                _isActive = false;
            }

            // Gerbils pass straight through
            return false;
        }

        public override void OnHitByBombStrongly()
        {
        }
    }
}
