using Microsoft.Xna.Framework;
using AvatarFighter;

namespace MyFightEngine.Fighters
{
    public class Li : Avatar
    {
        public Li(Player ply, Vector2 pos)
            : base(ply, pos)
        {
        }
    }
}
