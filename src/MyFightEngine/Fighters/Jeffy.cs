using Microsoft.Xna.Framework;
using AvatarFighter;

namespace MyFightEngine.Fighters
{
    public class Jeffy : Avatar
    {
        public Jeffy(Player ply, Vector2 pos)
            : base(ply, pos)
        {
        }
    }
}
