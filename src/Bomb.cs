/*
 * Models a timed bomb actor. Update counts the fuse down and spawns spark particles along the
 * fuse. Once the fuse reaches zero it raises OnTimeout, and the handler attached in Load applies
 * the explosion physics and plays the sound and effects. Draw bounces the bomb in over its first
 * 0.3 s and prints the whole seconds left.
 */
using FarseerGames.FarseerPhysics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;

namespace PhysicsDemolition
{
    public class Bomb : Actor
    {
        #region Declarations

        /// <summary>
        /// Counts down in seconds from the constructor's fuse and can go below zero. _fuseTotal
        /// keeps the start value so Update can turn the remainder into a 0-to-1 progress.
        /// </summary>
        private float _fuseRemaining;
        private float _bombIntroTimerRemaining;
        private float _fuseTotal;

        /// <summary>
        /// Limits sparks to one particle per 0.15 s, not one per frame.
        /// </summary>
        private float _emitterTriggerTimer;
        private float _emitterTriggerDelay = 0.15f;

        public delegate void TimeoutDelegate(Bomb sender, Vector2 position);
        public event TimeoutDelegate OnTimeout;

        #endregion

        #region Properties

        #endregion

        #region Initialization

        public Bomb(string tag, Vector2 position, float fuse, PhysicsSimulator physicsSimulator, GameScreen gameScreen, ScreenManager screenManager)
            :base(position, physicsSimulator, gameScreen, screenManager)
        {
            _supportsDrawing = true;
            _isFailureBlock = false;

            _fuseRemaining = fuse;
            _fuseTotal = _fuseRemaining;

            _emitterTriggerTimer = _emitterTriggerDelay;

            _bombIntroTimerRemaining = Dashboard.BombIntroTime;

            _tagName = tag;
        }


        public void Load(Texture2D texture)
        {
            base.Load(texture, null);

            // The private explosion handler is attached only here, so Load must run before Update
            // lets the fuse reach zero.
            OnTimeout += OnBomb_Timeout;
        }


        private void OnBomb_Timeout(Bomb sender, Vector2 position)
        {
            ApplyExplosionPhysics(position);

            _screenManager.AudioManager.PlaySound(SoundItemID.Explosion, 1.0f, 0.0f, PositionPanForAudio);
            _screenManager.EffectsManager.CreateEffect_Explosion(Position);
            _screenManager.EffectsManager.CreateParticleEffect(ParticleEffectType.BombPuff_01, Position);
        }


        public override void OnHitByBombStrongly()
        {
            // Bombs are not affected by other bombs
        }

        #endregion

        #region Loading & Drawing


        public override void Draw(float elapsedTime, SpriteBatch spriteBatch, SpriteFont spriteFont, byte drawAlpha)
        {
            _bombIntroTimerRemaining -= elapsedTime;
            if (_bombIntroTimerRemaining > 0.0f)
            {
                // Only the alpha from this helper is kept, because the scale is replaced just
                // below by the window bounce curve evaluated at progress 0 to 1.
                AnimationHelper.GetBounce_AlphaAndScale(_bombIntroTimerRemaining, Dashboard.BombIntroTime, ref drawAlpha, ref _scale);

                float progress = 1.0f - _bombIntroTimerRemaining / Dashboard.BombIntroTime;
                _scale.X = _screenManager.CurveBounceWindow.Evaluate(progress);
                _scale.Y = _scale.X;
            }

            base.Draw(elapsedTime, spriteBatch, spriteFont, drawAlpha);

            Color color = Color.DarkOrange;
            color.A = drawAlpha;
            // Casting truncates toward zero, so 2.7 s shows "2", and the last second shows "0".
            string fuseString = ((int)_fuseRemaining).ToString();
            Vector2 stringSize = spriteFont.MeasureString(fuseString);
            spriteBatch.DrawString(spriteFont, fuseString, _position, color, 0.0f, new Vector2(stringSize.X / 2.0f, 0.0f + 3.0f), 2.0f, SpriteEffects.None, 0.0f);
        }


        public void Update(GameTime gameTime)
        {
            float time = (float)gameTime.ElapsedGameTime.TotalSeconds;
            _fuseRemaining -= time;

            _emitterTriggerTimer -= time;
            // Sparks stop in the last 0.8 s of the fuse.
            if (_fuseRemaining >= 0.8f && _emitterTriggerTimer < 0.0f)
            {
                Vector2 extraPosition = Vector2.Zero;
                // With a 5 s fuse and 2.5 s left, timeRatio is 0.5, so X is 18.5 and the spark
                // sits 15.5 px left of the bomb. As the fuse burns, the spark slides left toward
                // -34, with the fuse curve setting the drop.
                float timeRatio = _fuseRemaining / _fuseTotal;
                float progress = 1.0f - (_fuseRemaining / _fuseTotal );
                extraPosition.Y = _screenManager.CurveFuse.Evaluate(progress) * 13.0f;
                extraPosition.X = (timeRatio) * 37;

                Vector2 offset = new Vector2(-34.0f, 12.0f);
                Vector2 location = this.Position + extraPosition + offset;

                _screenManager.EffectsManager.CreateParticleEffect(ParticleEffectType.Fuse_01, location);
                _emitterTriggerTimer = _emitterTriggerDelay;
            }

            if (_fuseRemaining <= 0.0f)
            {
                if (OnTimeout != null)
                {
                    OnTimeout(this, _position);
                }
            }
        }

        #endregion


    }
}
