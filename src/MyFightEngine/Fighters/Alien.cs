/*
 * Defines a fighter whose stats pair the highest jumpVelY (1250) with the lowest gravity (2600) of
 * the six fighter tables. The constructor then sets its specials and ultimate, and CustomFighter
 * uses Stats when a player's moveSet is Alien.
 */
using Microsoft.Xna.Framework;
using AvatarFighter;

namespace MyFightEngine.Fighters
{
    /// <summary>
    /// JIMMY: floaty jumps.
    /// </summary>
    public class Alien : Avatar
    {
        /// <summary>
        /// Compared with Abe's table, this one differs in speeds, jump values, HP, HK and jUpLK
        /// (Attack_DropKickLight). Every other attack slot is the same.
        /// </summary>
        public static readonly CharacterStats Stats = new CharacterStats()
        {
            character = CharacterType.Alien,
            forwardSpeed = 250,
            backwardSpeed = 210,
            jumpVelY = 1250,
            runSpeed = 540,
            gravity = 2600,
            idle = AnimationType.Stance_Mid,
            LP = AnimationType.Attack_Jab,
            HP = AnimationType.Attack_MidPunchFar,
            LK = AnimationType.Attack_LightHighKick,
            HK = AnimationType.Attack_SideKickHigh,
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
            jUpLK = AnimationType.Attack_DropKickLight,
            jUpHK = AnimationType.JumpKick2,
            midHit = AnimationType.Attack_KaratePunch,
        };

        public Alien(Player ply, Vector2 pos)
            : base(ply, pos, Stats)
        {
            // Equals Projectile Shield's 60 in SpecialMove.ultimates, so a custom fighter with
            // this ultimate gets the same cooldown.
            ULT_COOLDOWN = 60;
            specials = new SpecialMoves[] { SpecialMoves.TwinFireball, SpecialMoves.TeleportKick };
            // Set after the base constructor, so it overrides whatever the base assigned.
            ultimateType = Ultimates.ProjectileShield;
        }
    }
}
