/*
 * Defines a fighter with its own idle animation (Idle_Mike, used by no other table) and
 * close-range punches such as Attack_KungfuPunches on clLP. It shares the lowest jumpVelY, 1050,
 * with Jeffy. The constructor sets its specials and ultimate.
 */
using Microsoft.Xna.Framework;
using AvatarFighter;

namespace MyFightEngine.Fighters
{
    /// <summary>
    /// MIKE: a boxer, all punches up close.
    /// </summary>
    public class Boxer : Avatar
    {
        /// <summary>
        /// Note that LK and clLK both map to Attack_StandLowKick here, and clHK maps to
        /// Attack_Roundhouse.
        /// </summary>
        public static readonly CharacterStats Stats = new CharacterStats()
        {
            character = CharacterType.Boxer,
            forwardSpeed = 250,
            backwardSpeed = 200,
            jumpVelY = 1050,
            runSpeed = 560,
            gravity = 2900,
            idle = AnimationType.Idle_Mike,
            LP = AnimationType.Attack_Jab,
            HP = AnimationType.Attack_Fierce,
            LK = AnimationType.Attack_StandLowKick,
            HK = AnimationType.Attack_SideKick,
            crLP = AnimationType.Attack_LowPunch,
            crHP = AnimationType.Attack_Uppercut,
            crLK = AnimationType.Attack_CrouchKick,
            crHK = AnimationType.Attack_ChunSweep,
            clLP = AnimationType.Attack_KungfuPunches,
            clHP = AnimationType.Attack_MidPunch,
            clLK = AnimationType.Attack_StandLowKick,
            clHK = AnimationType.Attack_Roundhouse,
            jLP = AnimationType.JumpPunch,
            jHP = AnimationType.JumpPunch,
            jLK = AnimationType.JumpKick,
            jHK = AnimationType.JumpKick2,
            jUpLP = AnimationType.JumpPunch,
            jUpHP = AnimationType.JumpPunch,
            jUpLK = AnimationType.JumpKick,
            jUpHK = AnimationType.JumpKick2,
            midHit = AnimationType.Attack_KaratePunch,
        };

        public Boxer(Player ply, Vector2 pos)
            : base(ply, pos, Stats)
        {
            // Equals Invincible's 65 in SpecialMove.ultimates; change both together.
            ULT_COOLDOWN = 65;
            // Two entries, matching the two slots CustomFighter fills.
            specials = new SpecialMoves[] { SpecialMoves.PunchCombo, SpecialMoves.Headbutt };
            ultimateType = Ultimates.Invincible;
        }
    }
}
