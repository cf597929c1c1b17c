/*
 * Builds a water area from a wave controller and a fluid drag controller. Initialize copies the
 * wave generator settings into the wave controller and registers the drag controller with the
 * physics simulator. Its entry event feeds each entering body's vertex velocities back into the
 * waves. Update advances the waves each frame.
 */
using System;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Controllers;
using FarseerGames.FarseerPhysics.Interfaces;
using FarseerGames.FarseerPhysics.Mathematics;
using Microsoft.Xna.Framework;

namespace PhysicsDemolition
{
    public class WaterModel
    {
        #region Properties

        public WaveController WaveController { get; private set; }

        public FluidDragController FluidDragController { get; private set; }

        public float WaveGeneratorMax { get; set; }
        public float WaveGeneratorMin { get; set; }
        public float WaveGeneratorStep { get; set; }

        #endregion

        #region Initialization

        /// <summary>
        /// These settings are copied only when Initialize runs, so changes made after it have no
        /// effect.
        /// </summary>
        public WaterModel()
        {
            WaveGeneratorMax = 20f;
            WaveGeneratorMin = 0.0f;
            WaveGeneratorStep = 0.0f;
        }


        public void Initialize(PhysicsSimulator physicsSimulator, Vector2 position, Vector2 size)
        {
            // Configure wave controller
            WaveController = new WaveController();
            WaveController.Position = position;
            WaveController.Width = size.X;
            WaveController.Height = size.Y;
            WaveController.NodeCount = 100;
            WaveController.DampingCoefficient = 0.98f;
            WaveController.Frequency = 0.001f;

            WaveController.WaveGeneratorMax = WaveGeneratorMax;
            WaveController.WaveGeneratorMin = WaveGeneratorMin;
            WaveController.WaveGeneratorStep = WaveGeneratorStep;

            WaveController.Initialize();
            
            // Configure fluid drag controller
            FluidDragController = new FluidDragController();
            FluidDragController.Initialize(WaveController, 0.004f, 0.98f, 0.002f, physicsSimulator.Gravity);
            // Bodies entering the water raise this event, which turns their entry speed into
            // waves.
            FluidDragController.Entry += new FluidDragController.EntryEventHandler(this.EntryEventHandler);
            
            // Add the drag controller to the simulator
            physicsSimulator.Add(FluidDragController);
        }

        #endregion

        #region Methods

        public void Reset()
        {
            FluidDragController.Reset();
        }

        public void Update(TimeSpan elapsedTime)
        {
            // The same elapsed seconds are passed for both arguments.
            WaveController.Update((float)elapsedTime.TotalSeconds, (float)elapsedTime.TotalSeconds);
        }


        public void EntryEventHandler(Geom geom, Vertices verts)
        {
            for (int i = 0; i < verts.Count; i++)
            {
                Vector2 velocityAtPoint;
                Vector2 worldPoint =  verts[i];
                geom.Body.GetVelocityAtWorldPoint(ref worldPoint, out velocityAtPoint);
                // The mass terms cancel, so each vertex disturbs the wave at its X by its vertical
                // velocity divided by 100. For example, a vertex entering at Y velocity 250 adds
                // 2.5.
                WaveController.Disturb(verts[i].X, velocityAtPoint.Y * geom.Body.Mass / (100.0f * geom.Body.Mass));
            }
        }

        #endregion
    }
}
