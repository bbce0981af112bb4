// Stands in for the Xbox 360 controller that this machine lacks. It attaches an SDL virtual game
// controller to the SDL library MonoGame already loaded, so GamePad.GetState sees a connected pad,
// and each Update presses its buttons from the keyboard keys of InputSettings and from SetButton.
// While a message box or the sign-in pane is open (Guide.IsVisible) the Guide takes the controller,
// as on the console: the pad's A and B answer it, and the screens get no buttons and no keys.
// The U key, which no screen reads, unplugs the pad and plugs it back in.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;

namespace MysticMayhem
{
    public class VirtualGamePad : GameComponent
    {
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate int AttachVirtualFunction(int type, int axes, int buttons, int hats);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate IntPtr OpenFunction(int deviceIndex);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate void CloseFunction(IntPtr joystick);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate int DetachVirtualFunction(int deviceIndex);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate int SetVirtualButtonFunction(IntPtr joystick, int button, byte value);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)] private delegate int SetVirtualAxisFunction(IntPtr joystick, int axis, short value);

        // Index i is SDL controller button i; each has its XNA button and the key that presses it.
        private static readonly Buttons[] buttons =
        {
            Buttons.A, Buttons.B, Buttons.X, Buttons.Y, Buttons.Back, Buttons.BigButton, Buttons.Start,
            Buttons.LeftStick, Buttons.RightStick, Buttons.LeftShoulder, Buttons.RightShoulder,
            Buttons.DPadUp, Buttons.DPadDown, Buttons.DPadLeft, Buttons.DPadRight
        };
        private static readonly Keys[] keys =
        {
            Keys.A, Keys.B, Keys.X, Keys.Y, Keys.Escape, Keys.None, Keys.Space,
            Keys.None, Keys.None, Keys.None, Keys.None,
            Keys.Up, Keys.Down, Keys.Left, Keys.Right
        };

        private static AttachVirtualFunction attachVirtual;
        private static OpenFunction open;
        private static CloseFunction close;
        private static DetachVirtualFunction detachVirtual;
        private static SetVirtualButtonFunction setVirtualButton;
        private static SetVirtualAxisFunction setVirtualAxis;
        private static readonly MethodInfo setKeys = typeof(Keyboard).GetMethod("SetKeys", BindingFlags.Static | BindingFlags.NonPublic);
        private static readonly List<Keys> noKeys = new List<Keys>();

        // MonoGame's list of the keys held down, which Keyboard.GetState reads unless the Guide is open.
        private readonly List<Keys> keyboardKeys = (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
        private bool guideOpen;
        private bool unplugKeyDown;

        private readonly HashSet<Buttons> held = new HashSet<Buttons>();
        private int deviceIndex = -1;
        private IntPtr joystick = IntPtr.Zero;

        /// <summary>
        /// Create after the Game constructor (MonoGame's SDL_Init): the pad is attached at once.
        /// </summary>
        public VirtualGamePad(Game game)
            : base(game)
        {
            if (attachVirtual == null)
            {
                // MonoGame keeps its SDL handle in the internal static field Sdl.NativeLibrary.
                FieldInfo field = typeof(Game).Assembly.GetType("Sdl")?.GetField("NativeLibrary", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                IntPtr library = field != null ? (IntPtr)field.GetValue(null) : IntPtr.Zero;
                if (library == IntPtr.Zero)
                    library = NativeLibrary.Load("libSDL2-2.0.so.0");

                attachVirtual = Function<AttachVirtualFunction>(library, "SDL_JoystickAttachVirtual");
                open = Function<OpenFunction>(library, "SDL_JoystickOpen");
                close = Function<CloseFunction>(library, "SDL_JoystickClose");
                detachVirtual = Function<DetachVirtualFunction>(library, "SDL_JoystickDetachVirtual");
                setVirtualButton = Function<SetVirtualButtonFunction>(library, "SDL_JoystickSetVirtualButton");
                setVirtualAxis = Function<SetVirtualAxisFunction>(library, "SDL_JoystickSetVirtualAxis");
            }

            Attach();
        }

        private static T Function<T>(IntPtr library, string name) where T : Delegate
        {
            return Marshal.GetDelegateForFunctionPointer<T>(NativeLibrary.GetExport(library, name));
        }

        public bool IsAttached
        {
            get { return joystick != IntPtr.Zero; }
        }

        /// <summary>
        /// Plugs the pad in. MonoGame reports it connected from the next Update on.
        /// </summary>
        public void Attach()
        {
            if (IsAttached)
                return;

            // Game controller type (1), 6 axes, 15 buttons, no hats.
            deviceIndex = attachVirtual(1, 6, 15, 0);
            if (deviceIndex < 0)
                throw new InvalidOperationException("SDL_JoystickAttachVirtual failed");
            joystick = open(deviceIndex);
            Update(null);
        }

        /// <summary>
        /// Unplugs the pad. MonoGame reports it disconnected from the next Update on.
        /// </summary>
        public void Detach()
        {
            if (!IsAttached)
                return;

            close(joystick);
            detachVirtual(deviceIndex);
            joystick = IntPtr.Zero;
            deviceIndex = -1;
        }

        /// <summary>
        /// Holds a button down (or lets it go) as well as its key, until changed again. Takes the
        /// face, shoulder, stick, D-pad and trigger buttons and the thumbstick directions.
        /// </summary>
        public void SetButton(Buttons button, bool down)
        {
            if (down)
                held.Add(button);
            else
                held.Remove(button);
        }

        public override void Update(GameTime gameTime)
        {
            // Attach updates at once, so the key is marked down before.
            bool wasDown = unplugKeyDown;
            unplugKeyDown = keyboardKeys.Contains(Keys.U);
            if (unplugKeyDown && !wasDown)
            {
                if (IsAttached)
                    Detach();
                else
                    Attach();
            }

            if (!IsAttached)
                return;

            // An open Guide reads the pad's own A and B; while it stays open, the screens get none.
            KeyboardState keyboard = new KeyboardState(keyboardKeys.ToArray());
            guideOpen = false;
            if (Guide.IsVisible)
                Guide.Poll(Pressed(0, keyboard), Pressed(1, keyboard));

            guideOpen = Guide.IsVisible;
            setKeys.Invoke(null, new object[] { guideOpen ? noKeys : keyboardKeys });
            if (guideOpen)
                keyboard = new KeyboardState();

            for (int i = 0; i < buttons.Length; i++)
                setVirtualButton(joystick, i, (byte)(Pressed(i, keyboard) ? 1 : 0));

            // SDL's Y axes point down, so up is negative.
            setVirtualAxis(joystick, 0, Axis(Down(Buttons.LeftThumbstickLeft), Down(Buttons.LeftThumbstickRight)));
            setVirtualAxis(joystick, 1, Axis(Down(Buttons.LeftThumbstickUp), Down(Buttons.LeftThumbstickDown)));
            setVirtualAxis(joystick, 2, Axis(Down(Buttons.RightThumbstickLeft) || keyboard.IsKeyDown(Keys.D4), Down(Buttons.RightThumbstickRight) || keyboard.IsKeyDown(Keys.D6)));
            setVirtualAxis(joystick, 3, Axis(Down(Buttons.RightThumbstickUp) || keyboard.IsKeyDown(Keys.D8), Down(Buttons.RightThumbstickDown) || keyboard.IsKeyDown(Keys.D2)));

            // Triggers rest at the axis minimum; 0 would read as half pressed.
            setVirtualAxis(joystick, 4, Down(Buttons.LeftTrigger) ? short.MaxValue : short.MinValue);
            setVirtualAxis(joystick, 5, Down(Buttons.RightTrigger) || keyboard.IsKeyDown(Keys.LeftShift) ? short.MaxValue : short.MinValue);
        }

        /// <summary>
        /// Whether SDL button i is held, by SetButton or by its key.
        /// </summary>
        private bool Pressed(int i, KeyboardState keyboard)
        {
            return Down(buttons[i]) || (keys[i] != Keys.None && keyboard.IsKeyDown(keys[i]));
        }

        private bool Down(Buttons button)
        {
            return !guideOpen && held.Contains(button);
        }

        private static short Axis(bool negative, bool positive)
        {
            if (negative)
                return -32767;
            return positive ? (short)32767 : (short)0;
        }
    }
}
