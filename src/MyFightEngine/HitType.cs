/*
 * Enumerates how a landed hit affects the target, from default reactions to knockdowns, stuns,
 * deflections and throws.
 */
namespace MyFightEngine
{
    public enum HitType
    { 
        Default,
        Knockdown,
        KnockbackFar,
        Sweep,
        NoKnockback,
        StandsUp,
        RisingKnockdown,
        Uppercut,
        Stun,
        Deflected,
        Throw,
        SuperThrow,
    }
}
