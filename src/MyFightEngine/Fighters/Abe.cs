using Microsoft.Xna.Framework;
using AvatarFighter;

namespace MyFightEngine.Fighters
{
    public class Abe : Avatar
    {
        public Abe(Player ply, Vector2 pos)
            : base(ply, pos)
        {
        }
    }
}
