using Microsoft.Xna.Framework;
using AvatarFighter;

namespace MyFightEngine.Fighters
{
    public class Alien : Avatar
    {
        public Alien(Player ply, Vector2 pos)
            : base(ply, pos)
        {
        }
    }
}
