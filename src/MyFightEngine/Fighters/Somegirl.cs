using Microsoft.Xna.Framework;
using AvatarFighter;

namespace MyFightEngine.Fighters
{
    public class Somegirl : Avatar
    {
        public Somegirl(Player ply, Vector2 pos)
            : base(ply, pos)
        {
        }
    }
}
