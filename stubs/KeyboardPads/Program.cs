// Stands in for two Xbox 360 controllers on a machine that has none: starts the game with two SDL
// virtual game controllers (controllers 1 and 2 in the game) driven by the keyboard.
//
// Key map          controller 1     controller 2
//   d-pad + left stick  arrow keys   I J K L (up left down right)
//   START            Enter            P
//   BACK             Backspace        O
//   A                Z                N
//   B                X                M
//   X                A                H
//   Y                S                U
//   LB               Q                7
//   RB               W                8
//   LT               1                9
//   RT               2                0
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace KeyboardPads
{
    /// <summary>
    /// The SDL2 calls that make and drive a virtual joystick, from the SDL library MonoGame loaded.
    /// </summary>
    static class Sdl
    {
        const string Library = "SDL2";

        public const int JoystickTypeGameController = 1;
        public const int AxisCount = 6;
        public const int ButtonCount = 15;

        static Sdl()
        {
            NativeLibrary.SetDllImportResolver(typeof(Sdl).Assembly, Resolve);
        }

        /// <summary>
        /// Finds the same SDL2 that MonoGame uses: its own copy beside the program, or the system's.
        /// </summary>
        static IntPtr Resolve(string name, Assembly assembly, DllImportSearchPath? path)
        {
            IntPtr handle;
            if (name != Library)
                return IntPtr.Zero;
            foreach (string file in new[] { "libSDL2-2.0.so.0", "libSDL2.so", "SDL2.dll", "libSDL2-2.0.0.dylib" })
            {
                if (NativeLibrary.TryLoad(file, assembly, path, out handle))
                    return handle;
            }
            return IntPtr.Zero;
        }

        [DllImport(Library)]
        public static extern int SDL_JoystickAttachVirtual(int type, int naxes, int nbuttons, int nhats);

        [DllImport(Library)]
        public static extern IntPtr SDL_JoystickOpen(int deviceIndex);

        [DllImport(Library)]
        public static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);

        [DllImport(Library)]
        public static extern int SDL_JoystickSetVirtualAxis(IntPtr joystick, int axis, short value);

        [DllImport(Library)]
        public static extern void SDL_JoystickUpdate();

        [DllImport(Library)]
        public static extern IntPtr SDL_GetError();
    }

    /// <summary>
    /// One SDL virtual game controller, set from the XNA buttons held.
    /// </summary>
    public class VirtualPad
    {
        // The XNA button on each of SDL's game controller buttons of a virtual controller.
        static readonly Buttons[] buttons =
        {
            Buttons.A, Buttons.B, Buttons.X, Buttons.Y, Buttons.Back, Buttons.None, Buttons.Start,
            Buttons.None, Buttons.None,
            Buttons.LeftShoulder, Buttons.RightShoulder,
            Buttons.DPadUp, Buttons.DPadDown, Buttons.DPadLeft, Buttons.DPadRight,
        };
        const int AxisLeftX = 0, AxisLeftY = 1, AxisLeftTrigger = 4, AxisRightTrigger = 5;

        readonly IntPtr joystick;

        public VirtualPad()
        {
            int index = Sdl.SDL_JoystickAttachVirtual(Sdl.JoystickTypeGameController, Sdl.AxisCount, Sdl.ButtonCount, 0);
            if (index < 0)
                throw new InvalidOperationException("SDL_JoystickAttachVirtual: " + Marshal.PtrToStringUTF8(Sdl.SDL_GetError()));
            joystick = Sdl.SDL_JoystickOpen(index);
            if (joystick == IntPtr.Zero)
                throw new InvalidOperationException("SDL_JoystickOpen: " + Marshal.PtrToStringUTF8(Sdl.SDL_GetError()));
            Set(Buttons.None);
        }

        /// <summary>
        /// Sets every button, the d-pad, the left stick (with the d-pad) and the triggers.
        /// </summary>
        public void Set(Buttons held)
        {
            for (int b = 0; b < buttons.Length; b++)
                Sdl.SDL_JoystickSetVirtualButton(joystick, b, (held & buttons[b]) != 0 ? (byte)1 : (byte)0);

            // SDL's stick y grows downwards; a trigger at rest is at the axis minimum.
            Axis(AxisLeftX, held & Buttons.DPadLeft, held & Buttons.DPadRight);
            Axis(AxisLeftY, held & Buttons.DPadUp, held & Buttons.DPadDown);
            Sdl.SDL_JoystickSetVirtualAxis(joystick, AxisLeftTrigger, (held & Buttons.LeftTrigger) != 0 ? short.MaxValue : short.MinValue);
            Sdl.SDL_JoystickSetVirtualAxis(joystick, AxisRightTrigger, (held & Buttons.RightTrigger) != 0 ? short.MaxValue : short.MinValue);
        }

        /// <summary>
        /// Lets SDL take in what was set, so the game's next GamePad reads see it.
        /// </summary>
        public static void Update()
        {
            Sdl.SDL_JoystickUpdate();
        }

        void Axis(int axis, Buttons negative, Buttons positive)
        {
            short value = 0;
            if (negative != 0 && positive == 0)
                value = short.MinValue;
            else if (positive != 0 && negative == 0)
                value = short.MaxValue;
            Sdl.SDL_JoystickSetVirtualAxis(joystick, axis, value);
        }
    }

    /// <summary>
    /// One virtual controller and the keys that press its buttons.
    /// </summary>
    class KeyboardPad
    {
        static readonly Buttons[] order =
        {
            Buttons.DPadUp, Buttons.DPadDown, Buttons.DPadLeft, Buttons.DPadRight, Buttons.Start, Buttons.Back,
            Buttons.A, Buttons.B, Buttons.X, Buttons.Y, Buttons.LeftShoulder, Buttons.RightShoulder,
            Buttons.LeftTrigger, Buttons.RightTrigger,
        };

        readonly VirtualPad pad = new VirtualPad();
        readonly Keys[] keys;

        /// <summary>
        /// The keys for up, down, left, right, START, BACK, A, B, X, Y, LB, RB, LT and RT.
        /// </summary>
        public KeyboardPad(params Keys[] keys)
        {
            this.keys = keys;
        }

        /// <summary>
        /// Sets the controller from the keys held.
        /// </summary>
        public void Push(Func<Keys, bool> isDown)
        {
            Buttons held = Buttons.None;
            for (int i = 0; i < order.Length; i++)
                if (isDown(keys[i]))
                    held |= order[i];
            pad.Set(held);
        }
    }

    /// <summary>
    /// The game with both virtual controllers, which take the keyboard's state before each update.
    /// </summary>
    class KeyboardPadsGame : AvatarFighter.Game1
    {
        readonly KeyboardPad[] pads;
        /// <summary>
        /// Keys pressed since the last update; a tap shorter than a frame still reaches the pads.
        /// </summary>
        readonly HashSet<Keys> tapped = new HashSet<Keys>();

        /// <summary>
        /// The Game1 constructor starts SDL; the pads are attached after it and before Run, so
        /// MonoGame's GamePad finds them as controllers 1 and 2.
        /// </summary>
        public KeyboardPadsGame()
        {
            pads = new[]
            {
                new KeyboardPad(Keys.Up, Keys.Down, Keys.Left, Keys.Right, Keys.Enter, Keys.Back,
                    Keys.Z, Keys.X, Keys.A, Keys.S, Keys.Q, Keys.W, Keys.D1, Keys.D2),
                new KeyboardPad(Keys.I, Keys.K, Keys.J, Keys.L, Keys.P, Keys.O,
                    Keys.N, Keys.M, Keys.H, Keys.U, Keys.D7, Keys.D8, Keys.D9, Keys.D0),
            };
            Window.KeyDown += (sender, e) => tapped.Add(e.Key);
        }

        /// <summary>
        /// Pushes the keys into the pads and lets SDL take them in at once, so the game's GamePad
        /// reads in this update already see them.
        /// </summary>
        protected override void Update(GameTime gameTime)
        {
            KeyboardState keys = Keyboard.GetState();
            foreach (KeyboardPad pad in pads)
                pad.Push(key => keys.IsKeyDown(key) || tapped.Contains(key));
            tapped.Clear();
            VirtualPad.Update();
            base.Update(gameTime);
        }
    }

    static class Program
    {
        static void Main(string[] args)
        {
            using (KeyboardPadsGame game = new KeyboardPadsGame())
                game.Run();
        }
    }
}
