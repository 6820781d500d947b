/*
 * Enumerates the sound cues the game can play: hit, block and movement effects, projectile sounds,
 * music tracks, round callouts, name callouts and fighter voices.
 */
namespace AvatarFighter
{
    public enum Sounds
    {
        /// <summary>
        /// No values are assigned, so LightHit is zero and each later member counts up by one.
        /// </summary>
        LightHit,
        HeavyHit,
        WooshLight,
        WooshHeavy,
        FallThud,
        LightBlock,
        HeavyBlock,
        Footstep,
        Jump,
        Explosion,
        MenuMusic,
        CharSelectMusic,
        Gong,
        Blip,
        Swoosh,
        Laser,
        Flame,
        NinjaStar,
        AlienBall,
        Ultimate,
        UltFlame,
        FightMusic1,
        FightMusic2,
        FightMusic3,

        Round1,
        Round2,
        Round3,
        Round4,
        Round5,

        Ryan,
        Bill,
        Alex,
        Jimmy,
        Mike,
        Cyndi,


        Perfect,

        GruntLight,
        GruntHeavy,
        Throw,
        Roar,
        Pain,
        Attack,
        BillCharge
    }
}
