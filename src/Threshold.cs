/*
 * Decides when a level ends, using a rectangular zone built from the line this actor draws. Each
 * Update checks whether any gameplay-relevant physics body is still inside the zone. Once none is,
 * and every such body has slowed down if that was asked for, a short countdown raises the static
 * passed event. A longer countdown raises the failed event when bodies remain but the gameplay
 * screen reports no weapons left. EndPosition must be set before Load, because Load builds the
 * zone from it, and the passed flags come from the screen's weapon usage time.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using SpriteSheetRuntime;
using FarseerGames.FarseerPhysics;
using FarseerGames.FarseerPhysics.Factories;
using FarseerGames.FarseerPhysics.Mathematics;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Collisions;

namespace PhysicsDemolition
{
    public class Threshold : Actor
    {
        /// <summary>
        /// Both events are static, so listeners hear every threshold, and they are raised with a
        /// null sender. The empty delegate gives each event a handler from the start, so raising it
        /// with no subscribers does nothing.
        /// </summary>
        public static event EventHandler<ThresholdEventArgs> EventOnLevelPassed = delegate { };
        public static event EventHandler<EventArgs> EventOnLevelFailed = delegate { };
        protected Vector2 _endPosition;
        protected FarseerGames.FarseerPhysics.Collisions.AABB _aabb;
        LineBrush _lineBrush;
        bool _successNeedsStillnessCheck;
        /// <summary>
        /// Seconds the win condition must hold before the pass is raised, and seconds the fail
        /// condition must hold; each is reset after its event fires.
        /// </summary>
        float _timerSuccess = Dashboard.ThresholdTimer_Success;
        float _timerFailure = Dashboard.ThresholdTimer_Failure;

        public Vector2 EndPosition
        {
            get { return _endPosition; }
            set { _endPosition = value; }
        }

        public FarseerGames.FarseerPhysics.Collisions.AABB Aabb
        {
            get { return _aabb; }
        }

        public Threshold(Vector2 position, bool successNeedsStillnessCheck, PhysicsSimulator physicsSimulator, GameplayScreen gameplayScreen, ScreenManager screenManager)
            : base(position, physicsSimulator, gameplayScreen, screenManager)
        {
            _supportsDrawing = true;
            _isFailureBlock = false;
            _successNeedsStillnessCheck = successNeedsStillnessCheck;
        }

        public override void Load(Texture2D texture, Vector2? useThisNonCenterOrigin)
        {
            base.Load(texture, useThisNonCenterOrigin);
            // The zone runs from the line's start X at height -1300 to the end point, so the start
            // point's Y is not used. A body counts as still present while its position lies in
            // this box. Moving EndPosition after Load moves the drawn line but not the box.
            Vector2 firstCorner = new Vector2(_position.X, Dashboard.ThresholdYCoordinateUpperLimit);
            Vector2 secondCorner = new Vector2(_endPosition.X, _endPosition.Y);
            _aabb = new AABB(ref firstCorner, ref secondCorner);
            _lineBrush = new LineBrush(Dashboard.ThresholdLineThickness, Dashboard.ThresholdLineColor);
            _lineBrush.Load(Game1.GraphicsDevice);
        }

        public override void Draw(float elapsedTime, SpriteBatch spriteBatch, SpriteFont spriteFont, byte drawAlpha)
        {
            _lineBrush.Draw(spriteBatch, _position, _endPosition);
        }

        public override void OnHitByBombStrongly()
        {
            // Thresholds do not implement OnHitByBombStrongly
        }

        public override void Update(float elapsedTime)
        {
            base.Update(elapsedTime);
            if (AllBodiesAreBelowThreshold())
            {
                // This amounts to needing stillness only when the flag is set. Each frame here
                // resets the failure timer to its full 5 seconds, but the success timer keeps any
                // partial countdown when the condition breaks.
                if (!_successNeedsStillnessCheck || (_successNeedsStillnessCheck && AllBodiesAreStill()))
                {
                    _timerSuccess -= elapsedTime;
                    _timerFailure = Dashboard.ThresholdTimer_Failure;
                    if (_timerSuccess <= 0)
                    {
                        bool isCool = false;
                        bool isSingle = false;
                        bool isFast = false;
                        // Worked example: a usage time of 0.5 sets only isSingle, 800 sets only
                        // isFast, and 1300 or more leaves both false; isCool stays false on this
                        // path.
                        if (((GameplayScreen)_gameScreen).WeaponUsageTime <= Dashboard.WeaponUsageTimeForSingleItem)
                        {
                            isSingle = true;
                        }
                        else if (((GameplayScreen)_gameScreen).WeaponUsageTime < Dashboard.WeaponUsageTimeForWipeout)
                        {
                            isFast = true;
                        }
                        OnLevelPassed(isCool, isSingle, isFast);
                        _timerSuccess = Dashboard.ThresholdTimer_Success;
                    }
                }
            }
            else if (((GameplayScreen)_gameScreen).NoWeaponsLeft)
            {
                if (!_successNeedsStillnessCheck || (_successNeedsStillnessCheck && AllBodiesAreStill()))
                {
                    _timerFailure -= elapsedTime;
                    if (_timerFailure <= 0)
                    {
                        OnLevelFailed();
                        _timerFailure = Dashboard.ThresholdTimer_Failure;
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when no gameplay-relevant body has its position inside the zone. Other
        /// bodies are ignored, the first relevant body found inside ends the scan, and an empty
        /// body list counts as not cleared.
        /// </summary>
        private bool AllBodiesAreBelowThreshold()
        {
            if (_physicsSimulator.BodyList.Count == 0)
            {
                return false;
            }
            bool isWinConditionMet = true;
            foreach (FarseerGames.FarseerPhysics.Dynamics.Body body in _physicsSimulator.BodyList)
            {
                if (body.IsGameplayRelevant && _aabb.Contains(body.Position))
                {
                    isWinConditionMet = false;
                    break;
                }
            }
            return isWinConditionMet;
        }

        private bool AllBodiesAreStill()
        {
            if (_physicsSimulator.BodyList.Count == 0)
            {
                return false;
            }
            bool isWinConditionMet = true;
            foreach (FarseerGames.FarseerPhysics.Dynamics.Body body in _physicsSimulator.BodyList)
            {
                // A relevant body whose speed in simulator units is above 27 counts as still
                // moving and stops the scan.
                if (body.IsGameplayRelevant && body.LinearVelocity.Length() > Dashboard.ThresholdSpeedOfStillness)
                {
                    isWinConditionMet = false;
                    break;
                }
            }
            return isWinConditionMet;
        }

        protected virtual void OnLevelFailed()
        {
            if (Threshold.EventOnLevelFailed == null)
                return;
            Threshold.EventOnLevelFailed(null, EventArgs.Empty);
        }

        protected virtual void OnLevelPassed(bool isCool, bool isSingle, bool isFast)
        {
            if (Threshold.EventOnLevelPassed == null)
                return;
            ThresholdEventArgs e = new ThresholdEventArgs();
            e.IsCool = isCool;
            e.IsSingle = isSingle;
            e.IsFast = isFast;
            Threshold.EventOnLevelPassed(null, e);
        }
    }
}
