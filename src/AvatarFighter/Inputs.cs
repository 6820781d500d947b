/*
 * Names the eight stick directions plus None and four ANY_ entries used for direction input.
 */
namespace AvatarFighter
{
    public enum Inputs
    {
        None,
        Up,
        UpForward,
        Forward,   
        DownForward,
        Down, 
        DownBackward, 
        Backward, 
        UpBackward,
        ANY_Down,
        ANY_Backward,
        ANY_Forward,
        ANY_Up,
    }
}
