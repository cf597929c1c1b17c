#region Using Statements
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
#endregion

namespace PhysicsDemolition
{
    /// <summary>
    /// Helper for reading input from keyboard and gamepad. Supports checking both
    /// for new button and key presses, and testing for user defined buttons gestures.
    /// </summary>
    public class InputState
    {
        #region Fields

        public const int MaxInputs = 4;

        public readonly KeyboardState[] CurrentKeyboardStates;
        public readonly GamePadState[] CurrentGamePadStates;

        public readonly KeyboardState[] LastKeyboardStates;
        public readonly GamePadState[] LastGamePadStates;

        // gamepad button autorepeat timers for each player
        public readonly float[] GamePadButtonHeldTime_A;
        public readonly float[] GamePadButtonHeldTime_B;
        public readonly float[] GamePadButtonHeldTime_Y;

        public readonly bool[] GamePadWasConnected;

        #endregion

        #region Initialization

        /// <summary>
        /// Constructs a new input state.
        /// </summary>
        public InputState()
        {
            CurrentKeyboardStates = new KeyboardState[MaxInputs];
            CurrentGamePadStates = new GamePadState[MaxInputs];

            LastKeyboardStates = new KeyboardState[MaxInputs];
            LastGamePadStates = new GamePadState[MaxInputs];

            GamePadButtonHeldTime_A = new float[MaxInputs];
            GamePadButtonHeldTime_B = new float[MaxInputs];
            GamePadButtonHeldTime_Y = new float[MaxInputs];

            GamePadWasConnected = new bool[MaxInputs];
        }

        #endregion

        #region Public Methods


        /// <summary>
        /// Reads the latest state of the keyboard and gamepad.
        /// </summary>
        public void Update(float elapsedTime)
        {
            for (int i = 0; i < MaxInputs; i++)
            {
                LastKeyboardStates[i] = CurrentKeyboardStates[i];
                LastGamePadStates[i] = CurrentGamePadStates[i];

                CurrentKeyboardStates[i] = Keyboard.GetState((PlayerIndex)i);
                CurrentGamePadStates[i] = GamePad.GetState((PlayerIndex)i, GamePadDeadZone.Circular);

                // Keep track of whether a gamepad has ever been
                // connected, so we can detect if it is unplugged
                if (CurrentGamePadStates[i].IsConnected)
                {
                    GamePadWasConnected[i] = true;
                }

                
                if (      CurrentGamePadStates[i].IsButtonDown(Buttons.A)
                       && LastGamePadStates[i].IsButtonDown(Buttons.A)
                   )
                {
                    GamePadButtonHeldTime_A[i] += elapsedTime;
                }
                else
                {
                    GamePadButtonHeldTime_A[i] = 0;
                }

                if (   CurrentGamePadStates[i].IsButtonDown(Buttons.B)
                    && LastGamePadStates[i].IsButtonDown(Buttons.B)
                   )
                {
                    GamePadButtonHeldTime_B[i] += elapsedTime;
                }
                else
                {
                    GamePadButtonHeldTime_B[i] = 0;
                }

                if (      CurrentGamePadStates[i].IsButtonDown(Buttons.Y)
                       && LastGamePadStates[i].IsButtonDown(Buttons.Y)
                   )
                {
                    GamePadButtonHeldTime_Y[i] += elapsedTime;
                }
                else
                {
                    GamePadButtonHeldTime_Y[i] = 0;
                }

            }
        }


        /// <summary>
        /// Helper for checking if a key was pressed during this update. The
        /// controllingPlayer parameter specifies which player to read input for.
        /// If this is null, it will accept input from any player. When a keypress
        /// is detected, the output playerIndex reports which player pressed it.
        /// </summary>
        public bool IsNewKeyPress(Keys key, PlayerIndex? controllingPlayer,
                                                  out PlayerIndex playerIndex)
        {
            if (controllingPlayer.HasValue)
            {
                // Read input from the specified player.
                playerIndex = controllingPlayer.Value;

                int i = (int)playerIndex;

                return (CurrentKeyboardStates[i].IsKeyDown(key) &&
                        LastKeyboardStates[i].IsKeyUp(key));
            }
            else
            {
                // Accept input from any player.
                return (IsNewKeyPress(key, PlayerIndex.One, out playerIndex) ||
                        IsNewKeyPress(key, PlayerIndex.Two, out playerIndex) ||
                        IsNewKeyPress(key, PlayerIndex.Three, out playerIndex) ||
                        IsNewKeyPress(key, PlayerIndex.Four, out playerIndex));
            }
        }

        /// <summary>
        /// Helper for checking if a key was released during this update. The
        /// controllingPlayer parameter specifies which player to read input for.
        /// If this is null, it will accept input from any player. When a key release
        /// is detected, the output playerIndex reports which player released it.
        /// </summary>
        public bool IsNewKeyRelease(Keys key, PlayerIndex? controllingPlayer,
                                                  out PlayerIndex playerIndex)
        {
            if (controllingPlayer.HasValue)
            {
                // Read input from the specified player.
                playerIndex = controllingPlayer.Value;

                int i = (int)playerIndex;

                return (CurrentKeyboardStates[i].IsKeyUp(key) &&
                        LastKeyboardStates[i].IsKeyDown(key));
            }
            else
            {
                // Accept input from any player.
                return (IsNewKeyRelease(key, PlayerIndex.One, out playerIndex) ||
                        IsNewKeyRelease(key, PlayerIndex.Two, out playerIndex) ||
                        IsNewKeyRelease(key, PlayerIndex.Three, out playerIndex) ||
                        IsNewKeyRelease(key, PlayerIndex.Four, out playerIndex));
            }
        }

        /// <summary>
        /// Helper for checking if a button was pressed during this update.
        /// The controllingPlayer parameter specifies which player to read
        /// input for. If this is null, it will accept input from any player.
        /// When a button press is detected, the output playerIndex reports
        /// which player pressed it.
        /// </summary>
        public bool IsNewButtonPress(Buttons button, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            if (controllingPlayer.HasValue)
            {
                // Read input from the specified player.
                playerIndex = controllingPlayer.Value;

                int i = (int)playerIndex;

                bool isPressed = (CurrentGamePadStates[i].IsButtonDown(button) &&
                                  LastGamePadStates[i].IsButtonUp(button));

                if (!isPressed)
                {
                    if (button == Buttons.A)
                    {
                        // A has autorepeat
                        if (GamePadButtonHeldTime_A[i] > Dashboard.autoRepeatButtonTime)
                        {
                            isPressed = true;
                            GamePadButtonHeldTime_A[i] = 0;
                        }
                    }
                    else if (button == Buttons.B)
                    {
                        // B has autorepeat
                        if (GamePadButtonHeldTime_B[i] > Dashboard.autoRepeatButtonTime)
                        {
                            isPressed = true;
                            GamePadButtonHeldTime_B[i] = 0;
                        }
                    }
                    else if (button == Buttons.Y)
                    {
                        // Y has autorepeat
                        if (GamePadButtonHeldTime_Y[i] > Dashboard.autoRepeatButtonTime)
                        {
                            isPressed = true;
                            GamePadButtonHeldTime_Y[i] = 0;
                        }
                    }
                }

                return isPressed;
            }
            else
            {
                // Accept input from any player.
                return (IsNewButtonPress(button, PlayerIndex.One, out playerIndex) ||
                        IsNewButtonPress(button, PlayerIndex.Two, out playerIndex) ||
                        IsNewButtonPress(button, PlayerIndex.Three, out playerIndex) ||
                        IsNewButtonPress(button, PlayerIndex.Four, out playerIndex));
            }
        }

        /// <summary>
        /// Helper for checking if a button was released during this update.
        /// The controllingPlayer parameter specifies which player to read
        /// input for. 
        /// </summary>
        public bool IsNewButtonRelease(Buttons button, PlayerIndex controllingPlayer)
        {
            int i = (int)controllingPlayer;

            return (CurrentGamePadStates[i].IsButtonUp(button) &&
                    LastGamePadStates[i].IsButtonDown(button));
        }

        /// <summary>
        /// Helper for checking if a button has been held during this update.
        /// The controllingPlayer parameter specifies which player to read
        /// input for. 
        /// </summary>
        public bool IsButtonHeld(Buttons button, PlayerIndex controllingPlayer)
        {
            int i = (int)controllingPlayer;

            return (CurrentGamePadStates[i].IsButtonDown(button) &&
                    LastGamePadStates[i].IsButtonDown(button));
        }

        /// <summary>
        /// Helper for checking if a key has been held during this update.
        /// The controllingPlayer parameter specifies which player to read
        /// input for. 
        /// </summary>
        public bool IsKeyHeld(Keys key, PlayerIndex controllingPlayer)
        {
            int i = (int)controllingPlayer;

            return (CurrentKeyboardStates[i].IsKeyDown(key) &&
                    LastKeyboardStates[i].IsKeyDown(key));
        }

        /// <summary>
        /// Checks for a "menu select" input action.
        /// The controllingPlayer parameter specifies which player to read input for.
        /// If this is null, it will accept input from any player.
        /// When the action is detected, the output playerIndex reports which player
        /// pressed it.
        /// </summary>
        public bool IsMenuSelect(PlayerIndex? controllingPlayer,
                            out PlayerIndex playerIndex)
        {
            return IsNewKeyPress(Keys.Space, controllingPlayer, out playerIndex) ||
                   IsNewKeyPress(Keys.Enter, controllingPlayer, out playerIndex) ||
                   IsNewKeyPress(Keys.A, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(Buttons.A, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(Buttons.Start, controllingPlayer, out playerIndex);
        }

        /// <summary>
        /// Checks for an "X" input action.
        /// </summary>
        public bool IsMenuX(PlayerIndex? controllingPlayer,
                            out PlayerIndex playerIndex)
        {
            return IsNewKeyPress(Keys.X, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(Buttons.X, controllingPlayer, out playerIndex);
        }

        /// <summary>
        /// Checks for a "menu cancel" input action.
        /// The controllingPlayer parameter specifies which player to read input for.
        /// If this is null, it will accept input from any player.
        /// When the action is detected, the output playerIndex reports which player
        /// pressed it.
        /// </summary>
        public bool IsMenuCancel(PlayerIndex? controllingPlayer,
                                 out PlayerIndex playerIndex)
        {
            return IsNewKeyPress(Keys.Escape, controllingPlayer, out playerIndex) ||
                   IsNewKeyPress(Keys.B, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(Buttons.B, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(Buttons.Back, controllingPlayer, out playerIndex);
        }

        /// <summary>
        /// Checks for a "menu up" input action.
        /// The controllingPlayer parameter specifies which player to read input for.
        /// If this is null, it will accept input from any player.
        /// When the action is detected, the output playerIndex reports which player
        /// pressed it.
        /// </summary>
        public bool IsMenuUp(PlayerIndex? controllingPlayer,
                              out PlayerIndex playerIndex)
        {
            return IsNewKeyPress(Keys.Up, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(Buttons.DPadUp, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(Buttons.LeftThumbstickUp, controllingPlayer, out playerIndex);
        }

        /// <summary>
        /// Checks for a "menu down" input action.
        /// The controllingPlayer parameter specifies which player to read input for.
        /// If this is null, it will accept input from any player.
        /// When the action is detected, the output playerIndex reports which player
        /// pressed it.
        /// </summary>
        public bool IsMenuDown(PlayerIndex? controllingPlayer,
                                out PlayerIndex playerIndex)
        {
            return IsNewKeyPress(Keys.Down, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(Buttons.DPadDown, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(Buttons.LeftThumbstickDown, controllingPlayer, out playerIndex);
        }

        /// <summary>
        /// Checks for a "menu left" input action.
        /// The controllingPlayer parameter specifies which player to read input for.
        /// If this is null, it will accept input from any player.
        /// When the action is detected, the output playerIndex reports which player
        /// pressed it.
        /// </summary>
        public bool IsMenuLeft(PlayerIndex? controllingPlayer,
                                out PlayerIndex playerIndex)
        {
            return IsNewKeyPress(Keys.Left, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(Buttons.DPadLeft, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(Buttons.LeftThumbstickLeft, controllingPlayer, out playerIndex);
        }

        /// <summary>
        /// Checks for a "menu right" input action.
        /// The controllingPlayer parameter specifies which player to read input for.
        /// If this is null, it will accept input from any player.
        /// When the action is detected, the output playerIndex reports which player
        /// pressed it.
        /// </summary>
        public bool IsMenuRight(PlayerIndex? controllingPlayer,
                                 out PlayerIndex playerIndex)
        {
            return IsNewKeyPress(Keys.Right, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(Buttons.DPadRight, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(Buttons.LeftThumbstickRight, controllingPlayer, out playerIndex);
        }

        /// <summary>
        /// Checks for a "pause the game" input action.
        /// The controllingPlayer parameter specifies which player to read
        /// input for. If this is null, it will accept input from any player.
        /// </summary>
        public bool IsPauseGame(PlayerIndex? controllingPlayer, out PlayerIndex playerIndex)
        {
            return IsNewKeyPress(Keys.Escape, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(Buttons.Back, controllingPlayer, out playerIndex) ||
                   IsNewButtonPress(Buttons.Start, controllingPlayer, out playerIndex);
        }

        #endregion
    }
}
