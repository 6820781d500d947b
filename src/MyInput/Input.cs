/*
 * Holds one controller's state as a flat array of END booleans indexed by the static constants,
 * alongside the raw trigger and stick values. Update fills it each frame from the GamePad state.
 * The array can also be written to or read from a network packet in index order, copied, counted,
 * or packed into a bit mask. Menu compares such arrays frame to frame to detect new presses.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;

namespace MyInput
{
    public class Input
    {
        /// <summary>
        /// These are indices into buttons. END is the number of buttons and the array length, so
        /// every loop runs from 0 to END-1. UP to RIGHT combine the DPad and left stick, while D_UP
        /// to D_RIGHT reflect the DPad alone.
        /// </summary>
        public static int UP = 0;
        public static int DOWN = 1;
        public static int LEFT = 2;
        public static int RIGHT = 3;
        public static int A = 4;
        public static int B = 5;
        public static int X = 6;
        public static int Y = 7;
        public static int LTRIGGER = 8;
        public static int RTRIGGER = 9;
        public static int LBUMPER = 10;
        public static int RBUMPER = 11;
        public static int D_UP = 12;
        public static int D_DOWN = 13;
        public static int D_LEFT = 14;
        public static int D_RIGHT = 15;
        public static int L_IN = 16;
        public static int R_IN = 17;
        public static int RUP = 18;
        public static int RDOWN = 19;
        public static int BACK = 20;
        public static int START = 21;
        public static int END = 22;
        /// <summary>
        /// The PlayerIndex and parameterless constructors allocate it with END entries. The copy
        /// constructor clones the source's array, and leaves it null for a null source.
        /// </summary>
        public bool[] buttons;

        public PlayerIndex playerIndex;

        public float L_Trigger;
        public float R_Trigger;

        public Vector2 L_Stick;
        public Vector2 R_Stick;
        public static PlayerIndex keyInputPlayer = PlayerIndex.Two;//Which player will be able to use the keyboard?

        #region Netwok Stuff
        //Writes the button states to a network packet
        public bool Write(PacketWriter wr)
        {

            // Writes END booleans in index order, so Read must consume the same count in the same
            // order. Any exception stops the write and returns false.
            try
            {
                for (int a = 0; a < Input.END; a++)
                {
                    wr.Write(buttons[a]);
                }
            }
            catch (Exception e)
            {
                return false;
            }
            return true;
        }

        //Reads the button states from a network packet
        public bool Read(PacketReader rd)
        {
            // On an exception it returns false; entries read before the failure stay overwritten
            // and the rest keep their old values.
            try
            {
                for (int a = 0; a < Input.END; a++)
                {
                    buttons[a] = rd.ReadBoolean();
                }

            }
            catch (Exception e)
            {
                return false;
            }
            return true;
        }
        #endregion

        /// <summary>
        /// Number of buttons held. GetPresses does the same for any array with at least END
        /// entries.
        /// </summary>
        public int InputPresses
        {
            get
            {
                int result = 0;
                for (int a = 0; a < Input.END; a++)
                {
                    if (buttons[a])
                        result++;
                }
                return result;
            }
        }
        /// <summary>
        /// Returns the highest held index from A through RBUMPER, or 0 if none is held. With X (6)
        /// and LBUMPER (10) down it returns 10.
        /// </summary>
        public int AnyButton
        {
            get
            {
                int result = 0;
                for (int a = A; a <= RBUMPER; a++)
                {
                    if (buttons[a])
                        result = a;
                }
                return result;
            }
        }
        public static int GetPresses(bool[] buttons)
        {
            int result = 0;
            for (int a = 0; a < Input.END; a++)
            {
                if (buttons[a])
                    result++;
            }
            return result;
        }
        /// <summary>
        /// Copies the buttons into an independent array along with the stick and trigger values.
        /// playerIndex is not copied and keeps its default, PlayerIndex.One.
        /// </summary>
        public Input(Input source)
        {
            if (source == null)
                return;
            buttons = (bool[])source.buttons.Clone();
            //New Stuff to capture controller info that we were not using before.
            L_Stick = source.L_Stick;
            R_Stick = source.R_Stick;
            L_Trigger = source.L_Trigger;
            R_Trigger = source.R_Trigger;

        }

        public Input(PlayerIndex plyr)
        {
            this.playerIndex = plyr;
            buttons = new bool[Input.END];
        }

        /// <summary>
        /// Returns input converted to int
        /// </summary>
        public int toInt
        {
            get
            {
                // Sets bit a for each held button a. A (bit 4) plus START (bit 21) gives 16 +
                // 2097152 = 2097168; with END at 22 the mask fits in a positive int.
                int result = 0;

                for (int a = 0; a < Input.END; a++)
                {
                    if (buttons[a])
                        result += 1 << a;
                }
                return result;
            }
        }

        //Used only for deserialization, should never be used manually
        public Input()
        {
            playerIndex = PlayerIndex.One;
            buttons = new bool[Input.END];
        }

        /// <summary>
        /// Reads the state of the specified game controller
        /// </summary>
        public void Update()
        {
            // -1 is what Menu's playerIndex yields for a missing player. Reading stops here and
            // buttons keep their last values.
            if ((int)playerIndex == -1)//Invalid Index
            {
                return;
            }

            GamePadState gamepad = GamePad.GetState(playerIndex, GamePadDeadZone.Circular);

            //Updating controller down pad and Buttons
            buttons[Input.UP] = gamepad.DPad.Up == ButtonState.Pressed;
            buttons[Input.DOWN] = gamepad.DPad.Down == ButtonState.Pressed;
            buttons[Input.LEFT] = gamepad.DPad.Left == ButtonState.Pressed;
            buttons[Input.RIGHT] = gamepad.DPad.Right == ButtonState.Pressed;

            buttons[Input.D_UP] = gamepad.DPad.Up == ButtonState.Pressed;
            buttons[Input.D_DOWN] = gamepad.DPad.Down == ButtonState.Pressed;
            buttons[Input.D_LEFT] = gamepad.DPad.Left == ButtonState.Pressed;
            buttons[Input.D_RIGHT] = gamepad.DPad.Right == ButtonState.Pressed;

            buttons[Input.A] = gamepad.Buttons.A == ButtonState.Pressed;
            buttons[Input.B] = gamepad.Buttons.B == ButtonState.Pressed;
            buttons[Input.X] = gamepad.Buttons.X == ButtonState.Pressed;
            buttons[Input.Y] = gamepad.Buttons.Y == ButtonState.Pressed;
            buttons[Input.L_IN] = gamepad.Buttons.LeftStick == ButtonState.Pressed;
            buttons[Input.R_IN] = gamepad.Buttons.RightStick == ButtonState.Pressed;
            // Trigger buttons are cleared first, then set only when the analog value exceeds 0.05.
            buttons[LTRIGGER] = false;
            buttons[RTRIGGER] = false;
            buttons[Input.LBUMPER] = gamepad.Buttons.LeftShoulder == ButtonState.Pressed;
            buttons[Input.RBUMPER] = gamepad.Buttons.RightShoulder == ButtonState.Pressed;
            buttons[Input.BACK] = gamepad.Buttons.Back == ButtonState.Pressed;
            buttons[Input.START] = gamepad.Buttons.Start == ButtonState.Pressed;

            //This activating off the triggers for controllers
            if (gamepad.Triggers.Left > 0.05f)
            {
                buttons[LTRIGGER] = true;
            }
            if (gamepad.Triggers.Right > 0.05f)
            {
                buttons[RTRIGGER] = true;
            }

            // The stick checks only ever set directions to true and run after the DPad
            // assignments, so UP through RIGHT read as held when either source is active. Running
            // them before the DPad lines would let the DPad erase stick input.
            if (gamepad.ThumbSticks.Left.Y > 0.5f)
            {
                buttons[Input.UP] = true;
            }
            if (gamepad.ThumbSticks.Left.Y < -0.5f)
            {
                buttons[Input.DOWN] = true;
            }
            if (gamepad.ThumbSticks.Left.X < -0.5f)
            {
                buttons[Input.LEFT] = true;
            }
            if (gamepad.ThumbSticks.Left.X > 0.5f)
            {
                buttons[Input.RIGHT] = true;
            }

            //Here is where I record information about all the new controller stuff
            R_Trigger = gamepad.Triggers.Right;
            L_Trigger = gamepad.Triggers.Left;

            // Y is negated so positive stick Y means down, as in screen coordinates. Pushing the
            // left stick fully up stores (0, -1).
            R_Stick = gamepad.ThumbSticks.Right * new Vector2(1.0f, -1);
            L_Stick = gamepad.ThumbSticks.Left * new Vector2(1.0f, -1);

            // Unlike the left-stick directions, RUP and RDOWN are assigned in both branches, so
            // they come only from the right stick's Y passing ±0.5.
            if (gamepad.ThumbSticks.Right.Y > 0.5f)
            {
                buttons[Input.RUP] = true;
            }
            else
            {
                buttons[Input.RUP] = false;
            }
            if (gamepad.ThumbSticks.Right.Y < -0.5f)
            {
                buttons[Input.RDOWN] = true;
            }
            else
            {
                buttons[Input.RDOWN] = false;
            }
        }
    }
}
