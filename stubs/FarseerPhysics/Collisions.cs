// Replacement for Farseer Physics 2.x over Aether.Physics2D: geoms (collision shapes on a body, in pixels,
// over Aether fixtures), vertex lists, axis-aligned boxes and the collision callbacks' types.
using System;
using System.Collections.Generic;
using FarseerGames.FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;
using AFixture = nkast.Aether.Physics2D.Dynamics.Fixture;
using ACategory = nkast.Aether.Physics2D.Dynamics.Category;
using AShape = nkast.Aether.Physics2D.Collision.Shapes.Shape;
using APolygonShape = nkast.Aether.Physics2D.Collision.Shapes.PolygonShape;
using ACircleShape = nkast.Aether.Physics2D.Collision.Shapes.CircleShape;
using AEdgeShape = nkast.Aether.Physics2D.Collision.Shapes.EdgeShape;
using AChainShape = nkast.Aether.Physics2D.Collision.Shapes.ChainShape;
using AVertices = nkast.Aether.Physics2D.Common.Vertices;
using ATriangulate = nkast.Aether.Physics2D.Common.Decomposition.Triangulate;
using ATriangulationAlgorithm = nkast.Aether.Physics2D.Common.Decomposition.TriangulationAlgorithm;
using ASettings = nkast.Aether.Physics2D.Settings;

namespace FarseerGames.FarseerPhysics.Collisions
{
    /// <summary>
    /// Called every step while the two geoms touch, first on the one that is `geometry1`. Returning false
    /// cancels the contact for that step, so the bodies pass through each other.
    /// </summary>
    public delegate bool CollisionEventHandler(Geom geometry1, Geom geometry2, ContactList contactList);

    /// <summary>Called once when two geoms that touched stop touching.</summary>
    public delegate void SeparationEventHandler(Geom geometry1, Geom geometry2);

    /// <summary>One contact point in world pixels; the normal points from the first geom to the second.</summary>
    public struct Contact
    {
        public Vector2 Position;
        public Vector2 Normal;
    }

    public class ContactList : List<Contact>
    {
    }

    /// <summary>A polygon's points in pixels.</summary>
    public class Vertices : List<Vector2>
    {
        public Vertices()
        {
        }

        public Vertices(IEnumerable<Vector2> vertices) : base(vertices)
        {
        }

        /// <summary>A width by height box centred on the origin.</summary>
        public static Vertices CreateSimpleRectangle(float width, float height)
        {
            float w = width * .5f, h = height * .5f;
            return new Vertices { new Vector2(-w, -h), new Vector2(-w, h), new Vector2(w, h), new Vector2(w, -h) };
        }

        /// <summary>A triangle standing in the width by height box centred on the origin, apex up.</summary>
        public static Vertices CreateSimplePyramid(float width, float height)
        {
            float w = width * .5f, h = height * .5f;
            return new Vertices { new Vector2(0, -h), new Vector2(-w, h), new Vector2(w, h) };
        }

        /// <summary>The centre of the enclosed area (the mean of the points when there is no area).</summary>
        public Vector2 GetCentroid()
        {
            float area = 0;
            Vector2 c = Vector2.Zero;
            for (int i = 0; i < Count; i++)
            {
                Vector2 a = this[i], b = this[(i + 1) % Count];
                float cross = a.X * b.Y - a.Y * b.X;
                area += cross;
                c += (a + b) * cross;
            }
            if (Math.Abs(area) > 1e-6f) { return c / (3f * area); }
            Vector2 mean = Vector2.Zero;
            foreach (Vector2 v in this) { mean += v; }
            return Count > 0 ? mean / Count : mean;
        }

        /// <summary>Moment of inertia per unit mass about the centroid (pixels squared).</summary>
        internal float GetMomentOfInertia()
        {
            Vector2 c = GetCentroid();
            float numerator = 0, denominator = 0;
            for (int i = 0; i < Count; i++)
            {
                Vector2 a = this[i] - c, b = this[(i + 1) % Count] - c;
                float cross = Math.Abs(a.X * b.Y - a.Y * b.X);
                numerator += cross * (Vector2.Dot(a, a) + Vector2.Dot(a, b) + Vector2.Dot(b, b));
                denominator += cross;
            }
            return denominator > 1e-6f ? numerator / (6f * denominator) : 0f;
        }

        internal float GetArea()
        {
            float area = 0;
            for (int i = 0; i < Count; i++)
            {
                Vector2 a = this[i], b = this[(i + 1) % Count];
                area += a.X * b.Y - a.Y * b.X;
            }
            return Math.Abs(area) * .5f;
        }

        internal void Translate(Vector2 offset)
        {
            for (int i = 0; i < Count; i++) { this[i] += offset; }
        }
    }

    /// <summary>An axis-aligned box in pixels.</summary>
    public class AABB
    {
        readonly Vector2 _min;
        readonly Vector2 _max;

        public AABB(Vector2 min, Vector2 max)
        {
            _min = min;
            _max = max;
        }

        public AABB(ref Vector2 min, ref Vector2 max) : this(min, max)
        {
        }

        /// <summary>True when the point lies strictly inside.</summary>
        public bool Contains(Vector2 point)
        {
            return point.X > _min.X && point.X < _max.X && point.Y > _min.Y && point.Y < _max.Y;
        }
    }

    /// <summary>A collision shape fixed to a body.</summary>
    public class Geom
    {
        const float M = Units.MetresPerPixel;
        static int _nextId;

        internal readonly int Id = ++_nextId;
        internal readonly List<AFixture> Fixtures = new List<AFixture>();
        internal readonly Vertices LocalVertices;   // body coordinates, pixels (a circle as a polygon)
        internal readonly float Area;               // pixels squared
        internal bool IsAdded;
        readonly Vector2 _offset;
        readonly float _rotationOffset;
        CollisionCategory _categories = CollisionCategory.All;
        CollisionCategory _collidesWith = CollisionCategory.All;
        int _collisionGroup;

        public Body Body { get; private set; }
        public object Tag;
        public float FrictionCoefficient;
        public float RestitutionCoefficient;

        /// <summary>False: the geom still reports collisions but bodies pass through.</summary>
        public bool CollisionResponseEnabled = true;

        public CollisionEventHandler OnCollision;
        public SeparationEventHandler OnSeparation;

        /// <summary>A polygon; `vertices` are already relative to the geom's own origin.</summary>
        internal Geom(Body body, Vertices vertices, Vector2 offset, float rotationOffset)
        {
            Body = body;
            _offset = offset;
            _rotationOffset = rotationOffset;
            LocalVertices = new Vertices();
            Matrix turn = Matrix.CreateRotationZ(rotationOffset);
            foreach (Vector2 v in vertices) { LocalVertices.Add(Vector2.Transform(v, turn) + offset); }
            Area = LocalVertices.GetArea();
            foreach (AShape shape in PolygonShapes(LocalVertices)) { AddFixture(shape); }
        }

        /// <summary>A circle.</summary>
        internal Geom(Body body, float radius, int edges, Vector2 offset, float rotationOffset)
        {
            Body = body;
            _offset = offset;
            _rotationOffset = rotationOffset;
            LocalVertices = new Vertices();
            edges = Math.Max(edges, 8);
            for (int i = 0; i < edges; i++)
            {
                float a = MathHelper.TwoPi * i / edges;
                LocalVertices.Add(offset + radius * new Vector2((float)Math.Cos(a), (float)Math.Sin(a)));
            }
            Area = MathHelper.Pi * radius * radius;
            AddFixture(new ACircleShape(radius * M, 1f) { Position = offset * M });
        }

        void AddFixture(AShape shape)
        {
            var fixture = new AFixture(shape);
            fixture.Tag = this;
            Fixtures.Add(fixture);
        }

        /// <summary>Convex pieces of a polygon for Aether (at most 8 corners each); an outline if none.</summary>
        static IEnumerable<AShape> PolygonShapes(Vertices pixels)
        {
            var v = new AVertices();
            foreach (Vector2 p in pixels) { v.Add(p * M); }
            if (v.Count < 2) { yield break; }
            if (v.Count == 2) { yield return new AEdgeShape(v[0], v[1]); yield break; }

            List<AVertices> pieces = null;
            if (v.GetArea() > 1e-6f)
            {
                v.ForceCounterClockWise();
                if (v.IsConvex() && v.Count <= ASettings.MaxPolygonVertices) { pieces = new List<AVertices> { v }; }
                else
                {
                    try { pieces = ATriangulate.ConvexPartition(v, ATriangulationAlgorithm.Bayazit, true, 0.001f, false); }
                    catch (Exception) { pieces = null; }
                }
            }
            var shapes = new List<AShape>();
            if (pieces != null)
            {
                foreach (AVertices piece in pieces)
                {
                    var parts = piece.Count <= ASettings.MaxPolygonVertices ? new List<AVertices> { piece }
                        : ATriangulate.ConvexPartition(piece, ATriangulationAlgorithm.Earclip, true, 0.001f, false);
                    foreach (AVertices part in parts)
                    {
                        if (part.Count >= 3 && part.GetArea() > 1e-6f) { shapes.Add(new APolygonShape(part, 1f)); }
                    }
                }
            }
            if (shapes.Count == 0) { shapes.Add(new AChainShape(v, true)); }
            foreach (AShape shape in shapes) { yield return shape; }
        }

        public CollisionCategory CollisionCategories
        {
            get { return _categories; }
            set { _categories = value; ApplyFilter(); }
        }

        public CollisionCategory CollidesWith
        {
            get { return _collidesWith; }
            set { _collidesWith = value; ApplyFilter(); }
        }

        /// <summary>Geoms sharing a non-zero group never collide with each other.</summary>
        internal int CollisionGroup
        {
            get { return _collisionGroup; }
            set { _collisionGroup = value; ApplyFilter(); }
        }

        void ApplyFilter()
        {
            Body.Do(() =>
            {
                foreach (AFixture f in Fixtures)
                {
                    f.CollisionCategories = (ACategory)(int)_categories;
                    f.CollidesWith = (ACategory)(int)_collidesWith;
                    f.CollisionGroup = (short)-_collisionGroup;  // Aether: equal negative groups never collide
                }
            });
        }

        /// <summary>World position (pixels) of the geom's origin.</summary>
        public Vector2 Position
        {
            get { return Body.GetWorldPosition(_offset); }
        }

        public float Rotation
        {
            get { return Body.Rotation + _rotationOffset; }
        }

        /// <summary>The outline in world pixels.</summary>
        public Vertices WorldVertices
        {
            get
            {
                var world = new Vertices();
                foreach (Vector2 v in LocalVertices) { world.Add(Body.GetWorldPosition(v)); }
                return world;
            }
        }

        /// <summary>True when the world point (pixels) lies inside the geom.</summary>
        internal bool Collide(Vector2 point)
        {
            Vector2 p = point * M;
            foreach (AFixture f in Fixtures)
            {
                if (f.Body != null && f.TestPoint(ref p)) { return true; }
            }
            return false;
        }
    }
}
