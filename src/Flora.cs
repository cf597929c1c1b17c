/*
 * Places a static decorative prop whose collision box size and offset depend on its kind and are
 * multiplied by scale. When a gameplay-relevant body touches it, it detonates and then marks
 * itself inactive. Detonating applies explosion physics at its position, plays an explosion sound
 * and starts one or two particle effects chosen by kind. Load adds the same offset that moves the
 * body to the sprite origin, so the image and the box line up.
 */
using System;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Controllers;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Factories;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using StateManagement;

namespace PhysicsDemolition
{
    public class Flora : Actor
    {
        private FloraType _floraType;
        /// <summary>
        /// Offset of the collision box from the actor position, in unscaled pixels. It is scaled
        /// when the body is placed and added unscaled to the texture origin.
        /// </summary>
        private Vector2 _positionAdjustment = Vector2.Zero;

        public Flora(string tag, float x, float y, FloraType floraType, float scale,
            PhysicsSimulator physicsSimulator, GameplayScreen gameplayScreen, ScreenManager screenManager)
            : base(x, y, physicsSimulator, gameplayScreen, screenManager)
        {
            _supportsDrawing = true;
            _isFailureBlock = false;
            _tagName = tag;
            _floraType = floraType;
            _scale = new Vector2(scale, scale);

            float width = 0;
            float height = 0;
            // Box sizes are in unscaled pixels; a kind not listed here leaves width and height at
            // zero.
            switch (floraType)
            {
                case FloraType.Watermelon:
                    width = 84;
                    height = 50;
                    _positionAdjustment = new Vector2(-10, 5);
                    break;
                case FloraType.Pumpkin:
                    width = 110;
                    height = 68;
                    _positionAdjustment = new Vector2(0, 5);
                    break;
                case FloraType.Skull:
                    width = 94;
                    height = 50;
                    _positionAdjustment = new Vector2(-8, 16);
                    break;
                case FloraType.Chest:
                    width = 120;
                    height = 50;
                    _positionAdjustment = new Vector2(7, 27);
                    break;
                case FloraType.Penguin:
                    width = 110;
                    height = 120;
                    _positionAdjustment = new Vector2(0, 4);
                    break;
            }

            // Apply scale
            width *= scale;
            height *= scale;

            _body = BodyFactory.Instance.CreateRectangleBody(_physicsSimulator, width, height, 1);
            // The offset is scaled like the size, e.g. a chest at scale 0.5 is moved by (3.5,
            // 13.5).
            _body.Position = _position + _positionAdjustment * scale;
            _body.Tag = _tagName;
            _body.IsFailure = _isFailureBlock;
            _body.IsIgnoredByThreshold = true;
            // Static, so the prop never moves under physics; it only blocks and triggers until it
            // detonates.
            _body.IsStatic = true;

            // The geometry type follows the simulator's global narrow-phase setting: rectangle
            // geometry for the basic collider, polygon geometry for the advanced one, and an
            // exception for any other setting.
            if (PhysicsSimulator.NarrowPhaseCollider == NarrowPhaseCollider.Basic)
            {
                _geom = GeomFactory.Instance.CreateRectangleGeom(_physicsSimulator, 
                    _body, width, height);
 
            }
            else if (PhysicsSimulator.NarrowPhaseCollider == NarrowPhaseCollider.Advanced)
            {
                _geom = GeomFactory.Instance.CreatePolygonGeom(_physicsSimulator, _body, 
                    Vertices.CreateSimpleRectangle(width, height), 0);
            }
            else
            {
                throw new Exception("Narrow phase collider not known");
            }

            _geom.CollisionResponseEnabled = true;
            _geom.Tag = _tagName;
            _geom.OnCollision += OnCollision;
            _geom.OnSeparation += OnSeparation;
        }

        public override void Load(Texture2D texture, Vector2? useThisNonCenterOrigin)
        {
            base.Load(texture, null);
            // Shifts the origin by the same unscaled offset as the body, so the drawn image keeps
            // its place while the box is moved.
            _origin = _origin + _positionAdjustment;
        }

        public override void OnHitByBombStrongly()
        {
        }

        public override void Draw(float elapsedTime, SpriteBatch spriteBatch, 
            SpriteFont spriteFont, byte drawAlpha)
        {
            base.Draw(elapsedTime, spriteBatch, spriteFont, drawAlpha);
        }

        public override void Update(float elapsedTime)
        {
            base.Update(elapsedTime);
        }

        protected override bool OnEnterCollision(Geom self, Geom other, ContactList contactList)
        {
            // Only bodies flagged as gameplay relevant set it off; other contacts return true
            // without detonating.
            if (other.Body.IsGameplayRelevant)
            {
                Detonate();
                // Set right after detonation so the prop counts as spent.
                _isActive = false;
            }

            return true;
        }

        public void Detonate()
        {
            // Public, so it can also be called directly; unlike the collision path, it does not
            // change the active flag itself.
            ApplyExplosionPhysics(this.Position);
            _screenManager.AudioManager.PlaySound(SoundItemID.Explosion, 1.0f,
                0.0f, PositionPanForAudio);

            // Watermelon and pumpkin get two effects each, the chest reuses the second pumpkin
            // effect, and every other kind, such as skull and penguin, gets the grey effect.
            switch (_floraType)
            {
                case FloraType.Watermelon:
                    _screenManager.EffectsManager.CreateParticleEffect(ParticleEffectType.Watermelon_01,
                        this.Position);
                    _screenManager.EffectsManager.CreateParticleEffect(ParticleEffectType.Watermelon_02,
                        this.Position);
                    break;
                case FloraType.Pumpkin:
                    _screenManager.EffectsManager.CreateParticleEffect(ParticleEffectType.Pumpkin_01,
                        this.Position);
                    _screenManager.EffectsManager.CreateParticleEffect(ParticleEffectType.Pumpkin_02,
                        this.Position);
                    break;
                case FloraType.Chest:
                    _screenManager.EffectsManager.CreateParticleEffect(ParticleEffectType.Pumpkin_02,
                        this.Position);
                    break;
                default:
                    _screenManager.EffectsManager.CreateParticleEffect(ParticleEffectType.FloraGrey_02,
                        this.Position);
                    break;
            }
        }
    }
}
