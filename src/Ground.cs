/*
 * Static ground from a level: a rectangle centred on its position, or an outline of points around
 * its position. The body is tagged with the item name so chains and welds can anchor to it, and a
 * ground named as a failure block fails the level when a gameplay-relevant body touches it. Load
 * paints the shape, filled from the upper to the lower colour with a border, when it is drawn.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Factories;

namespace PhysicsDemolition
{
    public class Ground : Actor
    {
        const int _borderWidth = 2;

        private Vertices _vertices;
        private Color _fillColor;
        private Color _gradientLowerColor;
        private Color _borderColor;

        /// <summary>
        /// Rectangle ground: x and y are its centre.
        /// </summary>
        public Ground(string tagName, float x, float y, float width, float height, bool isDrawn, bool isFailureBlock, bool isGeom,
            float friction, Color fillColor, Color gradientLowerColor, Color borderColor,
            PhysicsSimulator physicsSimulator, GameScreen gameScreen, ScreenManager screenManager, CollisionCategory collisionCategory)
            : base(tagName, x, y, physicsSimulator, gameScreen, screenManager)
        {
            _vertices = Vertices.CreateSimpleRectangle(width, height);
            CreateGround(isDrawn, isFailureBlock, isGeom, friction, fillColor, gradientLowerColor, borderColor, collisionCategory);
        }

        /// <summary>
        /// Outline ground: the points are relative to x and y. The body sits on their centroid.
        /// </summary>
        public Ground(string tagName, float x, float y, bool isDrawn, Vertices localPoints, bool isFailureBlock, bool isGeom,
            float friction, Color fillColor, Color gradientLowerColor, Color borderColor,
            PhysicsSimulator physicsSimulator, GameScreen gameScreen, ScreenManager screenManager)
            : base(tagName, x, y, physicsSimulator, gameScreen, screenManager)
        {
            Vector2 centroid = localPoints.GetCentroid();
            Vector2[] points = new Vector2[localPoints.Count];
            for (int i = 0; i < localPoints.Count; i++)
            {
                points[i] = localPoints[i] - centroid;
            }
            _vertices = new Vertices(points);
            _position += centroid;
            CreateGround(isDrawn, isFailureBlock, isGeom, friction, fillColor, gradientLowerColor, borderColor, CollisionCategory.All);
        }

        private void CreateGround(bool isDrawn, bool isFailureBlock, bool isGeom, float friction,
            Color fillColor, Color gradientLowerColor, Color borderColor, CollisionCategory collisionCategory)
        {
            _supportsDrawing = isDrawn;
            _isFailureBlock = isFailureBlock;
            _fillColor = fillColor;
            _gradientLowerColor = gradientLowerColor;
            _borderColor = borderColor;

            _body = BodyFactory.Instance.CreatePolygonBody(_physicsSimulator, _vertices, 1);
            _body.Position = _position;
            _body.IsStatic = true;
            _body.Tag = _tagName;
            _body.IsFailure = _isFailureBlock;
            _body.IsIgnoredByThreshold = true;

            if (isGeom)
            {
                _geom = GeomFactory.Instance.CreatePolygonGeom(_physicsSimulator, _body, _vertices, 0);
                _geom.FrictionCoefficient = friction;
                _geom.Tag = _tagName;
                _geom.CollisionCategories = collisionCategory;
                _geom.CollidesWith = collisionCategory;
                _geom.OnCollision += OnCollision;
                _geom.OnSeparation += OnSeparation;
            }
        }

        public override void Load(Texture2D texture, Vector2? useThisNonCenterOrigin = null)
        {
            base.Load(texture, useThisNonCenterOrigin);

            if (_supportsDrawing && _texture == null)
            {
                CreateTexture();
            }
        }

        /// <summary>
        /// Paints the outline into a texture: pixels within the border width of an edge take the
        /// border colour, the inside blends from the fill colour at the top to the lower colour.
        /// </summary>
        private void CreateTexture()
        {
            Vector2 min = _vertices[0];
            Vector2 max = _vertices[0];
            for (int i = 1; i < _vertices.Count; i++)
            {
                min = Vector2.Min(min, _vertices[i]);
                max = Vector2.Max(max, _vertices[i]);
            }

            int width = Math.Max(1, (int)Math.Ceiling(max.X - min.X));
            int height = Math.Max(1, (int)Math.Ceiling(max.Y - min.Y));
            Color[] data = new Color[width * height];

            for (int y = 0; y < height; y++)
            {
                Color rowColor = Color.Lerp(_fillColor, _gradientLowerColor, height > 1 ? y / (float)(height - 1) : 0f);
                for (int x = 0; x < width; x++)
                {
                    Vector2 point = min + new Vector2(x + 0.5f, y + 0.5f);
                    if (!IsInside(point))
                    {
                        continue;
                    }
                    data[y * width + x] = DistanceToEdge(point) < _borderWidth ? _borderColor : rowColor;
                }
            }

            _texture = new Texture2D(Game1.GraphicsDevice, width, height);
            _texture.SetData(data);
            _origin = -min;
        }

        private bool IsInside(Vector2 point)
        {
            bool inside = false;
            for (int i = 0, j = _vertices.Count - 1; i < _vertices.Count; j = i++)
            {
                Vector2 a = _vertices[i];
                Vector2 b = _vertices[j];
                if ((a.Y > point.Y) != (b.Y > point.Y) &&
                    point.X < (b.X - a.X) * (point.Y - a.Y) / (b.Y - a.Y) + a.X)
                {
                    inside = !inside;
                }
            }
            return inside;
        }

        private float DistanceToEdge(Vector2 point)
        {
            float distance = float.MaxValue;
            for (int i = 0, j = _vertices.Count - 1; i < _vertices.Count; j = i++)
            {
                Vector2 a = _vertices[j];
                Vector2 edge = _vertices[i] - a;
                float t = MathHelper.Clamp(Vector2.Dot(point - a, edge) / edge.LengthSquared(), 0f, 1f);
                distance = Math.Min(distance, Vector2.Distance(point, a + edge * t));
            }
            return distance;
        }

        public override void OnHitByBombStrongly()
        {
        }
    }
}
