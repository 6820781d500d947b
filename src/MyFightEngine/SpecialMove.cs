using AvatarFighter;

namespace MyFightEngine
{
    /// <summary>
    /// One special move or ultimate: its name, motion, button and when it may be done.
    /// </summary>
    public class SpecialMove
    {
        public static SpecialMove[] moves = new SpecialMove[14];
        public static SpecialMove[] ultimates = new SpecialMove[6];

        public string name;
        public Inputs[] motion;
        public AttackButton button;
        public SpecialType type;
        public float ultCooldown;

        public string InputString()
        {
            return "";
        }
    }
}
