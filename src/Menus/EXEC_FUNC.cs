/*
 * Declares EXEC_FUNC, a delegate that takes no arguments and returns nothing, so an action can be
 * stored now and invoked later.
 */
#region System
#endregion

#region XNA Framework
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
#endregion

using MovieClips;

namespace Menus
{
    public delegate void EXEC_FUNC();
}
