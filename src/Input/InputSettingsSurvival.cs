/*
 * Turns each frame's gamepad and keyboard state into a ButtonMap flag value, and stops the action
 * buttons from firing again while they stay held. Initialize creates per-button state maps and
 * hold timers for the buttons in checkButtons. Each frame, CheckInput adds elapsed time to the
 * timer of each held button and re-arms released ones. FromInput then reports a gated button only
 * if it is not already marked Pressed and its timer has passed the response limit, so CheckInput
 * should run first. All state lives in public static fields that every caller shares.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace MysticMayhem.Input
{
    /// <summary>
    /// Shares the current input between the inputType, controller or keyboard
    /// static class intitizaled at opretion system, no need for more 
    /// </summary>
    static class InputSettingsSurvival
    {
        //// <summary>
        /// Handles user input
        /// </summary>
        public static InputType InputType { get; set; }
        /// <summary>
        /// intolized class Static
        /// </summary>
        public static void Initialize(float responseTime)
        {
            // Replacing the maps lets Initialize run again without duplicate-key errors. Until it
            // first runs they are empty, so CheckInput, or FromInput once a gated button is down,
            // throws KeyNotFoundException from the indexers.
            keyDownState = new Dictionary<ButtonMap, ButtonState>();
            previousKeyDownState = new Dictionary<ButtonMap, ButtonState>();
            TimerKeyPressMapping = new Dictionary<ButtonMap,TimeSpan>();
                // responseTime is in milliseconds. With Initialize(50) and 20 ms frames, a held
                // button's timer reads 20, 40, then 60, so FromInput first reports it on the third
                // frame, because 60 > 50.
                _buttonSmashTimeLimit = TimeSpan.FromMilliseconds(responseTime);


                // Every tracked button starts Released in both maps, so its first press passes the
                // equality gate in FromInput.
                foreach (ButtonMap button in checkButtons)
                {
                    keyDownState.Add(button, ButtonState.Released);
                    previousKeyDownState.Add(button, keyDownState[button]);
                    TimerKeyPressMapping.Add(button,TimeSpan.Zero);
                }

        }

        /// <summary>
        /// Gives the key that CheckInput pairs with each tracked button. Start falls through to
        /// Space, and RightTrigger maps only to LeftShift, although FromInput also accepts D5 for
        /// it.
        /// </summary>
        public static Keys KeyForButton(ButtonMap key)
        {
            switch (key)
            {
                case ButtonMap.A:
                    return Keys.A;

                case ButtonMap.B:
                    return Keys.B;

                case ButtonMap.X:
                    return Keys.X;

                case ButtonMap.Y:
                    return Keys.Y;

                case ButtonMap.RightTrigger:
                    return Keys.LeftShift;

                default:
                    return Keys.Space;
            }
        }

        /// <summary>
        /// Updates the player input for controller or keyboard
        /// </summary>
        /// <param name="gamePad">player controller</param>
        /// <param name="keyboard">player keyboard</param>
        public static void CheckInput(GamePadState gamePad, KeyboardState keyboard,GameTime gameTime)
        {
            for (int i = 0; i < checkButtons.Length; i++)
            {
                // True when neither the pad button nor its key is held.
                bool isKeyUp = gamePad.IsButtonUp(checkButtons[i]) && keyboard.IsKeyUp(KeyForButton(checkButtons[i]));

                if (isKeyUp)
                {
                    // A button differs from its previous state only after FromInput marked it
                    // Pressed. Releasing it restores Released, which re-arms it for the next
                    // press, and zeroes its hold timer, so a short tap does not count towards it.
                    if (keyDownState[checkButtons[i]] != previousKeyDownState[checkButtons[i]])
                    {
                        keyDownState[checkButtons[i]] = ButtonState.Released;
                        previousKeyDownState[checkButtons[i]] = keyDownState[checkButtons[i]];
                    }
                    TimerKeyPressMapping[checkButtons[i]] = TimeSpan.Zero;
                }
                else
                {
                    // Once the timer passes 1000 ms it stops growing, topping out one frame later
                    // (1020 ms with 20 ms frames). A response limit of 1100 ms, for example, is
                    // therefore never passed.
                    if (TimerKeyPressMapping[checkButtons[i]] <= TimeSpan.FromMilliseconds(1000))
                    {
                        TimerKeyPressMapping[checkButtons[i]] +=gameTime.ElapsedGameTime;
                    }
                }
            }
            
        }

        /// <summary>
        /// Updates the player input for controller or keyboard
        /// </summary>
        /// <param name="gamePad">player controller</param>
        /// <param name="keyboard">player keyboard</param>
        /// <returns>Buttom states</returns>
        public static ButtonMap FromInput(GamePadState gamePad, KeyboardState keyboard)
        {
            // Direction and view bits are ORed in. The gated buttons below assign outright,
            // discarding every bit set before them.
            ButtonMap buttonState = ButtonMap.None;

           
            // When both are held, Up wins over Down, and below, Left wins over Right, so opposite
            // directions never appear together.
            if (gamePad.IsButtonDown(Buttons.DPadUp) || gamePad.IsButtonDown(Buttons.LeftThumbstickUp) || keyboard.IsKeyDown(Keys.Up))
            {
               
                buttonState = buttonState | ButtonMap.Up;
            }
            else if (gamePad.IsButtonDown(Buttons.DPadDown) || gamePad.IsButtonDown(Buttons.LeftThumbstickDown) || keyboard.IsKeyDown(Keys.Down))
            {
               
                buttonState = buttonState | ButtonMap.Down;
            }
            if (gamePad.IsButtonDown(Buttons.DPadLeft) || gamePad.IsButtonDown(Buttons.LeftThumbstickLeft) || keyboard.IsKeyDown(Keys.Left))
            {
               
                buttonState = buttonState | ButtonMap.Left;
            }
            else if (gamePad.IsButtonDown(Buttons.DPadRight) || gamePad.IsButtonDown(Buttons.LeftThumbstickRight) || keyboard.IsKeyDown(Keys.Right))
            {
               
                buttonState = buttonState | ButtonMap.Right;
            }

            // Keys 8, 2, 4 and 6 act as the right stick's directions, with the same up-before-down
            // and left-before-right priority.
            if (gamePad.IsButtonDown(Buttons.RightThumbstickUp) || keyboard.IsKeyDown(Keys.D8))
            {
                buttonState = buttonState | ButtonMap.RightThumbstickUp;

            }
            else if (gamePad.IsButtonDown(Buttons.RightThumbstickDown) || keyboard.IsKeyDown(Keys.D2))
            {
                buttonState = buttonState | ButtonMap.RightThumbstickDown;
            }

            if (gamePad.IsButtonDown(Buttons.RightThumbstickLeft) || keyboard.IsKeyDown(Keys.D4))
            {
                buttonState = buttonState | ButtonMap.RightThumbstickLeft;

            }
            else if (gamePad.IsButtonDown(Buttons.RightThumbstickRight) || keyboard.IsKeyDown(Keys.D6))
            {
                buttonState = buttonState | ButtonMap.RightThumbstickRight;
            }

            if (gamePad.IsButtonDown(Buttons.RightTrigger) || keyboard.IsKeyDown(Keys.D5) || keyboard.IsKeyDown(Keys.LeftShift))
            {
                // The state-equals-previous check fails once a press has been reported, because
                // this sets Pressed. That blocks repeats until CheckInput sees the trigger
                // released.
                if(keyDownState[ButtonMap.RightTrigger] == previousKeyDownState[ButtonMap.RightTrigger] && TimerKeyPressMapping[ButtonMap.RightTrigger]>_buttonSmashTimeLimit)
                {
                buttonState = ButtonMap.RightTrigger;
                keyDownState[ButtonMap.RightTrigger] = ButtonState.Pressed ;
                }
                

            }

            if (gamePad.IsButtonDown(Buttons.X) || keyboard.IsKeyDown(Keys.X))
            {
                // Same gate as the trigger. If both qualify in one frame, X replaces the trigger
                // result.
                if(keyDownState[ButtonMap.X] == previousKeyDownState[ButtonMap.X] && TimerKeyPressMapping[ButtonMap.X]>_buttonSmashTimeLimit)
                {
                buttonState = ButtonMap.X;
                keyDownState[ButtonMap.X] = ButtonState.Pressed;
                }
               
            }

            // A is reported on every frame it is held, with no hold-time check, and keeps the
            // directions and view held with it.
            if (gamePad.IsButtonDown(Buttons.A) || keyboard.IsKeyDown(Keys.A))
            {
                    buttonState |= ButtonMap.A;
                    // A is never compared with its previous state, so this does not gate A;
                    // CheckInput still restores Released when A is let go.
                    keyDownState[ButtonMap.A] = ButtonState.Pressed;
                 

            }

            if (gamePad.IsButtonDown(Buttons.B) || keyboard.IsKeyDown(Keys.B) )
            {
                if(keyDownState[ButtonMap.B]== previousKeyDownState[ButtonMap.B] && TimerKeyPressMapping[ButtonMap.B]>_buttonSmashTimeLimit)
                {
                // B replaces X, the trigger and A when it qualifies. For example, X and B both
                // ready in one frame yield only B.
                buttonState = ButtonMap.B;
                keyDownState[ButtonMap.B] = ButtonState.Pressed;
                }
                

            }

            if (gamePad.IsButtonDown(Buttons.Start) || keyboard.IsKeyDown(Keys.Space))
            {
                if(keyDownState[ButtonMap.Start]== previousKeyDownState[ButtonMap.Start] && TimerKeyPressMapping[ButtonMap.Start]>_buttonSmashTimeLimit)
                {
                    // Start comes after B, so it overrides every earlier result when it qualifies.
                    buttonState = ButtonMap.Start;
                    keyDownState[ButtonMap.Start] = ButtonState.Pressed;
                }
                
            }

            if (gamePad.IsButtonDown(Buttons.Back) || keyboard.IsKeyDown(Keys.Escape))
            {
               
                    // Back has no timer or state entry, so it is reported on every held frame and
                    // replaces any other result.
                    buttonState = ButtonMap.Back;
              
            }

            prevPress = buttonState;
            return buttonState;
        }

        public static ButtonMap FromButtons(ButtonMap buttons)
        {
            // Keeps only the bits that are also set in ButtonMap.Any.
            return buttons & ButtonMap.Any;
        }

        public static bool IsMovingLeft(ButtonMap button)
        {
            // Each Is* method tests a single flag with a bitwise AND; FromInput never sets Left
            // and Right together.
            return ((button & ButtonMap.Left) > 0);
        }

        public static bool IsToggleView(ButtonMap button)
        {
            // View toggling reads the RightTrigger bit, which FromInput reports once per gated
            // press.
            return ((button & ButtonMap.RightTrigger) > 0);
        }

        public static bool IsMovingRight(ButtonMap button)
        {

            
            return ((button & ButtonMap.Right) > 0);
        }

        public static bool IsMovingUp(ButtonMap button)
        {
            return ((button & ButtonMap.Up) > 0);
        }

        public static bool IsJumping(ButtonMap button)
        {
            // True on every frame A is held, unless B, Start or Back replaced the result in that
            // frame.
            return ((button & ButtonMap.A) > 0);
        }

        public static bool IsMovingDown(ButtonMap button)

        {
            return ((button & ButtonMap.Down) > 0);
        }

        public static bool IsViewLeft(ButtonMap button)
        {
            return ((button & ButtonMap.RightThumbstickLeft) > 0);


        }

        public static bool IsViewRight(ButtonMap button)
        {
            return ((button & ButtonMap.RightThumbstickRight) > 0);
        }

        public static bool IsStart(ButtonMap button)
        {
            return ((button & ButtonMap.Start) > 0);
        }

        public static bool IsPunch(ButtonMap button)
        {
            // X appears once per press, together with A if A is also held, because A is ORed in
            // after X is assigned.
            return ((button & ButtonMap.X) > 0);
        }

        public static bool IsGoBack(ButtonMap button)
        {
            return ((button & ButtonMap.B) > 0);
        }

        public static bool IsViewUp(ButtonMap button)
        {
            return ((button & ButtonMap.RightThumbstickUp) > 0);
        }

        public static bool IsViewDown(ButtonMap button)
        {
            return ((button & ButtonMap.RightThumbstickDown) > 0);
        }

        /// <summary>
        /// FromInput sets an entry to Pressed when it reports a press; CheckInput sets it back to
        /// Released on release.
        /// </summary>
        public static Dictionary<ButtonMap, ButtonState> keyDownState = new Dictionary<ButtonMap, ButtonState>();
        /// <summary>
        /// Only ever set to Released in this class; a mismatch with keyDownState marks a button as
        /// already reported.
        /// </summary>
        public static Dictionary<ButtonMap, ButtonState> previousKeyDownState = new Dictionary<ButtonMap, ButtonState>();
        /// <summary>
        /// Time each tracked button has been held without a break; CheckInput resets it to zero on
        /// release.
        /// </summary>
        public static Dictionary<ButtonMap, TimeSpan> TimerKeyPressMapping = new Dictionary<ButtonMap, TimeSpan>();
        /// <summary>
        /// The 20 ms default applies only until Initialize overwrites it.
        /// </summary>
        public static TimeSpan _buttonSmashTimeLimit = TimeSpan.FromMilliseconds(20);
        
        
        /// <summary>
        /// These buttons get state entries and timers. Y is tracked here, but FromInput never
        /// reports it.
        /// </summary>
        public static ButtonMap[] checkButtons = new ButtonMap[] { ButtonMap.A, ButtonMap.X,ButtonMap.Y,ButtonMap.B, ButtonMap.RightTrigger,ButtonMap.Start };
        static private bool isKeyUp= false;

        static private ButtonMap prevPress =  ButtonMap.None;
    }
}
