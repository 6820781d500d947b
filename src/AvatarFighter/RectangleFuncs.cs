/*
 * Mirrors rectangles across x = 0 and scales them, truncating each scaled field toward zero.
 */
using Microsoft.Xna.Framework;

namespace AvatarFighter
{
    static public class RectangleFuncs
    {
        public static Rectangle FlipX(Rectangle rect)
        {
            // E.g. X 10 with Width 20 becomes X -30, spanning -30 to -10.
            return new Rectangle(-rect.X - rect.Width, rect.Y, rect.Width, rect.Height);
        }
        public static Rectangle Scale(Rectangle rect, float s)
        {
            rect.Height = (int)(rect.Height * s);
            rect.Width = (int)(rect.Width * s);
            rect.X = (int)(rect.X * s);
            rect.Y = (int)(rect.Y * s);
            return rect;
        }
    }
}
