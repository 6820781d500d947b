/*
 * Defines the slowest fighter of the six: forwardSpeed 210, backwardSpeed 170 and runSpeed 480 are
 * all the lowest values. Its constructor sets two specials and the ultimate with the longest
 * cooldown, 70.
 */
using Microsoft.Xna.Framework;
using AvatarFighter;

namespace MyFightEngine.Fighters
{
    /// <summary>
    /// BILL: big and slow, hits hard up close.
    /// </summary>
    public class Jeffy : Avatar
    {
        /// <summary>
        /// This table is the only one with Attack_DropKick on jHK. Its midHit is
        /// Attack_MidPunchFar, where all the other fighters use Attack_KaratePunch.
        /// </summary>
        public static readonly CharacterStats Stats = new CharacterStats()
        {
            character = CharacterType.Jeffy,
            forwardSpeed = 210,
            backwardSpeed = 170,
            jumpVelY = 1050,
            runSpeed = 480,
            gravity = 2900,
            idle = AnimationType.Stance_Mid,
            LP = AnimationType.Attack_Jab,
            HP = AnimationType.Attack_Fierce,
            LK = AnimationType.Attack_StandLowKick,
            HK = AnimationType.Attack_HighKick,
            crLP = AnimationType.Attack_LowPunch,
            crHP = AnimationType.Attack_Uppercut,
            crLK = AnimationType.Attack_CrouchKick,
            crHK = AnimationType.Attack_SlideSweep,
            clLP = AnimationType.Attack_MidPunch,
            clHP = AnimationType.Attack_KaratePunch,
            clLK = AnimationType.Attack_StandLowKick,
            clHK = AnimationType.Attack_Roundhouse,
            jLP = AnimationType.JumpPunch,
            jHP = AnimationType.JumpPunch,
            jLK = AnimationType.JumpKick,
            jHK = AnimationType.Attack_DropKick,
            jUpLP = AnimationType.JumpPunch,
            jUpHP = AnimationType.JumpPunch,
            jUpLK = AnimationType.JumpKick,
            jUpHK = AnimationType.JumpKick2,
            midHit = AnimationType.Attack_MidPunchFar,
        };

        public Jeffy(Player ply, Vector2 pos)
            : base(ply, pos, Stats)
        {
            // Equals Stun's 70 in SpecialMove.ultimates, which is the value a custom fighter
            // choosing this ultimate gets.
            ULT_COOLDOWN = 70;
            // Two entries, the count CustomFighter relies on.
            specials = new SpecialMoves[] { SpecialMoves.ShoulderTackle, SpecialMoves.SuperThrow };
            ultimateType = Ultimates.Stun;
        }
    }
}
