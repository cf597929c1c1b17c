/*
 * The player's aiming cursor. Its position is in world coordinates, kept inside the Dashboard
 * cursor clamps, and mirrored onto a static body the camera can track. The body has no geometry,
 * so nothing collides with it, and it is ignored by the threshold. Draw puts the cursor picture
 * on the screen through the camera, for a batch begun without a matrix.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Factories;

namespace PhysicsDemolition
{
    public class Cursor
    {
        #region Fields

        Body _body;
        Vector2 _positionWorld;
        Camera _camera;
        Texture2D _texture;
        Vector2 _origin;

        #endregion

        #region Properties

        /// <summary>
        /// Null on screens without a physics simulator.
        /// </summary>
        public Body Body { get { return _body; } }

        /// <summary>
        /// World position, clamped to Dashboard.CursorTopLeftClamp and CursorBottomRightClamp.
        /// </summary>
        public Vector2 PositionWorld
        {
            get { return _positionWorld; }
            set
            {
                _positionWorld = Vector2.Clamp(value, Dashboard.CursorTopLeftClamp, Dashboard.CursorBottomRightClamp);
                if (_body != null)
                {
                    _body.Position = _positionWorld;
                }
            }
        }

        /// <summary>
        /// -1 at the left edge of the screen, 1 at the right.
        /// </summary>
        public float PositionPanForAudio
        {
            get
            {
                float panForAudio = _positionWorld.X / (Game1.ScreenX / 2) - 1.0f;
                return MathHelper.Clamp(panForAudio, -1, 1);
            }
        }

        #endregion

        #region Initialization

        public Cursor(Vector2 position, PhysicsSimulator physicsSimulator, Camera camera, Texture2D texture)
        {
            _camera = camera;
            _texture = texture;
            _origin = new Vector2(texture.Width / 2f, texture.Height / 2f);

            if (physicsSimulator != null)
            {
                _body = BodyFactory.Instance.CreateCircleBody(physicsSimulator, 4f, 1f);
                _body.IsStatic = true;
                _body.IsIgnoredByThreshold = true;
            }

            PositionWorld = position;
        }

        #endregion

        #region Draw

        /// <summary>
        /// Draws the cursor where the camera shows its world position, faded by drawAlpha.
        /// </summary>
        public void Draw(float elapsedTime, SpriteBatch spriteBatch, SpriteFont spriteFont, byte drawAlpha)
        {
            Vector2 positionScreen = Vector2.Transform(_positionWorld, _camera.CameraMatrix);

            Color color = Color.White;
            color.A = drawAlpha;

            spriteBatch.Draw(_texture, positionScreen, null, color, 0f, _origin, 1f, SpriteEffects.None, 0f);
        }

        #endregion
    }
}
