/*
 * The 2D view onto the world, shared by every screen through the game services (the constructor
 * registers it, and EffectsManager and the screens fetch it). Position is the world point shown
 * at the middle of the screen and CurSize the size of the world area in view; CameraMatrix is
 * worked out from them each time it is read, so a caller may move Position, draw, and put it back
 * (GameplayScreen does this for each parallax layer, scaling Position by the layer's scroll speed).
 * Both configurations show the 1280 by 720 world one to one, so world and screen coordinates
 * agree on the playing field; a layer with scroll speed 0 has world (0, 0) at the screen centre.
 */
using Microsoft.Xna.Framework;
using FarseerGames.FarseerPhysics.Dynamics;

namespace PhysicsDemolition
{
    public class Camera : GameComponent
    {
        Vector2 _position;
        Vector2 _curSize;
        PlayerIndex _activePlayerIndex;
        Body _trackingBody;

        public Camera(Game game)
            : base(game)
        {
            game.Services.AddService(typeof(Camera), this);

            ResetView();
        }

        /// <summary>
        /// The world point at the centre of the screen.
        /// </summary>
        public Vector2 Position
        {
            get { return _position; }
            set { _position = value; }
        }

        /// <summary>
        /// The width and height of the world area in view; the screen size means no zoom.
        /// </summary>
        public Vector2 CurSize
        {
            get { return _curSize; }
        }

        /// <summary>
        /// The pad that owns the view during gameplay.
        /// </summary>
        public PlayerIndex ActivePlayerIndex
        {
            get { return _activePlayerIndex; }
            set { _activePlayerIndex = value; }
        }

        /// <summary>
        /// The body the view belongs to during gameplay (the cursor). The gameplay view is one
        /// fixed screen, so the camera keeps it for its callers and does not move with it.
        /// </summary>
        public Body TrackingBody
        {
            get { return _trackingBody; }
            set { _trackingBody = value; }
        }

        /// <summary>
        /// World to screen: moves Position to the origin, scales the view area to the screen,
        /// then moves the origin to the screen centre. With Position at the screen centre and
        /// CurSize the screen size this is the identity.
        /// </summary>
        public Matrix CameraMatrix
        {
            get
            {
                Vector2 screenSize = new Vector2(Game1.ScreenX, Game1.ScreenY);
                Vector2 zoom = screenSize / _curSize;

                return Matrix.CreateTranslation(new Vector3(-_position, 0f)) *
                    Matrix.CreateScale(zoom.X, zoom.Y, 1f) *
                    Matrix.CreateTranslation(new Vector3(screenSize / 2f, 0f));
            }
        }

        /// <summary>
        /// Menus: the full screen, one to one, following nothing.
        /// </summary>
        public void ConfigureForMenuUsage()
        {
            ResetView();
            _trackingBody = null;
        }

        /// <summary>
        /// Gameplay: the full screen, one to one; the screen then names the player and the
        /// tracked body.
        /// </summary>
        public void ConfigureForGameplayUsage()
        {
            ResetView();
        }

        void ResetView()
        {
            _curSize = new Vector2(Game1.ScreenX, Game1.ScreenY);
            _position = _curSize / 2f;
        }
    }
}
