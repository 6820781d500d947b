using AvatarFighter;

namespace MyFightEngine
{
    /// <summary>
    /// The CPU opponent's decisions.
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
    }
}
