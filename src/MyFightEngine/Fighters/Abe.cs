/*
 * Defines one fighter by its fixed stats table and, once built, sets its two specials and its
 * ultimate. The static Stats is also what CustomFighter.MoveSet falls back to, so editing it
 * changes those custom fighters too.
 */
using Microsoft.Xna.Framework;
using AvatarFighter;

namespace MyFightEngine.Fighters
{
    /// <summary>
    /// RYAN: an all-round fighter with a fireball.
    /// </summary>
    public class Abe : Avatar
    {
        /// <summary>
        /// Most slots match the other fighters' tables. For example, jLP and jHP both use
        /// JumpPunch, and midHit uses Attack_KaratePunch.
        /// </summary>
        public static readonly CharacterStats Stats = new CharacterStats()
        {
            character = CharacterType.Abe,
            forwardSpeed = 260,
            backwardSpeed = 200,
            jumpVelY = 1150,
            runSpeed = 560,
            gravity = 2900,
            idle = AnimationType.Stance_Mid,
            LP = AnimationType.Attack_Jab,
            HP = AnimationType.Attack_Fierce,
            LK = AnimationType.Attack_LightHighKick,
            HK = AnimationType.Attack_Roundhouse,
            crLP = AnimationType.Attack_LowPunch,
            crHP = AnimationType.Attack_Uppercut,
            crLK = AnimationType.Attack_CrouchKick,
            crHK = AnimationType.Attack_Sweep,
            clLP = AnimationType.Attack_Jab,
            clHP = AnimationType.Attack_MidPunch,
            clLK = AnimationType.Attack_StandLowKick,
            clHK = AnimationType.Attack_HighKick,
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

        public Abe(Player ply, Vector2 pos)
            : base(ply, pos, Stats)
        {
            // This is the same 60 that Super Fireball lists in SpecialMove.ultimates, which is
            // where CustomFighter reads its cooldown, so keep the two values in step.
            ULT_COOLDOWN = 60;
            // Replaces the specials array with two entries, the same two slots CustomFighter
            // fills.
            specials = new SpecialMoves[] { SpecialMoves.Fireball, SpecialMoves.RisingUppercut };
            ultimateType = Ultimates.SuperFireball;
        }
    }
}
