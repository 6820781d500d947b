using Microsoft.Xna.Framework;
using AvatarFighter;
using MyInput;

namespace MyFightEngine
{
    /// <summary>
    /// The CPU opponent: it reads the fight and presses the same inputs a player would.
    /// </summary>
    public class AIBrain
    {
        public enum AI_Difficulty
        {
            Easy,
            Medium,
            Hard,
        }

        public static AI_Difficulty DIFFICULTYSETTING = AI_Difficulty.Easy;

        Avatar self;

        public Input Input = new Input();
        public Input PrevInput = new Input();

        public AIBrain(Avatar a)
        {
            self = a;
        }

        public void Update(GameTime gameTime)
        {
            PrevInput = new Input(Input);
        }
    }
}
