using Microsoft.Xna.Framework;
using AvatarFighter;

namespace MyFightEngine.Fighters
{
    public class Boxer : Avatar
    {
        public Boxer(Player ply, Vector2 pos)
            : base(ply, pos)
        {
        }
    }
}
