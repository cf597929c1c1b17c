/*
 * Tracks one gamepad across two consecutive polls and derives stick, trigger and button changes
 * from the pair. Each Update moves the current state into the previous slot and reads a fresh
 * state for Index. Update must therefore run once per frame for the velocity and press properties
 * to mean one frame's change. Stick Y values are negated so that pushing up gives a negative Y,
 * matching screen coordinates where Y grows downward.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;

namespace PhysicsDemolition
{
	public class CameraInputHelper
	{
		// Fields
		private GamePadState _lastGamepadState;
		private GamePadState _currentGamepadState;
		private PlayerIndex _index;
		/// <summary>
		/// False until the first Update. It decides whether setting Index re-reads the pad at once.
		/// </summary>
		private bool refreshData;

		public GamePadState LastGamepadState
		{
			get { return _lastGamepadState; }
		}

		public GamePadState CurrentGamepadState
		{
			get { return _currentGamepadState; }
		}

		public void Update()
		{
			if (!refreshData)
			{
				refreshData = true;
			}
			_lastGamepadState = _currentGamepadState;
			_currentGamepadState = GamePad.GetState(_index);
		}

		public PlayerIndex Index
		{
			set
			{
				_index = value;

				if (refreshData)
				{
					// Two reads fill both the previous and current slots from the new pad, so no
					// press or velocity is worked out across two different controllers.
					Update();
					Update();
				}
			}
			get { return _index; }
		}



        public Vector2 LeftStickPosition
        {
            get
            {

                return new Vector2(_currentGamepadState.ThumbSticks.Left.X, -CurrentGamepadState.ThumbSticks.Left.Y);
            }
        }


		public Vector2 RightStickPosition
		{
			get
			{
                return new Vector2(_currentGamepadState.ThumbSticks.Right.X, -_currentGamepadState.ThumbSticks.Right.Y);
			}
		}

        public Vector2 LeftStickVelocity
        {
            get
            {
                // The change since the previous Update: X going from 0.2 to 0.5 gives 0.3. Y is
                // negated as in the position properties.
                Vector2 velocity = _currentGamepadState.ThumbSticks.Left - _lastGamepadState.ThumbSticks.Left;
                return new Vector2(velocity.X, -velocity.Y);
            }
        }

        public Vector2 RightStickVelocity
        {
            get
            {
                Vector2 velocity = _currentGamepadState.ThumbSticks.Right - _lastGamepadState.ThumbSticks.Right;
                return new Vector2(velocity.X, -velocity.Y);
            }
        }

        public float LeftTriggerPosition
        {
            get { return _currentGamepadState.Triggers.Left; }
        }

        public float RightTriggerPosition
        {
            get { return _currentGamepadState.Triggers.Right; }
        }

        public float LeftTriggerVelocity
        {
            get { return _currentGamepadState.Triggers.Left - _lastGamepadState.Triggers.Left; }
        }

        public float RightTriggerVelocity
        {
            get { return _currentGamepadState.Triggers.Right - _lastGamepadState.Triggers.Right; }
        }

        public bool ExitRequested
        {
            // Both buttons must be held through two consecutive Updates, so tapping both for a
            // single poll does not count.
            get { return (IsCurPress(Buttons.Start))&&(IsCurPress(Buttons.Back)); }
        }

        // Public methods
        public bool IsNewPress(Buttons button)
        {
            return (LastGamepadState.IsButtonUp(button) && CurrentGamepadState.IsButtonDown(button));
        }

        public bool IsCurPress(Buttons button)
        {
            // True only while the button is down in both polls, so it is false on the poll where
            // the press begins.
            return (LastGamepadState.IsButtonDown(button) && CurrentGamepadState.IsButtonDown(button));
        }

        public bool IsOldPress(Buttons button)
        {
            // Release edge: the button was down at the last poll and is up now.
            return (LastGamepadState.IsButtonDown(button) && CurrentGamepadState.IsButtonUp(button));
        }
	}
}
