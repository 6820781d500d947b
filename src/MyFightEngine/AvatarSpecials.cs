using Microsoft.Xna.Framework;
using AvatarFighter;

namespace MyFightEngine
{
    /// <summary>
    /// The fighter's special moves and ultimate: the motion history, the moves and their effects.
    /// </summary>
    public partial class Avatar
    {
        /// <summary>
        /// Runs every frame before the fighter acts: records the direction held, counts the
        /// ultimate down and drives the special in progress.
        /// </summary>
        void UpdateSpecials(GameTime gameTime)
        {
        }

        /// <summary>
        /// Starts a special or the ultimate when its motion and button were just entered and the
        /// fighter may do it now; true when one started.
        /// </summary>
        bool TrySpecial()
        {
            return false;
        }
    }
}
