/*
 * Holds one player's button mapping, avatar, signed-in gamer, avatar description, move choices and
 * the current and previous input. Every constructor chains to the parameterless one, which creates
 * both inputs and a random description. The index and gamer constructors then bind Input to a
 * controller, and the gamer constructor also starts an asynchronous fetch whose callback replaces
 * the description.
 */
using System;
using MyFightEngine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using MyInput;
using Menus;

namespace AvatarFighter
{
    public class Player
    {
        /// <summary>
        /// Attack buttons map to the Input button indices X, Y, A and B.
        /// </summary>
        public int LP = Input.X;
        public int HP = Input.Y;
        public int LK = Input.A;
        public int HK = Input.B;

        public bool autoBlock = false;
        public SignedInGamer gamer;
        public Avatar myAvatar;
        public Avatar MyAvatar
        {
            get { return myAvatar;  }
            set { myAvatar = value; }
        }

        public MyInput.Input Input;
        public MyInput.Input PrevInput;

        public AvatarDescription description;
        public int playerNum;

        public int specialA = 0;
        public int specialB = 1;
        public int ultimate;
        public CharacterType moveSet;

        public Player(SignedInGamer gmr) : this()
        {
            gamer = gmr;
            Input = new Input(gamer.PlayerIndex);
            AsyncCallback callback = new AsyncCallback(GetDescCallback);
            AvatarDescription.BeginGetFromGamer(gmr, callback, null);
        }
        /// <summary>
        /// True only on the step a button goes down; a button held on both steps gives false.
        /// </summary>
        public bool NewPress(int btn)
        {
            if (Input.buttons[btn] == true &&
                PrevInput.buttons[btn] == false)
                return true;
            return false;
        }
        public void GetDescCallback(IAsyncResult target)
        {
            description = AvatarDescription.EndGetFromGamer(target);
        }
        public Player()
        {
            Input = new Input();
            PrevInput = new Input();
            description = AvatarDescription.CreateRandom();
        }
        public Player(PlayerIndex index)
            : this()
        {
            Input = new Input(index);
        }

        /// <summary>
        /// PrevInput must be rebuilt before Input.Update, or NewPress would compare the new state
        /// with itself.
        /// </summary>
        public void UpdateInput(GameTime gameTime)
        {
            PrevInput = new Input(Input);
            Input.Update();
        }
    }
}
