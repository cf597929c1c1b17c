/*
 * Builds a rectangular physics block: either a plain one whose texture is stretched to a given
 * size, or a message block sized from a line of menu-font text. Both constructors call
 * CreatePlainBlock, which sets up the Farseer body and polygon geometry. Load must run afterwards
 * to work out the draw scales. For message blocks, Load also replaces the texture with a bordered
 * rectangle that matches the padded body. Draw lays the text over the block, turning with it.
 */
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
    public class PlainBlock : Actor
    {
        /// <summary>
        /// Plain block: width and height are given directly, scale is 1 and the body is never
        /// static.
        /// </summary>
        public PlainBlock(string tagName, float x, float y, float width, float height, PhysicsSimulator physicsSimulator, GameScreen gameScreen, ScreenManager screenManager, CollisionCategory collisionCategory) : base(x, y, physicsSimulator, gameScreen, screenManager)
        {
            CreatePlainBlock(tagName, x, y, width, height, physicsSimulator,
                gameScreen, screenManager, false, string.Empty, 1.0f, collisionCategory, false);
        }

        public PlainBlock(string tagName, float x, float y, PhysicsSimulator physicsSimulator, GameScreen gameScreen, ScreenManager screenManager, 
            string message, float scale, CollisionCategory collisionCategory, bool isStatic)
            : base(x, y, physicsSimulator, gameScreen, screenManager)
        {
            // Message block: its size is the text's measured size times scale, e.g. text measuring
            // 100 by 30 at scale 0.5 gives a 50 by 15 block. The font is kept because Load and
            // Draw measure and draw with it again.
            _spriteFont = _gameScreen.ScreenManager.SpriteFonts.MenuSpriteFont;
            Vector2 size = _spriteFont.MeasureString(message.ToString());
            CreatePlainBlock(tagName, x, y, size.X * scale, size.Y * scale, physicsSimulator,
                gameScreen, screenManager, true, message, scale, collisionCategory, 
                isStatic);
        }

        private void CreatePlainBlock(string tagName, float x, float y, float width, float height, PhysicsSimulator physicsSimulator, GameScreen gameScreen, ScreenManager screenManager, 
            bool isMessage, string message, float scale, CollisionCategory collisionCategory, bool isStatic)
        {
            _tagName = tagName;
            _supportsDrawing = true;
            _isFailureBlock = false;
            _isMessage = isMessage;
            _message = message;
            _scale = new Vector2(scale, scale);
            _messageScale = new Vector2(scale, scale);

            _width = width;
            _height = height;

            // Message blocks have a quarter of the mass of plain ones.
            float mass = 2;
            if (_isMessage)
            {
                mass = 0.5f;
            }

            // Message bodies get 20 pixels of horizontal padding; Load builds the texture with the
            // same 20 so that image and body stay the same width.
            float addWidthExtra = 0;
            if (_isMessage)
            {
                addWidthExtra = 20.0f;
            }

            _body = BodyFactory.Instance.CreateRectangleBody(_physicsSimulator,
                _width + addWidthExtra, _height, mass);
            _body.Position = _position;

            _body.Tag = _tagName;
            _body.IsFailure = _isFailureBlock;
            _body.IsIgnoredByThreshold = true;

            _body.IsStatic = isStatic;

            // Will spin up or down, not important, just to look nice
            _body.ApplyAngularImpulse(RandomHelper.NextFloat(-1000.0f, 1000.0f));

            // The geometry uses the same padded width as the body, so collisions match what is
            // drawn.
            _geom = GeomFactory.Instance.CreatePolygonGeom(_physicsSimulator, _body,
                Vertices.CreateSimpleRectangle(_width + addWidthExtra, _height), 0);
            _geom.FrictionCoefficient = 1.0f;
            _geom.RestitutionCoefficient = 0.1f;
            _geom.Tag = _tagName;
            // Using one value for both categories and mask means the block only collides with
            // geometry that shares at least one of these categories.
            _geom.CollisionCategories = collisionCategory;
            _geom.CollidesWith = collisionCategory;
            _geom.OnCollision += OnCollision;
            _geom.OnSeparation += OnSeparation;
        }

        public override void Load(Texture2D texture, Vector2? useThisNonCenterOrigin = null)
        {
            base.Load(texture, useThisNonCenterOrigin);

            if (_isMessage)
            {
                // Create our own texture because we have a message and we want these to be the exact
                // width and height, not the little pixel texture of 1 x 1 we have originally
                _texture = DrawingHelper.CreateRectangleTexture(Game1.GraphicsDevice, (int)_width + 20, 
                    (int)_height, 2, 0, 0, Color.White, Color.LightGray);
                // The generated texture is already full size, so no stretching is applied; the
                // origin is its centre, padding included.
                _scale = Vector2.One;
                _origin = new Vector2((_width + 20) / 2.0f, _height / 2.0f);

                Vector2 size = _spriteFont.MeasureString(_message.ToString());
                // Stretches the text to fill the unpadded size. Because that size was measured
                // with the same font, this returns the constructor's scale, e.g. 50 / 100 = 0.5.
                float scaleX = _width / size.X;
                float scaleY = _height / size.Y;
                _messageScale = new Vector2(scaleX, scaleY);
                _messageOrigin = new Vector2(size.X / 2.0f, size.Y / 2.0f);
            }
            else
            {
                if (_texture != null)
                {
                    // Stretches the texture to the block size, e.g. a 1 by 1 texture on a 200 by
                    // 40 block gives a scale of 200 by 40.
                    float scaleX = _width / _texture.Width;
                    float scaleY = _height / _texture.Height;
                    _scale = new Vector2(scaleX, scaleY);
                }
            }
        }

        public override void OnHitByBombStrongly()
        {
        }

        /// <summary>
        /// Only swaps the image: the scale that Load computed from the previous texture's size is
        /// not recomputed.
        /// </summary>
        public void SetTexture(Texture2D texture)
        {
            _texture = texture;
        }

        public override void Draw(float elapsedTime, SpriteBatch spriteBatch, 
            SpriteFont spriteFont, byte drawAlpha)
        {
            base.Draw(elapsedTime, spriteBatch, spriteFont, drawAlpha);

            if (_isMessage)
            {
                // Alpha comes from the caller, so the text fades together with the block drawn by
                // the base class.
                Color messageColor = Color.LightBlue;
                messageColor.A = drawAlpha;
                spriteBatch.DrawString(_spriteFont, _message.ToString(),
                    _position, messageColor, _rotation, _messageOrigin,
                    _messageScale, SpriteEffects.None, 0);
            }
        }

        /// <summary>
        /// Unpadded size in pixels; for message blocks this is the measured text size times scale.
        /// </summary>
        private float _width;
        private float _height;

        private bool _isMessage;
        private string _message;
        private Vector2 _messageScale;
        private Vector2 _messageOrigin;
        private SpriteFont _spriteFont;
    }
}
