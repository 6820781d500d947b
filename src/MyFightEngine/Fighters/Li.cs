/*
 * Defines a quick fighter with forwardSpeed 290 and runSpeed 620, second only to Somegirl. The
 * constructor sets its specials and ultimate, and its table serves as a CustomFighter move set
 * when moveSet is Li.
 */
using Microsoft.Xna.Framework;
using AvatarFighter;

namespace MyFightEngine.Fighters
{
    /// <summary>
    /// ALEX: quick, with long kicks.
    /// </summary>
    public class Li : Avatar
    {
        /// <summary>
        /// Shares idle Idle_Li and clHK Attack_AxeKick with Somegirl's table. This is the only
        /// table with Attack_WireJumpKick on jHK.
        /// </summary>
        public static readonly CharacterStats Stats = new CharacterStats()
        {
            character = CharacterType.Li,
            forwardSpeed = 290,
            backwardSpeed = 220,
            jumpVelY = 1200,
            runSpeed = 620,
            gravity = 2900,
            idle = AnimationType.Idle_Li,
            LP = AnimationType.Attack_Jab,
            HP = AnimationType.Attack_MidPunchFar,
            LK = AnimationType.Attack_SideKick,
            HK = AnimationType.Attack_SideKickHigh,
            crLP = AnimationType.Attack_LowPunch,
            crHP = AnimationType.Attack_Uppercut,
            crLK = AnimationType.Attack_CrouchKick,
            crHK = AnimationType.Attack_ChunSweep,
            clLP = AnimationType.Attack_KungfuPunches,
            clHP = AnimationType.Attack_MidPunch,
            clLK = AnimationType.Attack_StandLowKick,
            clHK = AnimationType.Attack_AxeKick,
            jLP = AnimationType.JumpPunch,
            jHP = AnimationType.JumpPunch,
            jLK = AnimationType.JumpKick,
            jHK = AnimationType.Attack_WireJumpKick,
            jUpLP = AnimationType.JumpPunch,
            jUpHP = AnimationType.JumpPunch,
            jUpLK = AnimationType.JumpKick,
            jUpHK = AnimationType.JumpKick2,
            midHit = AnimationType.Attack_KaratePunch,
        };

        public Li(Player ply, Vector2 pos)
            : base(ply, pos, Stats)
        {
            // Equals Pounce Strike's 50 in SpecialMove.ultimates; keep the two equal.
            ULT_COOLDOWN = 50;
            // Two entries, the same slots CustomFighter overwrites.
            specials = new SpecialMoves[] { SpecialMoves.ShadowKick, SpecialMoves.RollingKick };
            ultimateType = Ultimates.PounceStrike;
        }
    }
}
