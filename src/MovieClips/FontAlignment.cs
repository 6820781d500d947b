/*
 * Lists the ways text can be aligned: left, right, center, and CenterWidth.
 */
namespace MovieClips
{
    public enum FontAlignment
    {
        Left,
        Right,
        Center,
        CenterWidth,
    }
}
