using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace AvatarFighter
{
    /// <summary>
    /// One frame of a fighter animation as animations.txt describes it.
    /// </summary>
    public class Frame
    {
        public string texFile;
        public int damage;
        public Rectangle hitArea;
        public Rectangle collision;
        public Rectangle collision2;
        public int mayaFrameIdx;
        public Texture2D texture;

        public Frame(string texFile, int damage, Rectangle hitArea, Rectangle collision, Rectangle collision2, int repeats)
        {
            this.texFile = texFile;
            this.damage = damage;
            this.hitArea = hitArea;
            this.collision = collision;
            this.collision2 = collision2;
        }
    }
}
