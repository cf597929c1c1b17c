/*
 * The physics debug view: draws what the simulator holds rather than the game's art, for the
 * screens' debug physics toggle. Each geometry is outlined along its world vertices (when
 * EnableEdgeView is set), each body gets a dot at its position with a spoke along its rotation,
 * and a small panel gives the body and geometry counts at PerformancePanelTopLeftOffset from the
 * top-left of the title-safe area. The constructor builds its brushes on Game1.GraphicsDevice and
 * takes the screen manager's details font, so it is made once the game has loaded its content
 * (screens make it in Initialize). Draw runs inside the caller's Begin/End with the camera matrix,
 * since positions are in world coordinates.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;

namespace PhysicsDemolition
{
    public class PhysicsSimulatorView
    {
        /// <summary>
        /// Top-left of the 1280 by 720 screen's title-safe area (10% in from each side).
        /// </summary>
        static readonly Vector2 _titleSafeTopLeft = new Vector2(128f, 72f);
        const float _spokeLength = 15f;

        readonly PhysicsSimulator _physicsSimulator;
        LineBrush _edgeLineBrush;
        LineBrush _spokeLineBrush;
        CircleBrush _bodyCircleBrush;
        SpriteFont _spriteFont;

        Vector2 _performancePanelTopLeftOffset;
        bool _enableEdgeView;

        public PhysicsSimulatorView(PhysicsSimulator physicsSimulator)
        {
            _physicsSimulator = physicsSimulator;

            GraphicsDevice graphicsDevice = Game1.GraphicsDevice;
            _edgeLineBrush = new LineBrush(1, Color.Black);
            _edgeLineBrush.Load(graphicsDevice);
            _spokeLineBrush = new LineBrush(1, Color.Red);
            _spokeLineBrush.Load(graphicsDevice);
            _bodyCircleBrush = new CircleBrush(3, Color.Red, Color.Black);
            _bodyCircleBrush.Load(graphicsDevice);

            ScreenManager screenManager = (ScreenManager)Game1.GameServices.GetService(typeof(ScreenManager));
            _spriteFont = screenManager.SpriteFonts.DetailsFont;
        }

        /// <summary>
        /// Where the counts panel sits, relative to the top-left of the title-safe area.
        /// </summary>
        public Vector2 PerformancePanelTopLeftOffset
        {
            get { return _performancePanelTopLeftOffset; }
            set { _performancePanelTopLeftOffset = value; }
        }

        /// <summary>
        /// Whether geometry outlines are drawn.
        /// </summary>
        public bool EnableEdgeView
        {
            get { return _enableEdgeView; }
            set { _enableEdgeView = value; }
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            if (_enableEdgeView)
            {
                foreach (Geom geom in _physicsSimulator.GeomList)
                {
                    Vertices vertices = geom.WorldVertices;
                    for (int i = 0; i < vertices.Count; i++)
                    {
                        _edgeLineBrush.Draw(spriteBatch, vertices[i], vertices[(i + 1) % vertices.Count]);
                    }
                }
            }

            foreach (Body body in _physicsSimulator.BodyList)
            {
                Vector2 spoke = new Vector2((float)System.Math.Cos(body.Rotation), (float)System.Math.Sin(body.Rotation)) * _spokeLength;
                _spokeLineBrush.Draw(spriteBatch, body.Position, body.Position + spoke);
                _bodyCircleBrush.Draw(spriteBatch, body.Position);
            }

            string panelText = "Bodies: " + _physicsSimulator.BodyList.Count + "\nGeoms: " + _physicsSimulator.GeomList.Count;
            spriteBatch.DrawString(_spriteFont, panelText, _titleSafeTopLeft + _performancePanelTopLeftOffset, Color.Black);
        }
    }
}
