/*
 * Defines logical input buttons as flags that reuse the bit values of the gamepad Buttons enum, an
 * enum naming the input source, and a GamePadState extension that tests a ButtonMap. Because each
 * value equals its Buttons bit, IsButtonUp only casts the value and asks the gamepad state.
 */
using Microsoft.Xna.Framework.Input;

namespace MysticMayhem.Input
{
    /// <summary>
    /// Logical buttons, combined as flags. Each value is the bit of the matching gamepad button,
    /// so a ButtonMap converts straight to Buttons.
    /// </summary>
    [System.Flags]
    public enum ButtonMap
    {
        None = 0,
        Up = Buttons.DPadUp,
        Down = Buttons.DPadDown,
        Left = Buttons.DPadLeft,
        Right = Buttons.DPadRight,
        Start = Buttons.Start,
        Back = Buttons.Back,
        A = Buttons.A,
        B = Buttons.B,
        X = Buttons.X,
        Y = Buttons.Y,
        RightTrigger = Buttons.RightTrigger,
        LeftThumbstickUp = Buttons.LeftThumbstickUp,
        LeftThumbstickDown = Buttons.LeftThumbstickDown,
        LeftThumbstickLeft = Buttons.LeftThumbstickLeft,
        LeftThumbstickRight = Buttons.LeftThumbstickRight,
        RightThumbstickUp = Buttons.RightThumbstickUp,
        RightThumbstickDown = Buttons.RightThumbstickDown,
        RightThumbstickLeft = Buttons.RightThumbstickLeft,
        RightThumbstickRight = Buttons.RightThumbstickRight,
        /// <summary>
        /// Any is the union of all nineteen buttons above, and None is zero, with no bit set.
        /// </summary>
        Any = Up | Down | Left | Right | Start | Back | A | B | X | Y | RightTrigger
            | LeftThumbstickUp | LeftThumbstickDown | LeftThumbstickLeft | LeftThumbstickRight
            | RightThumbstickUp | RightThumbstickDown | RightThumbstickLeft | RightThumbstickRight
    }

    public enum InputType
    {
        Controller,
        Keyboard
    }

    public static class ButtonMapExtension
    {
        public static bool IsButtonUp(this GamePadState gamePad, ButtonMap button)
        {
            // The cast keeps the bits unchanged, so a value that combines several flags reaches
            // GamePadState as the same combination.
            return gamePad.IsButtonUp((Buttons)button);
        }
    }
}
