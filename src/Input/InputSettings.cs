/*
 * Turns gamepad and keyboard state into a ButtonMap value each frame. Directions are combined as
 * flags, and action buttons are latched so that one press gives one event. Initialize builds three
 * dictionaries keyed by the six buttons in checkButtons. CheckInput then grows a hold timer for
 * each held button and, on release, clears both the timer and the latch. FromInput reports an
 * action button only when its timer exceeds _buttonSmashTimeLimit and it has not already fired
 * during this hold, then marks it Pressed. Initialize must run before the other two, and without
 * regular CheckInput calls a button fires at most once.
 */
namespace MysticMayhem.Input
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Input;

    using System;
    using System.Collections.Generic;

    static class InputSettings
    {
        /// <summary>
        /// Minimum hold time before FromInput reports a latched button, compared with strict
        /// greater-than; Initialize replaces this default.
        /// </summary>
        static public TimeSpan _buttonSmashTimeLimit = TimeSpan.FromMilliseconds(20);

        #region Keys

        /// <summary>
        /// These are the keys of all three dictionaries. FromInput indexes Start, X, Y, A, B and
        /// RightTrigger, so removing one here makes that lookup throw KeyNotFoundException once its
        /// input is held.
        /// </summary>
        public static ButtonMap[] checkButtons = new ButtonMap[]
        {
            ButtonMap.A,
            ButtonMap.X,
            ButtonMap.Y,
            ButtonMap.B,
            ButtonMap.RightTrigger,
            ButtonMap.Start,
        };

        /// <summary>
        /// FromInput sets a button to Pressed when it fires, and CheckInput sets it back to
        /// Released once the button and its key are both up. While it differs from
        /// previousKeyDownState, the button cannot fire again.
        /// </summary>
        public static Dictionary<ButtonMap, ButtonState> keyDownState;

        /// <summary>
        /// Starts Released and is only ever assigned Released in this class, so comparing against
        /// it amounts to asking whether the button is unlatched.
        /// </summary>
        public static Dictionary<ButtonMap, ButtonState> previousKeyDownState;

        /// <summary>
        /// Time each button has been held continuously; CheckInput resets it to zero on release.
        /// </summary>
        public static Dictionary<ButtonMap, TimeSpan> TimerKeyPressMapping;
        #endregion
        #region Overrides

        public static InputType InputType { get; set; }

        #endregion


        #region Methods


        /// <summary>
        /// responseTime is in milliseconds. The dictionaries are built only on the first call,
        /// while keyDownState is null; later calls change only the time limit and keep the existing
        /// latch and timer state.
        /// </summary>
        public static void Initialize(float responseTime)
        {
            _buttonSmashTimeLimit = TimeSpan.FromMilliseconds(responseTime);

            if (keyDownState == null)
            {
                keyDownState = new Dictionary<ButtonMap, ButtonState>();
                previousKeyDownState = new Dictionary<ButtonMap, ButtonState>();
                TimerKeyPressMapping = new Dictionary<ButtonMap, TimeSpan>();

                foreach (var key in checkButtons)
                {
                    keyDownState.Add(key, ButtonState.Released);
                    previousKeyDownState.Add(key, keyDownState[key]);
                    TimerKeyPressMapping.Add(key, TimeSpan.Zero);
                }
            }
        }

        /// <summary>
        /// Keyboard key that CheckInput treats as equal to a tracked button. RightTrigger maps to
        /// LeftShift, and Start and any other value fall to Space.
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
        /// A button counts as up only when both the gamepad button and its KeyForButton key are up.
        /// </summary>
        public static void CheckInput(GamePadState gamePad, KeyboardState keyboard, GameTime gameTime)
        {
            for (int i = 0; i < checkButtons.Length; i++)
            {
                var isKeyUp = gamePad.IsButtonUp(checkButtons[i]) && keyboard.IsKeyUp(KeyForButton(checkButtons[i]));
  
                if (isKeyUp)
                {
                    // Only a fired (Pressed) button needs unlatching; both entries end as Released
                    // so the next press can fire.
                    if (keyDownState[checkButtons[i]] != previousKeyDownState[checkButtons[i]])
                    {
                        keyDownState[checkButtons[i]] = ButtonState.Released;
                        previousKeyDownState[checkButtons[i]] = keyDownState[checkButtons[i]];
                    }
                    TimerKeyPressMapping[checkButtons[i]] = TimeSpan.Zero;

                    continue;
                }
                
                // The timer keeps growing while it is at most 1000 ms, so it tops out just over a
                // second. For example, 990 ms plus a 16 ms frame gives 1006 ms, and it stays
                // there.
                if (TimerKeyPressMapping[checkButtons[i]] <= TimeSpan.FromMilliseconds(1000))
                    TimerKeyPressMapping[checkButtons[i]] += gameTime.ElapsedGameTime;
            }
            
        }


        /// <summary>
        /// Direction and right-stick bits are ORed together, but each action button assigns rather
        /// than ORs, so a firing action discards everything set before it. The last match in the
        /// order X, Y, RightTrigger, A, B, Start, Back wins; for example, holding Left while A
        /// fires returns A alone.
        /// </summary>
        public static ButtonMap FromInput(GamePadState gamePad, KeyboardState keyboard)
        {
            var buttons = ButtonMap.None;
            
            // Up takes priority over Down, and below, Left over Right, so opposite directions held
            // together give only the first.
            if(gamePad.IsButtonDown(Buttons.DPadUp) || gamePad.IsButtonDown(Buttons.LeftThumbstickUp) || keyboard.IsKeyDown(Keys.Up))
            {
                buttons |= ButtonMap.Up;
            }
            else if(gamePad.IsButtonDown(Buttons.DPadDown) || gamePad.IsButtonDown(Buttons.LeftThumbstickDown)  || keyboard.IsKeyDown(Keys.Down))
            {
                buttons |= ButtonMap.Down;
            }

            if(gamePad.IsButtonDown(Buttons.DPadLeft) || gamePad.IsButtonDown(Buttons.LeftThumbstickLeft)  || keyboard.IsKeyDown(Keys.Left))
            {
                buttons |= ButtonMap.Left;
            }
            else if(gamePad.IsButtonDown(Buttons.DPadRight) || gamePad.IsButtonDown(Buttons.LeftThumbstickRight) || keyboard.IsKeyDown(Keys.Right))
            {
                buttons |= ButtonMap.Right;
            }
            
            // Digit keys 8, 2, 4 and 6 drive the right-stick bits from the keyboard.
            if(gamePad.IsButtonDown(Buttons.RightThumbstickUp) || keyboard.IsKeyDown(Keys.D8))
            {
                buttons |= ButtonMap.RightThumbstickUp;
            }
            else if(gamePad.IsButtonDown(Buttons.RightThumbstickDown) || keyboard.IsKeyDown(Keys.D2))
            {
                buttons |= ButtonMap.RightThumbstickDown;
            }

            if(gamePad.IsButtonDown(Buttons.RightThumbstickLeft) || keyboard.IsKeyDown(Keys.D4))
            {
                buttons |= ButtonMap.RightThumbstickLeft;
            }
            else if(gamePad.IsButtonDown(Buttons.RightThumbstickRight) || keyboard.IsKeyDown(Keys.D6))
            {
                buttons |= ButtonMap.RightThumbstickRight;
            }

            // Example with a 20 ms limit, 16.7 ms frames and CheckInput running first: the first
            // held frame has a timer of 16.7 ms and does not fire. The second reaches 33.3 ms and
            // fires, and later frames are blocked by the Pressed latch until release.
            if (gamePad.IsButtonDown(Buttons.X) || keyboard.IsKeyDown(Keys.X))
            {
                if (keyDownState[ButtonMap.X] == previousKeyDownState[ButtonMap.X])
                {
                    if (TimerKeyPressMapping[ButtonMap.X] > _buttonSmashTimeLimit)
                    {
                        buttons = ButtonMap.X;
                        keyDownState[ButtonMap.X] = ButtonState.Pressed;
                    }
                }
            }

            if (gamePad.IsButtonDown(Buttons.Y) || keyboard.IsKeyDown(Keys.Y))
            {
                if (keyDownState[ButtonMap.Y] == previousKeyDownState[ButtonMap.Y])
                {
                    if (TimerKeyPressMapping[ButtonMap.Y] > _buttonSmashTimeLimit)
                    {
                        buttons = ButtonMap.Y;
                        keyDownState[ButtonMap.Y] = ButtonState.Pressed;
                    }
                }
            }

            // From the keyboard, RightTrigger also accepts D5 or LeftShift.
            if (gamePad.IsButtonDown(Buttons.RightTrigger) || keyboard.IsKeyDown(Keys.D5) || keyboard.IsKeyDown(Keys.LeftShift))
            {
                if (keyDownState[ButtonMap.RightTrigger] == previousKeyDownState[ButtonMap.RightTrigger])
                {
                    if (TimerKeyPressMapping[ButtonMap.RightTrigger] > _buttonSmashTimeLimit)
                    {
                        buttons = ButtonMap.RightTrigger;
                        keyDownState[ButtonMap.RightTrigger] = ButtonState.Pressed;
                    }
                }
            }

            if (gamePad.IsButtonDown(Buttons.A) || keyboard.IsKeyDown(Keys.A))
            {
                if (keyDownState[ButtonMap.A] == previousKeyDownState[ButtonMap.A])
                {
                    // A alone bypasses the timer when the limit is zero, firing on the first held
                    // frame. The other buttons still need a timer above zero, that is, at least
                    // one CheckInput pass while held.
                    if ((_buttonSmashTimeLimit == TimeSpan.Zero) || TimerKeyPressMapping[ButtonMap.A] > _buttonSmashTimeLimit)
                    {
                        buttons = ButtonMap.A;
                        keyDownState[ButtonMap.A] = ButtonState.Pressed;
                    }
                }
            }

            if (gamePad.IsButtonDown(Buttons.B) || keyboard.IsKeyDown(Keys.B))
            {
                if (keyDownState[ButtonMap.B] == previousKeyDownState[ButtonMap.B])
                {
                    if (TimerKeyPressMapping[ButtonMap.B] > _buttonSmashTimeLimit)
                    {
                        buttons = ButtonMap.B;
                        keyDownState[ButtonMap.B] = ButtonState.Pressed;
                    }
                }
            }

            if (gamePad.IsButtonDown(Buttons.Start) || keyboard.IsKeyDown(Keys.Space))
            {
                if (keyDownState[ButtonMap.Start] == previousKeyDownState[ButtonMap.Start])
                {
                    if (TimerKeyPressMapping[ButtonMap.Start] > _buttonSmashTimeLimit)
                    {
                        buttons = ButtonMap.Start;
                        keyDownState[ButtonMap.Start] = ButtonState.Pressed;
                    }
                }
            }

            // Back is neither latched nor timed and overrides every other result, so it is
            // returned on every frame it is held.
            if (gamePad.IsButtonDown(Buttons.Back) || keyboard.IsKeyDown(Keys.Escape))
            {
                buttons = ButtonMap.Back;
            }
            prevPress = buttons;
            return buttons;
        }


        /// <summary>
        /// Keeps only the bits of buttons that are also set in ButtonMap.Any.
        /// </summary>
        public static ButtonMap FromButtons(ButtonMap buttons)
        {
            return buttons & ButtonMap.Any;
        }

        /// <summary>
        /// True if either the Left or the LeftThumbstickLeft bit is set; the Up, Right and Down
        /// tests work the same way.
        /// </summary>
        public static bool IsMovingLeft(ButtonMap button)
        {
           return ((button & ButtonMap.Left) | (button & ButtonMap.LeftThumbstickLeft)) > 0;
        }

        /// <summary>
        /// The view toggle is read from the RightTrigger bit.
        /// </summary>
        public static bool IsToggleView(ButtonMap button)
        {
            return (button & ButtonMap.RightTrigger) > 0;
        }

        public static bool IsMovingRight(ButtonMap button)
        {
            return ((button & ButtonMap.Right) | (button & ButtonMap.LeftThumbstickRight)) > 0;
        }

        public static bool IsMovingUp(ButtonMap button)
        {
            return ((button & ButtonMap.Up) | (button & ButtonMap.LeftThumbstickUp)) > 0; 
        }

        public static bool IsJumping(ButtonMap button)
        {
            return (button & ButtonMap.A) > 0;
        }

        public static bool IsMovingDown(ButtonMap button)
        {
            return ((button & ButtonMap.Down) | (button & ButtonMap.LeftThumbstickDown)) > 0; 
        }

        public static bool IsViewLeft(ButtonMap button)
        {
            return (button & ButtonMap.RightThumbstickLeft) > 0;
        }

        public static bool IsViewRight(ButtonMap button)
        {
            return (button & ButtonMap.RightThumbstickRight) > 0;
        }

        public static bool IsStart(ButtonMap button)
        {
            return (button & ButtonMap.Start) > 0;
        }

        public static bool IsPunch(ButtonMap button)
        {
            return (button & ButtonMap.X) > 0;
        }

        /// <summary>
        /// Tests the B bit, not ButtonMap.Back, which FromInput sets from Back or Escape.
        /// </summary>
        public static bool IsGoBack(ButtonMap button)
        {
            return (button & ButtonMap.B) > 0;
        }

        public static bool IsViewUp(ButtonMap button)
        {
            return (button & ButtonMap.RightThumbstickUp) > 0; 
        }

        public static bool IsViewDown(ButtonMap button)
        {
            return (button & ButtonMap.RightThumbstickDown) > 0; 
        }

        #endregion
        static bool isKeyUp = false;
        static ButtonMap prevPress = ButtonMap.None;
    }
}
