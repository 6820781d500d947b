/*
 * Names the two attack buttons a fighter can press, punch and kick.
 */
namespace MyFightEngine
{
    public enum AttackButton
    {
        Punch,
        Kick
    }
}
