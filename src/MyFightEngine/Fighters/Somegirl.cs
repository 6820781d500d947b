/*
 * Defines the fastest fighter of the six: forwardSpeed 300, backwardSpeed 240 and runSpeed 650 are
 * all the highest values. Its Stats is tagged CharacterType.Kelly, the value CustomFighter.MoveSet
 * maps back to this table.
 */
using Microsoft.Xna.Framework;
using AvatarFighter;

namespace MyFightEngine.Fighters
{
    /// <summary>
    /// CYNDI: the fastest on her feet.
    /// </summary>
    public class Somegirl : Avatar
    {
        /// <summary>
        /// Shares Idle_Li and Attack_AxeKick with Li's table. It uses Attack_SlideSweep on crHK, as
        /// Jeffy's table does.
        /// </summary>
        public static readonly CharacterStats Stats = new CharacterStats()
        {
            character = CharacterType.Kelly,
            forwardSpeed = 300,
            backwardSpeed = 240,
            jumpVelY = 1200,
            runSpeed = 650,
            gravity = 2900,
            idle = AnimationType.Idle_Li,
            LP = AnimationType.Attack_Jab,
            HP = AnimationType.Attack_MidPunchFar,
            LK = AnimationType.Attack_LightHighKick,
            HK = AnimationType.Attack_HighKick,
            crLP = AnimationType.Attack_LowPunch,
            crHP = AnimationType.Attack_Uppercut,
            crLK = AnimationType.Attack_CrouchKick,
            crHK = AnimationType.Attack_SlideSweep,
            clLP = AnimationType.Attack_KungfuPunches,
            clHP = AnimationType.Attack_MidPunch,
            clLK = AnimationType.Attack_StandLowKick,
            clHK = AnimationType.Attack_AxeKick,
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

        public Somegirl(Player ply, Vector2 pos)
            : base(ply, pos, Stats)
        {
            // Equals Combo Maker's 50 in SpecialMove.ultimates; change both together.
            ULT_COOLDOWN = 50;
            // Two entries, the slot count CustomFighter writes into.
            specials = new SpecialMoves[] { SpecialMoves.NinjaStar, SpecialMoves.DivingKick };
            ultimateType = Ultimates.ComboMaker;
        }
    }
}
