// Replacement for Farseer Physics 2.x over Aether.Physics2D: joints over Aether joints. As in Farseer 2.x a
// joint breaks (is switched off and raises Broke) when its JointError exceeds its Breakpoint. Farseer's
// JointError was the gap its soft solver let open between the two anchors; Aether's solver leaves no gap to
// speak of, so JointError here is the joint's load: its reaction force in pixel units times (1/60 s)^2 over
// one unit of mass, i.e. how far that force would move a mass-1 block in one 1/60 s step. A breakpoint B so
// holds a load of B * 3600 (about B * 25 times the weight of a mass-1 block under gravity 145). A pin under a
// mass-1 block reads 0.04, a hanging 19-link chain's end about 0.3, a bomb going off within reach of a pinned
// block about 1 to 4.
using System;
using Microsoft.Xna.Framework;
using AJoint = nkast.Aether.Physics2D.Dynamics.Joints.Joint;
using ABody = nkast.Aether.Physics2D.Dynamics.Body;
using ARevoluteJoint = nkast.Aether.Physics2D.Dynamics.Joints.RevoluteJoint;
using AWeldJoint = nkast.Aether.Physics2D.Dynamics.Joints.WeldJoint;

namespace FarseerGames.FarseerPhysics.Dynamics.Joints
{
    public abstract class Joint
    {
        const float ReferenceStep = 1f / 60f;

        internal AJoint Aether;
        internal PhysicsSimulator Simulator;
        internal readonly Body Body1;
        internal readonly Body Body2;  // null: fixed to the world
        internal readonly Vector2 Anchor;  // world pixels at creation

        /// <summary>A load (see the file comment) above this breaks the joint: it is removed and raises Broke.</summary>
        public float Breakpoint = float.MaxValue;

        public event EventHandler<EventArgs> Broke;

        internal Joint(Body body1, Body body2, Vector2 worldAnchor)
        {
            Body1 = body1;
            Body2 = body2;
            Anchor = worldAnchor;
        }

        /// <summary>Makes the Aether joint once the simulator (and its world anchor body) is known.</summary>
        internal void Attach(PhysicsSimulator simulator)
        {
            Simulator = simulator;
            ABody a = Body1 != null ? Body1.Aether : simulator.WorldAnchor;
            ABody b = Body2 != null ? Body2.Aether : simulator.WorldAnchor;
            if (a == b || a.World != simulator.World || b.World != simulator.World) { return; }
            Aether = Create(a, b, Anchor * Units.MetresPerPixel);
            simulator.World.Add(Aether);
        }

        internal abstract AJoint Create(ABody a, ABody b, Vector2 anchorMetres);

        /// <summary>After a step: measure the load and break past the breakpoint.</summary>
        internal void Check(float dt)
        {
            if (Aether == null) { return; }
            Vector2 reactionForce = Aether.GetReactionForce(1f / dt);
            float jointError = reactionForce.Length() * ReferenceStep * ReferenceStep * Units.PixelsPerMetre;
            if (jointError <= Breakpoint) { return; }
            // A joint that breaks in a step did not hold in it: give back the impulse it applied, so a bomb
            // that snaps a weld or chain still throws the bodies (Farseer's soft joints let them part).
            Vector2 impulse = reactionForce * dt;
            float angularImpulse = Aether.GetReactionTorque(1f / dt) * dt;
            Aether.BodyB.ApplyLinearImpulse(-impulse, Aether.WorldAnchorB);
            Aether.BodyB.ApplyAngularImpulse(-angularImpulse);
            Aether.BodyA.ApplyLinearImpulse(impulse, Aether.WorldAnchorB);
            Aether.BodyA.ApplyAngularImpulse(angularImpulse);
            Simulator.Remove(this);
            Broke?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>Two bodies turning about a shared point.</summary>
    public class RevoluteJoint : Joint
    {
        internal RevoluteJoint(Body body1, Body body2, Vector2 initialAnchorPosition)
            : base(body1, body2, initialAnchorPosition)
        {
        }

        internal override AJoint Create(ABody a, ABody b, Vector2 anchor)
        {
            return new ARevoluteJoint(a, b, anchor, true);
        }
    }

    /// <summary>A body turning about a fixed world point.</summary>
    public class FixedRevoluteJoint : Joint
    {
        internal FixedRevoluteJoint(Body body, Vector2 anchor) : base(body, null, anchor)
        {
        }

        internal override AJoint Create(ABody a, ABody b, Vector2 anchor)
        {
            return new ARevoluteJoint(b, a, anchor, true);
        }
    }

    /// <summary>Two bodies held rigidly together at a world point; either may be null (the world).</summary>
    public class WeldJoint : Joint
    {
        public WeldJoint(Body body1, Body body2, Vector2 worldAnchor) : base(body1, body2, worldAnchor)
        {
        }

        internal override AJoint Create(ABody a, ABody b, Vector2 anchor)
        {
            return new AWeldJoint(a, b, anchor, anchor, true);
        }
    }
}
