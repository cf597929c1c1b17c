/*
 * Steps an actor through a frame-name animation looked up from a repository for a change between
 * two expression states. Trigger loads the strip and resets the frame, time and cycle counters.
 * Update then advances one frame whenever the per-frame time runs out, and
 * CurrentAnimationFrameImageName reports the name to draw. When a finite strip runs out of cycles
 * the controller stops and marks the actor's image dirty; without a strip, the caller sets frame
 * names directly.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Input.Touch;
using SpriteSheetRuntime;

namespace PhysicsDemolition
{
    public class AnimationController
    {
        string _currentAnimationFrameImageName;
        bool _isActive;
        AnimationRepository _animationRepository;
        AnimationStrip _animationStrip;
        Actor _actor;
        //Variables needed for the animation state
        float _totalTimePerFrame;
        float _remainingTimeForThisFrame;
        int _totalFrames;
        int _remainingFramesForThisCycle;
        int _totalCycles;
        int _remainingCycles;

        public string CurrentAnimationFrameImageName
        {
            get { return _currentAnimationFrameImageName; }
        }

        /// <summary>
        /// This is the current frame name with "_Map" appended, so a frame named Walk1 gives
        /// Walk1_Map.
        /// </summary>
        public string CurrentAnimationFrameImageNameNormalMap
        {
            get { return _currentAnimationFrameImageName + "_Map"; }
        }

        public bool IsActive
        {
            get { return _isActive; }
        }

        public AnimationController(AnimationRepository animationRepository, Actor actor)
        {
            _animationRepository = animationRepository;
            _actor = actor;
        }

        public void SetAnimationFrameImageName(string imageName)
        {
            _currentAnimationFrameImageName = imageName;
        }

        public void Trigger(ExpressionState stateFrom, ExpressionState stateTo, string imageColorString, string imageConfigString)
        {
            _animationStrip = _animationRepository.GetAnimationStrip(stateFrom, stateTo, imageColorString, imageConfigString);
            if (_animationStrip == null)
            { //We did not find an animation that was defined in XML, so we just expect the developer to do the image change manually at the correct time (with SetAnimationFrameImageName) 
                _isActive = false;
                _actor.ActorImageIsDirty = false;
                return;
            }
            _isActive = true;
            _actor.ActorImageIsDirty = false;
            _currentAnimationFrameImageName = _animationStrip.Frames[0];
            _totalTimePerFrame = _animationStrip.TimePerFrame;
            _totalFrames = _animationStrip.Frames.Count;
            _totalCycles = _animationStrip.CycleCount;
            _remainingTimeForThisFrame = _totalTimePerFrame;
            _remainingCycles = _totalCycles;
            _remainingFramesForThisCycle = _totalFrames;
        }

        /// <summary>
        /// Worked example with frames A, B, C: Trigger shows A and sets the remaining count to 3.
        /// Successive expiries give counts 2, 1 and 0, showing A (index 3-1-2), B and C. The next
        /// expiry makes the count -1, which wraps the cycle back to 3 with C still shown, so each
        /// cycle lasts one time slice longer than its frame count.
        /// </summary>
        public void Update(float elapsedTime)
        {
            if (!_isActive)
            {
                return;
            }
            _remainingTimeForThisFrame -= elapsedTime;
            // At most one step is taken per call, and the timer restarts at the full frame time,
            // so the overshoot of a long update is dropped.
            if (_remainingTimeForThisFrame < 0)
            {
                _remainingFramesForThisCycle -= 1;
                if (_remainingFramesForThisCycle < 0)
                {
                    // Infinite strips never use up cycles, so they keep running until the next
                    // Trigger.
                    if (!_animationStrip.InfiniteRepeats)
                    {
                        _remainingCycles -= 1;
                    }
                    _remainingFramesForThisCycle = _totalFrames;
                }
                else
                {
                    int indexInFrames = _totalFrames - 1 - _remainingFramesForThisCycle;
                    _currentAnimationFrameImageName = _animationStrip.Frames[indexInFrames];
                }
                _remainingTimeForThisFrame = _totalTimePerFrame;
            }
            //If we have entered the last frame, we lock the animation controller from further updates, so that the latest actor state is respected (rendered).
            if (_remainingCycles <= 0)
            {
                // A cycle count of zero or less stops the controller on its first Update, before
                // any frame change.
                _isActive = false;
                _actor.ActorImageIsDirty = true;
            }
        }
    }
}
