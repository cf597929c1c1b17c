/*
 * Carries the stereo pan of an actor whose collision raised an event, so the listener can place
 * its sound.
 */
using System;

namespace PhysicsDemolition
{
    public class ActorCollisionEventArgs : EventArgs
    {
        public float PositionPanForAudio { get; set; }
    }
}
