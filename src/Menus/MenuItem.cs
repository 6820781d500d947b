/*
 * A single text entry of a Menu, drawn through the MovieClip text helpers. It reads its font and
 * the current selection from its parent, which must be a Menu or the Font lookup fails. It can
 * hold an action, a tag and an optional description line that is shown while it is selected.
 */
using MovieClips;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using AvatarFighter;

namespace Menus
{
    public class MenuItem : MovieClip
    {
        public Color color;
        public EXEC_FUNC execFunc;

        FontAlignment specialAlignment;
        public string text;
        string description;
        /// <summary>
        /// Multiplies the text size on both axes; the description is drawn at 80% of it.
        /// </summary>
        public float scale = 1f;
        public object tag;

        SpriteFont Font
        {
            get { return (parent as Menu).font; }
        }

        protected Menu ParentMenu
        {
            get { return this.parent as Menu; }
        }

        public override int MaxFrame
        {
            get
            {
                return 21;
            }
        }

        public MenuItem(Vector2 pos, string tex, EXEC_FUNC exec, Menu par, FontAlignment align)
        {
            Position = pos;
            specialAlignment = align;
            execFunc = exec;
            text = tex;
            parent = par;
            color = Color.White;
        }

        public MenuItem(Vector2 pos, string tex, EXEC_FUNC exec, Menu par)
            : this(pos, tex, exec, par, FontAlignment.Left)
        {
        }

        /// <summary>
        /// These two constructors set no Position. Render therefore draws such items centred on the
        /// offset it is given, unless Position is set later.
        /// </summary>
        public MenuItem(string tex, EXEC_FUNC exec, Menu par)
        {
            execFunc = exec;
            text = tex;
            parent = par;
            color = Color.White;
        }

        public MenuItem(string tex, string desc, EXEC_FUNC exec, Menu par)
            : this(tex, exec, par)
        {
            description = desc;
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }

        /// <summary>
        /// The color argument, not the color field, tints the text.
        /// </summary>
        public void Render(Vector2 offs, Color color)
        {
            if (!visible) return;

            // The description is drawn before the blink check below, so it stays steady while the
            // item's text blinks.
            if (description != null && description != "" &&
                ParentMenu[ParentMenu.selectedIndex] == this)
            {
                Vector2 descSize = Font.MeasureString(description);

                // Its origin is half the measured size, so the text is centred on (636, 554).
                SpriteBatch.DrawString(Font, description, new Vector2(636, 554),
                                                             Color.Yellow, 0, descSize / 2, scale * 0.8f, SpriteEffects.None, 0.1f);
            }

            // Text is skipped whenever currentFrame mod 4 is 2 or 3: frames 0, 1, 4 and 5 draw,
            // while 2, 3, 6 and 7 do not.
            if ((currentFrame % 4) >= 2) return;

            // A set position draws with the item's own alignment and returns before base.Render.
            // Otherwise the text is centred on offs and the base clip renders too.
            if (Position != Vector2.Zero)
            {
                MyDrawString(Font, text, Position, specialAlignment, color, new Vector2(scale, scale), Vector2.One * 2);
                return;
            }
            else
            {
                MyDrawString(Font, text, offs, FontAlignment.Center, color, new Vector2(scale, scale), Vector2.One * 2);
            }

            base.Render(offs);
        }
    }
}
