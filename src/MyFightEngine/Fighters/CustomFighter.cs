using Microsoft.Xna.Framework;
using AvatarFighter;

namespace MyFightEngine.Fighters
{
    public class CustomFighter : Avatar
    {
        public CustomFighter(Player ply, Vector2 pos)
            : base(ply, pos)
        {
        }
    }
}
