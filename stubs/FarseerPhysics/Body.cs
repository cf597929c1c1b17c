// Replacement for Farseer Physics 2.x over Aether.Physics2D: a rigid body in pixels over an Aether body in
// metres. Position is the body origin (for the game's shapes the centre of the box, circle or pyramid's
// bounding box), Rotation is in radians (positive turns clockwise on screen, as SpriteBatch does), forces and
// impulses are in mass-pixel units. Mass is the game's number; a geom spreads it over its area, so the moment
// of inertia follows the shape.
using System;
using System.Collections.Generic;
using FarseerGames.FarseerPhysics.Collisions;
using Microsoft.Xna.Framework;
using ABody = nkast.Aether.Physics2D.Dynamics.Body;
using ABodyType = nkast.Aether.Physics2D.Dynamics.BodyType;

namespace FarseerGames.FarseerPhysics.Dynamics
{
    public class Body
    {
        const float P = Units.PixelsPerMetre;
        const float M = Units.MetresPerPixel;

        internal readonly ABody Aether;
        internal PhysicsSimulator Simulator;
        internal bool IsAdded;
        internal bool IsDisposed;
        internal readonly List<Geom> Geoms = new List<Geom>();

        float _mass;
        float _momentOfInertia;  // mass * px^2, used until a geom gives the body its shape
        bool _isStatic;

        /// <summary>The game's name for the body (the actor's tag); used to find actors by body.</summary>
        public string Tag;

        /// <summary>The game's own flags: a failure block, and one the level threshold ignores.</summary>
        public bool IsFailure;
        public bool IsIgnoredByThreshold;

        /// <summary>
        /// A body the win check, the cull box and the flora watch: it moves, is no failure block and is
        /// not ignored by the threshold.
        /// </summary>
        public bool IsGameplayRelevant
        {
            get { return !_isStatic && !IsFailure && !IsIgnoredByThreshold; }
        }

        /// <summary>The game's Actor that owns this body (typed object: the actor lives in the game assembly).</summary>
        public object ActorOwningThisBody;

        /// <summary>Kept for the game; Aether decides rest itself (sleep is off, as in Farseer 2.x).</summary>
        public float MinimumVelocity;

        internal Body(float mass, float momentOfInertia)
        {
            Aether = new ABody();
            Aether.BodyType = ABodyType.Dynamic;
            Aether.SleepingAllowed = false;
            Aether.Tag = this;
            _mass = mass;
            _momentOfInertia = momentOfInertia;
            UpdateMass();
        }

        /// <summary>Centre of the body in pixels.</summary>
        public Vector2 Position
        {
            get { return Aether.Position * P; }
            set { Do(() => Aether.Position = value * M); }
        }

        /// <summary>Radians, not wrapped: neighbouring chain links stay close, so averages hold.</summary>
        public float Rotation
        {
            get { return Aether.Rotation; }
            internal set { Do(() => Aether.Rotation = value); }
        }

        /// <summary>Pixels per second.</summary>
        public Vector2 LinearVelocity
        {
            get { return Aether.LinearVelocity * P; }
        }

        /// <summary>Radians per second.</summary>
        internal float AngularVelocity
        {
            get { return Aether.AngularVelocity; }
        }

        public float Mass
        {
            get { return _mass; }
        }

        public bool IsStatic
        {
            get { return _isStatic; }
            set
            {
                _isStatic = value;
                Do(() =>
                {
                    Aether.BodyType = value ? ABodyType.Static : ABodyType.Dynamic;
                    if (value) { Aether.LinearVelocity = Vector2.Zero; Aether.AngularVelocity = 0; }
                    UpdateMass();
                });
            }
        }

        // Forces act over the next step; one applied from inside a collision callback waits for the step after.

        /// <summary>Force for the next step at a point given in body coordinates (pixels).</summary>
        public void ApplyForceAtLocalPoint(Vector2 force, Vector2 point)
        {
            Do(() => Aether.ApplyForce(force * M, Aether.GetWorldPoint(point * M)));
        }

        /// <summary>Force for the next step at a point given in world coordinates (pixels).</summary>
        internal void ApplyForceAtWorldPoint(Vector2 force, Vector2 point)
        {
            Do(() => Aether.ApplyForce(force * M, point * M));
        }

        /// <summary>Torque for the next step (mass * px^2 / s^2).</summary>
        internal void ApplyTorque(float torque)
        {
            Do(() => Aether.ApplyTorque(torque * M * M));
        }

        /// <summary>Immediate change of angular momentum (mass * px^2 / s).</summary>
        public void ApplyAngularImpulse(float impulse)
        {
            Aether.ApplyAngularImpulse(impulse * M * M);
        }

        /// <summary>World position (pixels) of a point given in body coordinates.</summary>
        public Vector2 GetWorldPosition(Vector2 localPosition)
        {
            return Aether.GetWorldPoint(localPosition * M) * P;
        }

        /// <summary>Body coordinates (pixels) of a world position.</summary>
        public Vector2 GetLocalPosition(Vector2 worldPosition)
        {
            return Aether.GetLocalPoint(worldPosition * M) * P;
        }

        /// <summary>Velocity (px/s) of the body's material at a world point.</summary>
        public void GetVelocityAtWorldPoint(ref Vector2 worldPoint, out Vector2 velocity)
        {
            velocity = Aether.GetLinearVelocityFromWorldPoint(worldPoint * M) * P;
        }

        /// <summary>
        /// Runs a change now, or after the step when Aether's world is locked (inside a collision callback).
        /// </summary>
        internal void Do(Action change)
        {
            if (Aether.World != null && Aether.World.IsLocked) { Simulator.Defer(change); }
            else { change(); }
        }

        /// <summary>
        /// Gives the Aether body the game's mass: spread evenly over the geoms' area, so the centre of
        /// mass and the inertia follow the shape; without a geom, the factory's inertia stands in.
        /// </summary>
        internal void UpdateMass()
        {
            if (_isStatic) { return; }
            float area = 0;
            foreach (var fixture in Aether.FixtureList) { area += fixture.Shape.MassData.Area; }
            if (area > 1e-9f && _mass > 0)
            {
                foreach (var fixture in Aether.FixtureList) { fixture.Shape.Density = _mass / area; }
                Aether.ResetMassData();
            }
            else
            {
                Aether.ResetMassData();
                Aether.Mass = _mass > 0 ? _mass : 1f;
                if (_momentOfInertia > 0) { Aether.Inertia = _momentOfInertia * M * M; }
            }
        }
    }
}
