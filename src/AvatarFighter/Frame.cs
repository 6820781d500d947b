using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace AvatarFighter
{
    /// <summary>
    /// One frame of a fighter animation as animations.txt describes it. texFile is the number of
    /// the frame of the shared avatar animation "anims/avatar" (24 per second) this frame shows;
    /// the texture drawn over the fighter is one small shared placeholder.
    /// </summary>
    public class Frame
    {
        public const string TEXTURE = "gfx/frame";

        public string texFile;
        public int damage;
        public Rectangle hitArea;
        public Rectangle collision;
        public Rectangle collision2;
        public int mayaFrameIdx;
        public int repeats;
        public Texture2D texture;

        public Frame(string texFile, int damage, Rectangle hitArea, Rectangle collision, Rectangle collision2, int repeats)
        {
            this.texFile = texFile.Trim();
            this.damage = damage;
            this.hitArea = hitArea;
            this.collision = collision;
            this.collision2 = collision2;
            this.repeats = repeats;
            mayaFrameIdx = int.Parse(this.texFile);
            texture = Game1.Instance.Content.Load<Texture2D>(TEXTURE);
        }
    }
}
