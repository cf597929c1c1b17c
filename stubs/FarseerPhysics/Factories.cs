// Replacement for Farseer Physics 2.x over Aether.Physics2D: factories that make bodies, geoms, joints,
// springs and chains and add them to a simulator, and the chain they return. All sizes and positions are in
// pixels.
using System;
using System.Collections.Generic;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Dynamics.Joints;
using FarseerGames.FarseerPhysics.Dynamics.Springs;
using Microsoft.Xna.Framework;

namespace FarseerGames.FarseerPhysics.Factories
{
    public enum LinkType
    {
        RevoluteJoint,
    }

    public class BodyFactory
    {
        public static BodyFactory Instance { get; } = new BodyFactory();

        public Body CreateRectangleBody(PhysicsSimulator physicsSimulator, float width, float height, float mass)
        {
            return Add(physicsSimulator, new Body(mass, mass * (width * width + height * height) / 12f));
        }

        public Body CreatePolygonBody(PhysicsSimulator physicsSimulator, Vertices vertices, float mass)
        {
            return Add(physicsSimulator, new Body(mass, mass * vertices.GetMomentOfInertia()));
        }

        public Body CreateCircleBody(PhysicsSimulator physicsSimulator, float radius, float mass)
        {
            return Add(physicsSimulator, new Body(mass, mass * radius * radius * .5f));
        }

        static Body Add(PhysicsSimulator physicsSimulator, Body body)
        {
            physicsSimulator.Add(body);
            return body;
        }
    }

    public class GeomFactory
    {
        public static GeomFactory Instance { get; } = new GeomFactory();

        public Geom CreateRectangleGeom(PhysicsSimulator physicsSimulator, Body body, float width, float height)
        {
            return Add(physicsSimulator, new Geom(body, Vertices.CreateSimpleRectangle(width, height), Vector2.Zero, 0f));
        }

        /// <summary>As in Farseer 2.x, the given vertices are moved (in place) so their centroid is the origin.</summary>
        public Geom CreatePolygonGeom(PhysicsSimulator physicsSimulator, Body body, Vertices vertices, float collisionGridCellSize)
        {
            return CreatePolygonGeom(physicsSimulator, body, vertices, Vector2.Zero, 0f, collisionGridCellSize);
        }

        /// <summary>
        /// The vertices are moved (in place) so their centroid is the origin, then placed at offset and
        /// turned by rotationOffset on the body. The grid cell size belonged to Farseer's collider and is unused.
        /// </summary>
        public Geom CreatePolygonGeom(PhysicsSimulator physicsSimulator, Body body, Vertices vertices, Vector2 offset, float rotationOffset, float collisionGridCellSize)
        {
            vertices.Translate(-vertices.GetCentroid());
            return Add(physicsSimulator, new Geom(body, vertices, offset, rotationOffset));
        }

        public Geom CreateCircleGeom(PhysicsSimulator physicsSimulator, Body body, float radius, int numberOfEdges, Vector2 offset, float rotationOffset, float collisionGridCellSize)
        {
            return Add(physicsSimulator, new Geom(body, radius, numberOfEdges, offset, rotationOffset));
        }

        static Geom Add(PhysicsSimulator physicsSimulator, Geom geom)
        {
            physicsSimulator.Add(geom);
            return geom;
        }
    }

    public class JointFactory
    {
        public static JointFactory Instance { get; } = new JointFactory();

        public RevoluteJoint CreateRevoluteJoint(PhysicsSimulator physicsSimulator, Body body1, Body body2, Vector2 initialAnchorPosition)
        {
            var joint = new RevoluteJoint(body1, body2, initialAnchorPosition);
            physicsSimulator.Add(joint);
            return joint;
        }

        public FixedRevoluteJoint CreateFixedRevoluteJoint(PhysicsSimulator physicsSimulator, Body body, Vector2 anchor)
        {
            var joint = new FixedRevoluteJoint(body, anchor);
            physicsSimulator.Add(joint);
            return joint;
        }
    }

    public class SpringFactory
    {
        public static SpringFactory Instance { get; } = new SpringFactory();

        public FixedLinearSpring CreateFixedLinearSpring(PhysicsSimulator physicsSimulator, Body body, Vector2 bodyAttachPoint, Vector2 worldAttachPoint, float springConstant, float dampingConstant)
        {
            var spring = new FixedLinearSpring(body, bodyAttachPoint, worldAttachPoint, springConstant, dampingConstant);
            physicsSimulator.Add(spring);
            return spring;
        }
    }

    public class ComplexFactory
    {
        public static ComplexFactory Instance { get; } = new ComplexFactory();

        const float ChainDamping = .5f;  // lets a bridge settle in a few seconds, as Farseer's soft links did

        /// <summary>
        /// A chain of linkWidth by linkHeight links of the given mass each, from start to end, each pair
        /// joined at their midpoint. The last argument is the game's own: the links' IsIgnoredByThreshold.
        /// Geoms come later, from Path.CreateGeoms. Farseer's soft links stretched a taut chain into a sag;
        /// Aether's are rigid, so the links are laid along a shallow sag (a twentieth of the span, less as
        /// the chain turns upright) that gives the chain the slack to hang.
        /// </summary>
        public Path CreateChain(PhysicsSimulator physicsSimulator, Vector2 start, Vector2 end, float linkWidth, float linkHeight,
            float mass, bool pinStart, bool pinEnd, LinkType type, bool isIgnoredByThreshold)
        {
            var path = new Path(linkWidth, linkHeight);
            Vector2 span = end - start;
            float length = span.Length();
            int gaps = Math.Max(1, (int)Math.Round(length / Math.Max(linkWidth, 1f)));
            Vector2 down = length > 0 ? new Vector2(-span.Y, span.X) / length : Vector2.Zero;
            if (down.Y < 0) { down = -down; }
            float sag = .05f * Math.Abs(span.X);
            for (int i = 0; i <= gaps; i++)
            {
                float t = (float)i / gaps;
                Vector2 tangent = span + down * (4f * sag * (1f - 2f * t));
                Body link = BodyFactory.Instance.CreateRectangleBody(physicsSimulator, linkWidth, linkHeight, mass);
                link.Position = start + span * t + down * (4f * sag * t * (1f - t));
                link.Rotation = (float)Math.Atan2(tangent.Y, tangent.X);
                link.IsIgnoredByThreshold = isIgnoredByThreshold;
                link.Aether.LinearDamping = ChainDamping;
                link.Aether.AngularDamping = ChainDamping;
                path.Bodies.Add(link);
            }
            for (int i = 0; i < gaps; i++)
            {
                Vector2 middle = (path.Bodies[i].Position + path.Bodies[i + 1].Position) * .5f;
                JointFactory.Instance.CreateRevoluteJoint(physicsSimulator, path.Bodies[i], path.Bodies[i + 1], middle);
            }
            if (pinStart) { JointFactory.Instance.CreateFixedRevoluteJoint(physicsSimulator, path.Bodies[0], start); }
            if (pinEnd) { JointFactory.Instance.CreateFixedRevoluteJoint(physicsSimulator, path.Bodies[gaps], end); }
            return path;
        }
    }
}

namespace FarseerGames.FarseerPhysics.Dynamics
{
    /// <summary>A chain made by ComplexFactory.CreateChain.</summary>
    public class Path
    {
        readonly float _linkWidth, _linkHeight;

        public List<Body> Bodies { get; } = new List<Body>();

        internal Path(float linkWidth, float linkHeight)
        {
            _linkWidth = linkWidth;
            _linkHeight = linkHeight;
        }

        /// <summary>One box geom per link; links of one chain (one non-zero group) do not collide.</summary>
        public void CreateGeoms(PhysicsSimulator physicsSimulator, int collisionGroup)
        {
            foreach (Body body in Bodies)
            {
                Geom geom = Factories.GeomFactory.Instance.CreateRectangleGeom(physicsSimulator, body, _linkWidth, _linkHeight);
                geom.CollisionGroup = collisionGroup;
            }
        }
    }
}
