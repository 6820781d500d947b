/*
 * Lists the states an AI-controlled fighter can be in, from moving and attacking to blocking,
 * dodging and using its ultimate.
 */
namespace AvatarFighter
{
    public enum AIState
    { 
        None,
        Move,             
        Sweep,
        Throw,
        JumpIn,
        Special_1,
        RunIn,
        Special_2,
        Poke,
        Special_3,
        RegularCombo,
        Defend,
        SweepCombo,
        Special_4, 
        LaunchCombo,
        Counter,
        /// <summary>
        /// MAX is not the last member, so MidHit through Ultimate get values above it.
        /// </summary>
        MAX,
        MidHit,
        Juggle,
        CloseDistance,
        KeepAtDistance,
        FireballTrap,
        AttackThroughFireball,
        JumpFireball,
        LightAttack,
        HeavyAttack,
        Block,        
        BlockFireball,        
        Dodge,       
        Ultimate,
    }
}
