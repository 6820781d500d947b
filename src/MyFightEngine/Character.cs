/*
 * Defines plain data types for fighters and their moves. They cover the character kinds, a
 * name-and-kind pair, per-character movement tuning and attack animations, and combo tallies.
 * Enums also name the particle effects, special moves, special-move categories and ultimates. None
 * of these types carries any behavior, so all logic lives with the code that fills and reads them.
 */
using System;

namespace MyFightEngine
{
    public enum CharacterType
    {
        Abe,
        Jeffy,
        Li,
        Alien,
        Boxer,
        Kelly,
        /// <summary>
        /// Custom and Random come before MAX, so MAX equals eight, the count of entries above it.
        /// </summary>
        Custom,
        Random,
        MAX,
    }

    public struct Character
    {
        public string name;
        public CharacterType type;
    }

    public struct CharacterStats
    { 
        public CharacterType character;
	    /// <summary>
	    /// Speeds, jump velocity and gravity are plain floats, and no units or ranges are enforced
	    /// here.
	    /// </summary>
	    public float forwardSpeed;
	    public float backwardSpeed;
	    public float jumpVelY;
	    public float runSpeed;
	    public float gravity;
	    /// <summary>
	    /// After idle, the fields come in groups of four, one AnimationType per attack button, with
	    /// each group's prefix marking a stance.
	    /// </summary>
	    public AnimationType idle;
	    public AnimationType LP;
	    public AnimationType HP;
	    public AnimationType LK;
        public AnimationType HK;	    	    
	    public AnimationType crLP;
	    public AnimationType crHP;
	    public AnimationType crLK;
        public AnimationType crHK;
	    public AnimationType clLP;
	    public AnimationType clHP;
	    public AnimationType clLK;
        public AnimationType clHK;
	    public AnimationType jLP;
	    public AnimationType jHP;
	    public AnimationType jLK;
        public AnimationType jHK;	    
	    public AnimationType jUpLP;
	    public AnimationType jUpHP;
	    public AnimationType jUpLK;
        public AnimationType jUpHK;	    
	    public AnimationType midHit; //mid section hit animation's AnimationType
    }



    /// <summary>
    /// A default ComboInfo has Count 0 and Damage 0, so a new tally starts empty.
    /// </summary>
    public struct ComboInfo
    {
        public int Count;
	    public float Damage;
    }

    public enum ParticleType
    {
        LightHit,
        HeavyHit,
        Block,
        Magic,
        FireballHit,
        FallDust,
        FireballTrail,
        Uppercut,
        FireSmoke,
        Flame,
        GreenFire,
        Teleport,
        Zoom,
        /// <summary>
        /// MAX follows the last particle kind, so its value, 13, equals the number of kinds before
        /// it.
        /// </summary>
        MAX
    }

    public enum SpecialMoves
    { 
        RisingUppercut,
        Fireball,
        DivingKick,
        ShadowKick,        
        SuperThrow,
        ShoulderTackle,
        PunchCombo,   
        Headbutt,
        NinjaStar,
        RollingKick,
        TeleportKick,
        TwinFireball,
        MatrixKick,
        BallCharge,

    }

    /// <summary>
    /// Tells which kind of special a move is, such as in-air, fireball, both, ultimate or anytime.
    /// </summary>
    public enum SpecialType
    {
        Default,
        Fireball,
        InAir,
        Both,
        Ultimate,
        Anytime,
    }

    public enum Ultimates
    {
        SuperFireball,
        Stun,
        PounceStrike,
        ProjectileShield,
        Invincible,
        ComboMaker,
    }

}
