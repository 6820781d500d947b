/*
 * Sorts special moves into three kinds: charging, anti-air and fireball.
 */
namespace AvatarFighter
{
    public enum SpecialMoveType
    {
        ChargingMove,
        AntiAir,
        Fireball,
    }

}
