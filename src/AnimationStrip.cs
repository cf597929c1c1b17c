/*
 * Holds the frame names and timing of one animation, keyed by start and end states and two image
 * strings; Initialise must run after Frames and CycleDuration are filled in.
 */
using System.Collections.Generic;
using System.Linq;

namespace PhysicsDemolition
{
    /// <summary>
    /// An AnimationStrip holds the data for one animation
    /// (an expression animated from one expression state to
    /// another expression state)
    /// </summary>
    public class AnimationStrip
    {
        public ExpressionState Key_StateFrom;
        public ExpressionState Key_StateTo;
        public string Key_ImageColorString;
        public string Key_ImageConfigString;

        // Our list of frames (images)
        public List<string> Frames;

        public bool InfiniteRepeats;
        public int CycleCount;
        public float CycleDuration;

        private float _timePerFrame;

        public float TimePerFrame { get { return _timePerFrame; } }

        public AnimationStrip()
        {
            Frames = new List<string>();
        }

        public void Initialise()
        {
            // Spreads one cycle evenly, e.g. 1.2 seconds over 4 frames gives 0.3 each; with no
            // frames, the float division gives infinity or NaN instead of throwing.
            _timePerFrame = CycleDuration / Frames.Count;
        }
    }
}
