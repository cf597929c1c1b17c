// Replacement for Farseer Physics 2.x over Aether.Physics2D: the simulator. It owns an Aether world (metres)
// and shows pixels. Update(dt) applies the springs and controllers, steps the world once, then runs what
// collision callbacks deferred, reports separations and breaks overloaded joints. Adds and removes made while
// the world is stepping (that is, from inside a collision callback) are carried out right after the step; at
// any other time, at once.
using System;
using System.Collections.Generic;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Controllers;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Dynamics.Joints;
using FarseerGames.FarseerPhysics.Dynamics.Springs;
using Microsoft.Xna.Framework;
using ABody = nkast.Aether.Physics2D.Dynamics.Body;
using ABodyType = nkast.Aether.Physics2D.Dynamics.BodyType;
using AContact = nkast.Aether.Physics2D.Dynamics.Contacts.Contact;
using AManifold = nkast.Aether.Physics2D.Collision.Manifold;
using AFixture = nkast.Aether.Physics2D.Dynamics.Fixture;
using AWorld = nkast.Aether.Physics2D.Dynamics.World;
using ASolverIterations = nkast.Aether.Physics2D.Dynamics.SolverIterations;
using ASettings = nkast.Aether.Physics2D.Settings;

namespace FarseerGames.FarseerPhysics
{
    public class PhysicsSimulator
    {
        const float LongestStep = 1f / 30f;

        /// <summary>Which geom factory the game picks; shared by every simulator.</summary>
        public static NarrowPhaseCollider NarrowPhaseCollider = NarrowPhaseCollider.SAT;
        public static int MaxContactsToDetect = 10;

        /// <summary>Velocity iterations of Aether's solver.</summary>
        public int Iterations = 5;
        // Farseer's own solver settings, kept for the game; Aether's defaults govern.
        public float BiasFactor = .8f;
        public int MaxContactsToResolve = 4;
        public float AllowedPenetration = .05f;

        /// <summary>Minimum: two touching geoms use the smaller friction coefficient; Average: the mean.</summary>
        public FrictionType FrictionType = FrictionType.Average;

        /// <summary>False: Update does nothing, so the scene stands frozen.</summary>
        public bool Enabled = true;
        public bool EnableDiagnostics;

        public List<Body> BodyList { get; } = new List<Body>();
        public List<Geom> GeomList { get; } = new List<Geom>();
        internal readonly List<Joint> JointList = new List<Joint>();
        internal readonly List<FixedLinearSpring> SpringList = new List<FixedLinearSpring>();
        internal readonly List<Controller> ControllerList = new List<Controller>();

        internal readonly AWorld World;
        internal readonly ABody WorldAnchor;   // static, shapeless: the world end of fixed joints

        readonly List<Action> _deferred = new List<Action>();
        Dictionary<long, Pair> _touching = new Dictionary<long, Pair>();
        Dictionary<long, Pair> _touchingBefore = new Dictionary<long, Pair>();

        class Pair
        {
            public Geom First, Second;
            public bool Accepted;
        }

        public PhysicsSimulator(Vector2 gravity)
        {
            World = new AWorld(gravity * Units.MetresPerPixel);
            World.ContactManager.PreSolve += PreSolve;
            WorldAnchor = new ABody();
            WorldAnchor.BodyType = ABodyType.Static;
            World.Add(WorldAnchor);
        }

        /// <summary>Pixels per second squared.</summary>
        public Vector2 Gravity
        {
            get { return World.Gravity * Units.PixelsPerMetre; }
            set { World.Gravity = value * Units.MetresPerPixel; }
        }

        internal void Defer(Action change)
        {
            _deferred.Add(change);
        }

        void Do(Action change)
        {
            if (World.IsLocked) { _deferred.Add(change); }
            else { change(); }
        }

        internal void Add(Body body)
        {
            body.Simulator = this;
            Do(() =>
            {
                if (body.IsAdded || body.IsDisposed) { return; }
                body.IsAdded = true;
                BodyList.Add(body);
                World.Add(body.Aether);
            });
        }

        internal void Add(Geom geom)
        {
            Do(() =>
            {
                if (geom.IsAdded || geom.Body.IsDisposed) { return; }
                geom.IsAdded = true;
                GeomList.Add(geom);
                geom.Body.Geoms.Add(geom);
                foreach (AFixture fixture in geom.Fixtures) { geom.Body.Aether.Add(fixture); }
                geom.Body.UpdateMass();
            });
        }

        public void Add(Joint joint)
        {
            Do(() =>
            {
                if (JointList.Contains(joint)) { return; }
                JointList.Add(joint);
                joint.Attach(this);
            });
        }

        internal void Add(FixedLinearSpring spring)
        {
            spring.Simulator = this;
            SpringList.Add(spring);
        }

        public void Add(Controller controller)
        {
            controller.Simulator = this;
            if (!ControllerList.Contains(controller)) { ControllerList.Add(controller); }
        }

        /// <summary>Takes the body out with its geoms, joints and springs.</summary>
        public void Remove(Body body)
        {
            Do(() =>
            {
                if (!BodyList.Remove(body)) { return; }
                body.IsAdded = false;
                body.IsDisposed = true;
                foreach (Geom geom in body.Geoms) { geom.IsAdded = false; GeomList.Remove(geom); }
                JointList.RemoveAll(j => j.Body1 == body || j.Body2 == body);
                foreach (FixedLinearSpring spring in SpringList) { if (spring.Body == body) { spring.IsDisposed = true; } }
                SpringList.RemoveAll(s => s.IsDisposed);
                World.Remove(body.Aether);   // Aether drops the body's fixtures and joints with it
            });
        }

        public void Remove(Geom geom)
        {
            Do(() =>
            {
                if (!geom.IsAdded) { return; }
                geom.IsAdded = false;
                GeomList.Remove(geom);
                geom.Body.Geoms.Remove(geom);
                foreach (AFixture fixture in geom.Fixtures)
                {
                    if (fixture.Body == geom.Body.Aether) { geom.Body.Aether.Remove(fixture); }
                }
                geom.Body.UpdateMass();
            });
        }

        internal void Remove(Joint joint)
        {
            Do(() =>
            {
                JointList.Remove(joint);
                if (joint.Aether != null && joint.Aether.World == World) { World.Remove(joint.Aether); }
            });
        }

        /// <summary>The first geom (in the order they were added) that holds the world point, or null.</summary>
        public Geom Collide(Vector2 point)
        {
            foreach (Geom geom in GeomList)
            {
                if (geom.Collide(point)) { return geom; }
            }
            return null;
        }

        /// <summary>Advances the simulation by dt seconds (at most 1/30 s per call).</summary>
        public void Update(float dt)
        {
            if (!Enabled || dt <= 0) { return; }
            dt = Math.Min(dt, LongestStep);

            foreach (Controller controller in ControllerList.ToArray())
            {
                controller.Update(dt, dt);
            }
            for (int i = SpringList.Count - 1; i >= 0; i--)
            {
                if (i < SpringList.Count) { SpringList[i].Update(dt); }
            }

            var iterations = new ASolverIterations
            {
                VelocityIterations = Math.Max(1, Iterations),
                PositionIterations = Math.Max(3, Iterations / 2),
                TOIVelocityIterations = ASettings.TOIVelocityIterations,
                TOIPositionIterations = ASettings.TOIPositionIterations,
                AutoClearForces = true,
            };
            World.Step(dt, ref iterations);

            for (int i = 0; i < _deferred.Count; i++) { _deferred[i](); }
            _deferred.Clear();

            ReportSeparations();

            foreach (Joint joint in JointList.ToArray()) { joint.Check(dt); }
        }

        /// <summary>
        /// Aether calls this every step for every touching pair of fixtures. The geoms' OnCollision run once
        /// per pair of geoms and step; a false answer (or a geom without collision response) switches the
        /// contact off for this step. Friction and restitution are combined the Farseer way here.
        /// </summary>
        void PreSolve(AContact contact, ref AManifold oldManifold)
        {
            var a = contact.FixtureA.Tag as Geom;
            var b = contact.FixtureB.Tag as Geom;
            if (a == null || b == null) { return; }

            contact.Friction = FrictionType == FrictionType.Minimum
                ? Math.Min(a.FrictionCoefficient, b.FrictionCoefficient)
                : (a.FrictionCoefficient + b.FrictionCoefficient) * .5f;
            contact.Restitution = (a.RestitutionCoefficient + b.RestitutionCoefficient) * .5f;

            long key = a.Id < b.Id ? ((long)a.Id << 32) | (uint)b.Id : ((long)b.Id << 32) | (uint)a.Id;
            Pair pair;
            if (!_touching.TryGetValue(key, out pair))
            {
                pair = new Pair { First = a, Second = b, Accepted = true };
                _touching[key] = pair;
                if (a.OnCollision != null || b.OnCollision != null)
                {
                    ContactList contacts = Contacts(contact);
                    if (a.OnCollision != null && !a.OnCollision(a, b, contacts)) { pair.Accepted = false; }
                    if (b.OnCollision != null && !b.OnCollision(b, a, contacts)) { pair.Accepted = false; }
                }
            }
            if (!pair.Accepted || !a.CollisionResponseEnabled || !b.CollisionResponseEnabled) { contact.Enabled = false; }
        }

        static ContactList Contacts(AContact contact)
        {
            var list = new ContactList();
            Vector2 normal;
            nkast.Aether.Physics2D.Common.FixedArray2<Vector2> points;
            contact.GetWorldManifold(out normal, out points);
            for (int i = 0; i < contact.Manifold.PointCount; i++)
            {
                list.Add(new Contact { Position = points[i] * Units.PixelsPerMetre, Normal = normal });
            }
            return list;
        }

        /// <summary>Pairs that touched last step and not this one get OnSeparation (unless a geom left).</summary>
        void ReportSeparations()
        {
            foreach (KeyValuePair<long, Pair> entry in _touchingBefore)
            {
                if (_touching.ContainsKey(entry.Key)) { continue; }
                Geom a = entry.Value.First, b = entry.Value.Second;
                if (!a.IsAdded || !b.IsAdded) { continue; }
                if (a.OnSeparation != null) { a.OnSeparation(a, b); }
                if (b.OnSeparation != null) { b.OnSeparation(b, a); }
            }
            Dictionary<long, Pair> swap = _touchingBefore;
            _touchingBefore = _touching;
            _touching = swap;
            _touching.Clear();
        }
    }
}
