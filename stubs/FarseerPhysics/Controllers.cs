// Replacement for Farseer Physics 2.x over Aether.Physics2D: controllers run by the simulator before each
// step, and the water pair WaterModel builds: a wave height field (the fluid container) and a drag controller
// that floats and slows geoms inside it.
using System;
using System.Collections.Generic;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Interfaces;
using Microsoft.Xna.Framework;

namespace FarseerGames.FarseerPhysics.Interfaces
{
    public interface IFluidContainer
    {
        bool Contains(ref Vector2 vector);
    }
}

namespace FarseerGames.FarseerPhysics.Controllers
{
    public abstract class Controller
    {
        internal PhysicsSimulator Simulator;
        public abstract void Update(float dt, float dtReal);
    }

    /// <summary>A water body in pixels whose surface carries damped waves.</summary>
    public class WaveController : Controller, IFluidContainer
    {
        public Vector2 Position;
        public float Width;
        public float Height;
        public int NodeCount;
        public float DampingCoefficient = .95f;
        /// <summary>Seconds between wave updates.</summary>
        public float Frequency = .18f;
        public float WaveGeneratorMax;
        public float WaveGeneratorMin;
        public float WaveGeneratorStep;

        float[] _current = new float[0], _previous = new float[0], _next = new float[0];
        float _timePassed;
        float _generator;

        public void Initialize()
        {
            int n = Math.Max(NodeCount, 2);
            _current = new float[n];
            _previous = new float[n];
            _next = new float[n];
            _generator = WaveGeneratorMin;
        }

        /// <summary>Pushes the surface at world x by offset pixels (down is positive).</summary>
        public void Disturb(float x, float offset)
        {
            int i = NodeIndex(x);
            if (i >= 0) { _current[i] += offset; }
        }

        public override void Update(float dt, float dtReal)
        {
            _timePassed += dt;
            if (_timePassed < Frequency || _current.Length < 3) { return; }
            _timePassed = 0;
            if (WaveGeneratorStep != 0)
            {
                _generator += WaveGeneratorStep;
                if (_generator > WaveGeneratorMax || _generator < WaveGeneratorMin) { WaveGeneratorStep = -WaveGeneratorStep; }
                _current[_current.Length - 1] = _generator;
            }
            for (int i = 1; i < _current.Length - 1; i++)
            {
                _next[i] = ((_current[i - 1] + _current[i + 1]) - _previous[i]) * DampingCoefficient;
            }
            float[] oldPrevious = _previous;
            _previous = _current;
            _current = _next;
            _next = oldPrevious;
        }

        int NodeIndex(float x)
        {
            if (_current.Length == 0 || Width <= 0 || x < Position.X || x > Position.X + Width) { return -1; }
            return (int)Math.Round((x - Position.X) / Width * (_current.Length - 1));
        }

        public bool Contains(ref Vector2 vector)
        {
            int i = NodeIndex(vector.X);
            return i >= 0 && vector.Y > Position.Y + _current[i] && vector.Y < Position.Y + Height;
        }
    }

    /// <summary>Buoyancy and drag for geoms inside a fluid container; Entry fires as a geom goes in.</summary>
    public class FluidDragController : Controller
    {
        public delegate void EntryEventHandler(Geom geom, Vertices verts);
        public event EntryEventHandler Entry;

        IFluidContainer _container;
        float _density, _linearDrag, _rotationalDrag;
        Vector2 _gravity;
        readonly HashSet<Geom> _inside = new HashSet<Geom>();

        public void Initialize(IFluidContainer fluidContainer, float density, float linearDragCoefficient, float rotationalDragCoefficient, Vector2 gravity)
        {
            _container = fluidContainer;
            _density = density;
            _linearDrag = linearDragCoefficient;
            _rotationalDrag = rotationalDragCoefficient;
            _gravity = gravity;
        }

        public void Reset()
        {
            _inside.Clear();
        }

        public override void Update(float dt, float dtReal)
        {
            if (_container == null || Simulator == null) { return; }
            foreach (Geom geom in Simulator.GeomList.ToArray())
            {
                if (geom.Body.IsStatic) { continue; }
                Vertices world = geom.WorldVertices;
                var submerged = new Vertices();
                foreach (Vector2 v in world)
                {
                    Vector2 p = v;
                    if (_container.Contains(ref p)) { submerged.Add(v); }
                }
                if (submerged.Count == 0) { _inside.Remove(geom); continue; }
                if (_inside.Add(geom) && Entry != null) { Entry(geom, submerged); }

                // The submerged area is estimated as the geom's whole area times the share of its
                // outline points that lie in the fluid, rather than taken from the polygon those
                // points form as Farseer 2.x does; for example, a 400 px² box with 2 of its 4
                // corners under the surface counts as 200 px².
                float area = geom.Area * submerged.Count / world.Count;
                Vector2 centre = submerged.GetCentroid();
                Vector2 velocity;
                geom.Body.GetVelocityAtWorldPoint(ref centre, out velocity);
                geom.Body.ApplyForceAtWorldPoint(-_gravity * _density * area - velocity * _linearDrag * area, centre);
                geom.Body.ApplyTorque(-geom.Body.AngularVelocity * _rotationalDrag * area);
            }
        }
    }
}
