// Replacement for Farseer Physics 2.x over Aether.Physics2D: a spring from a point on a body to a point in the
// world, in pixels, computed here each step as Farseer 2.x did: F = -(k * SpringError + d * (velocity along
// the spring)) along the spring, where SpringError is the stretch beyond the rest length (the distance at
// creation).
using System;
using Microsoft.Xna.Framework;

namespace FarseerGames.FarseerPhysics.Dynamics.Springs
{
    public class FixedLinearSpring
    {
        internal PhysicsSimulator Simulator;

        public Body Body { get; private set; }

        /// <summary>The attach point on the body, in body coordinates (pixels).</summary>
        public Vector2 BodyAttachPoint;

        /// <summary>The attach point in the world (pixels); the game moves it with the cursor.</summary>
        public Vector2 WorldAttachPoint;

        internal float SpringConstant;
        internal float DampingConstant;
        internal float RestLength;

        /// <summary>Stretch beyond the rest length, in pixels, as of the last step.</summary>
        public float SpringError { get; private set; }

        /// <summary>Past this stretch the spring stops pulling (the game also snaps the rope itself).</summary>
        public float Breakpoint = float.MaxValue;

        internal bool Enabled = true;
        public bool IsDisposed { get; internal set; }

        internal FixedLinearSpring(Body body, Vector2 bodyAttachPoint, Vector2 worldAttachPoint, float springConstant, float dampingConstant)
        {
            Body = body;
            BodyAttachPoint = bodyAttachPoint;
            WorldAttachPoint = worldAttachPoint;
            SpringConstant = springConstant;
            DampingConstant = dampingConstant;
            RestLength = Vector2.Distance(worldAttachPoint, body.GetWorldPosition(bodyAttachPoint));
        }

        /// <summary>Before a step: applies the spring force.</summary>
        internal void Update(float dt)
        {
            if (!Enabled || IsDisposed || Body.IsStatic) { return; }
            Vector2 bodyPoint = Body.GetWorldPosition(BodyAttachPoint);
            Vector2 difference = bodyPoint - WorldAttachPoint;
            float length = difference.Length();
            if (length < 1e-4f) { SpringError = -RestLength; return; }
            SpringError = length - RestLength;

            Vector2 velocity;
            Body.GetVelocityAtWorldPoint(ref bodyPoint, out velocity);
            // An explicit damper stays stable only while d * dt < mass.
            float damping = Math.Min(DampingConstant, Body.Mass / dt);
            float magnitude = SpringConstant * SpringError + damping * Vector2.Dot(velocity, difference) / length;
            Body.ApplyForceAtWorldPoint(difference / length * -magnitude, bodyPoint);

            if (Math.Abs(SpringError) > Breakpoint) { Enabled = false; }
        }

        public void Dispose()
        {
            IsDisposed = true;
            if (Simulator != null) { Simulator.SpringList.Remove(this); }
        }
    }
}
