using AvatarFighter;

namespace MyFightEngine
{
    /// <summary>
    /// One special move or ultimate: its name, motion, button and when it may be done.
    /// </summary>
    public class SpecialMove
    {
        const Inputs U = Inputs.Up, UF = Inputs.UpForward, F = Inputs.Forward, DF = Inputs.DownForward,
            D = Inputs.Down, DB = Inputs.DownBackward, B = Inputs.Backward, UB = Inputs.UpBackward;

        /// <summary>
        /// Indexed by SpecialMoves, so the order must follow the enum.
        /// </summary>
        public static SpecialMove[] moves = new SpecialMove[]
        {
            new SpecialMove("Rising Uppercut", new Inputs[] { F, D, DF }, AttackButton.Punch, SpecialType.Default, AnimationType.Special_DragonPunch, AnimationType.Special_DragonPunchHigh),
            new SpecialMove("Fireball", new Inputs[] { D, DF, F }, AttackButton.Punch, SpecialType.Fireball, AnimationType.Special_FireballSlow, AnimationType.Special_Fireball),
            new SpecialMove("Diving Kick", new Inputs[] { D, DF, F }, AttackButton.Kick, SpecialType.InAir, AnimationType.Special_DivingKick, AnimationType.Special_DivingKick),
            new SpecialMove("Shadow Kick", new Inputs[] { D, DB, B }, AttackButton.Kick, SpecialType.Default, AnimationType.Special_ShadowKick, AnimationType.Special_ShadowKick),
            new SpecialMove("Super Throw", new Inputs[] { B, DB, D, DF, F }, AttackButton.Punch, SpecialType.Default, AnimationType.Jeffy_SuperThrow, AnimationType.Jeffy_SuperThrow),
            new SpecialMove("Shoulder Tackle", new Inputs[] { Inputs.ANY_Backward, F }, AttackButton.Punch, SpecialType.Default, AnimationType.Jeffy_ShoulderChargeLight, AnimationType.Jeffy_ShoulderCharge),
            new SpecialMove("Punch Combo", new Inputs[] { F, DF, D, DB, B }, AttackButton.Punch, SpecialType.Default, AnimationType.Special_PunchCombo, AnimationType.Special_PunchComboLong),
            new SpecialMove("Headbutt", new Inputs[] { Inputs.ANY_Backward, F }, AttackButton.Punch, SpecialType.Default, AnimationType.Special_Headbutt, AnimationType.Special_HeadbuttHeavy),
            new SpecialMove("Ninja Star", new Inputs[] { D, DF, F }, AttackButton.Punch, SpecialType.Fireball, AnimationType.Special_NinjaStar, AnimationType.Special_NinjaStarHard),
            new SpecialMove("Rolling Kick", new Inputs[] { F, D, DF }, AttackButton.Kick, SpecialType.Default, AnimationType.Special_TornadoKick, AnimationType.Special_TornadoKick),
            new SpecialMove("Teleport Kick", new Inputs[] { B, D, DB }, AttackButton.Kick, SpecialType.Anytime, AnimationType.Alien_Teleport, AnimationType.Alien_Teleport),
            new SpecialMove("Twin Fireball", new Inputs[] { D, DF, F }, AttackButton.Punch, SpecialType.Fireball, AnimationType.Alien_TwinBall, AnimationType.Alien_TwinBallUp),
            new SpecialMove("Matrix Kick", new Inputs[] { F, DF, D, DB, B }, AttackButton.Kick, SpecialType.Both, AnimationType.Special_WireKickLight, AnimationType.Special_WireKick),
            new SpecialMove("Ball Charge", new Inputs[] { Inputs.ANY_Backward, F }, AttackButton.Kick, SpecialType.Default, AnimationType.Special_BallLight, AnimationType.Special_Ball),
        };

        /// <summary>
        /// Indexed by Ultimates, so the order must follow the enum.
        /// </summary>
        public static SpecialMove[] ultimates = new SpecialMove[]
        {
            new SpecialMove("Super Fireball", new Inputs[] { D, DF, F, D, DF, F }, AttackButton.Punch, 60, AnimationType.Ultimate_Abe),
            new SpecialMove("Stun", new Inputs[] { D, DB, B, D, DB, B }, AttackButton.Punch, 70, AnimationType.Ultimate_Jeffy),
            new SpecialMove("Pounce Strike", new Inputs[] { D, DF, F, D, DF, F }, AttackButton.Kick, 50, AnimationType.Ultimate_Li),
            new SpecialMove("Projectile Shield", new Inputs[] { D, DB, B, D, DB, B }, AttackButton.Kick, 60, AnimationType.Ultimate_Alien),
            new SpecialMove("Invincible", new Inputs[] { D, DB, B, D, DB, B }, AttackButton.Punch, 65, AnimationType.Ultimate_Boxer),
            new SpecialMove("Combo Maker", new Inputs[] { D, DF, F, D, DF, F }, AttackButton.Kick, 50, AnimationType.Ultimate_SomeGirl),
        };

        public string name;
        /// <summary>
        /// Directions relative to facing, oldest first.
        /// </summary>
        public Inputs[] motion;
        public AttackButton button;
        public SpecialType type;
        public float ultCooldown;
        /// <summary>
        /// The animation the light and the heavy button give.
        /// </summary>
        public AnimationType light;
        public AnimationType heavy;

        public SpecialMove(string name, Inputs[] motion, AttackButton button, SpecialType type, AnimationType light, AnimationType heavy)
        {
            this.name = name;
            this.motion = motion;
            this.button = button;
            this.type = type;
            this.light = light;
            this.heavy = heavy;
        }

        public SpecialMove(string name, Inputs[] motion, AttackButton button, float ultCooldown, AnimationType anim)
            : this(name, motion, button, SpecialType.Ultimate, anim, anim)
        {
            this.ultCooldown = ultCooldown;
        }

        static readonly string[] inputNames = { "", "U", "UF", "F", "DF", "D", "DB", "B", "UB", "D", "B", "F", "U" };

        /// <summary>
        /// The motion as written for a fighter facing right, e.g. "D, DF, F + P"; P is any punch,
        /// K any kick, and an ANY_ step reads as its direction with a '*' (either diagonal too).
        /// </summary>
        public string InputString()
        {
            string s = "";
            foreach (Inputs i in motion)
            {
                if (s.Length > 0)
                    s += ", ";
                s += inputNames[(int)i] + (i >= Inputs.ANY_Down ? "*" : "");
            }
            return s + (button == AttackButton.Punch ? " + P" : " + K");
        }

        /// <summary>
        /// True when a direction held (relative to facing) satisfies one step of a motion; an
        /// ANY_ step takes its direction or either diagonal next to it.
        /// </summary>
        public static bool Matches(Inputs step, Inputs held)
        {
            switch (step)
            {
                case Inputs.ANY_Down: return held == D || held == DF || held == DB;
                case Inputs.ANY_Backward: return held == B || held == DB || held == UB;
                case Inputs.ANY_Forward: return held == F || held == DF || held == UF;
                case Inputs.ANY_Up: return held == U || held == UF || held == UB;
            }
            return step == held;
        }
    }
}
