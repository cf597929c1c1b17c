/*
 * Extends a list of actors with lookups by physics-body tag and a two-step cleanup. Cull flags
 * gameplay-relevant actors whose bodies have left the cull box, and RemoveInactive then disposes
 * and drops every flagged actor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Collisions;
using Microsoft.Xna.Framework;

namespace PhysicsDemolition
{
    /// <summary>
    /// Container for actors and useful extensions
    /// </summary>
    public class ActorList : List<Actor>
    {
        public Body GetActorBodyWithBodyTag(string BodyTag)
        {
            // Actors without a body are skipped. The first match is returned, or null.
            foreach (Actor actor in this)
            {
                if (actor.Body != null && actor.Body.Tag == BodyTag)
                { return actor.Body; }
            }
            return null;
        }
        public Actor GetActorWithBodyTag(string BodyTag)
        {
            foreach (Actor actor in this)
            {
                if (actor.Body != null && actor.Body.Tag == BodyTag)
                { return actor; }
            }
            return null;
        }

        /// <summary>
        /// Disposes/Removes inactive actors
        /// </summary>
        public void RemoveInactive()
        {
            // Dispose runs on each inactive actor before RemoveAll takes it out of the list, since
            // a removed actor can no longer be reached here.
            foreach (Actor lActor in this)
            {
                if (lActor.IsActive == false)
                {   lActor.Dispose();   }
            }
            //Invoke a predicate function that lets us remove 
            //all inactive actors
            RemoveAll(Actor.IsInactive);
        }

        public void Cull()
        {
            // The box spans Dashboard.CullMin to CullMax. Actors are only marked inactive here and
            // stay in the list until RemoveInactive runs.
            AABB CullAABB = new AABB(Dashboard.CullMin, Dashboard.CullMax);

            foreach (Actor actor in this)
            {
                if (actor.Body != null && actor.Body.IsGameplayRelevant &&
                    (CullAABB.Contains(actor.Body.Position) == false))
                {   actor.IsActive = false; }
            }
        }
    }
}
