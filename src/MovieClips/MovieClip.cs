#region Using Statements
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
#endregion

namespace MovieClips
{
    /// <summary>
    /// The class represents a single object that can contain sub-objects.
    /// It has a position, visiblity, and the internal "frame".
    /// It is (almost) like a stack of objects that are drawn and
    /// updated first-to-last
    /// </summary>
    public class MovieClip : List<MovieClip>
    {
        /// <summary>
        /// Edge length in pixels of one cell of the 3x3 rounded-rectangle texture sheet.
        /// </summary>
        private static int SECTSIZE = 80;
        /// <summary>
        /// A property that returns the running game object.
        /// </summary>
        public AvatarFighter.Game1 Game
        {
            get { return AvatarFighter.Game1.Instance; }
        }
        /// <summary>
        /// This property exists so that we can draw separte level objects after
        /// everything else was drawn, just before the lighting overlay
        /// </summary>
        public bool justAdded = true;
        /// <summary>
        /// The object that contains this object or null if this object
        /// is the root object
        /// </summary>
        public MovieClip parent;
        /// <summary>
        /// Visiblity affects rendering
        /// </summary>
        public bool visible = true;
        /// <summary>
        /// The x position of this object relative to its parent
        /// </summary>
        public float x;
        /// <summary>
        /// The y position of this object relative to its parent
        /// </summary>
        public float y;
        /// <summary>
        /// The rotation of this object
        /// </summary>
        public float rotation;
        /// <summary>
        /// The virtual frame number. Play() and Stop() affect this.
        /// </summary>
        public int currentFrame = 1;
        /// <summary>
        /// Whether or not the frame is currently stopped.
        /// </summary>
        public bool stopped;
        /// <summary>
        /// Delete flag. This only marks it for deletion, it does not delete it.
        /// </summary>
        public bool delete;
        /// <summary>
        /// A property depicting the total number of frames
        /// </summary>
        public virtual int MaxFrame
        {
            // Base clips have one frame, so Update stops them at frame 1 at once unless loop is
            // set.
            get { return 1; }
        }
        /// <summary>
        /// Determines if this object should keep playing once it reaches
        /// MaxFrame
        /// </summary>
        public bool loop;
        /// <summary>
        /// Not read anywhere in this class.
        /// </summary>
        public Menus.EXEC_FUNC fadeFunc;
        public TimeSpan fadeTimer;
        public ColorTransform colorTransform;

        /// <summary>
        /// Constructor
        /// </summary>
        public MovieClip()
        {
            // Clips start stopped; play() or gotoAndPlay() must be called before frames advance.
            this.stop();
            this.visible = true;
            colorTransform = new ColorTransform(Vector4.One, Vector4.Zero);
        }


        /// <summary>
        /// Quick access to the game's sprite batch
        /// </summary>
        public static SpriteBatch SpriteBatch
        {
            get
            {
                return AvatarFighter.Game1.Instance.SpriteBatch;
            }
        }
        /// <summary>
        /// Determines if the animation stopped and the last frame was reached
        /// </summary>
        public bool Ended
        {
            get
            {
                // True only once a non-looping clip stops on its last frame; gotoAndStop(MaxFrame)
                // also makes it true.
                if (currentFrame == MaxFrame && stopped)
                    return true;
                return false;
            }
        }
        /// <summary>
        /// Taking the x and y variables and combining them into one vector2
        /// </summary>
        public Vector2 Position
        {
            get
            {
                return new Vector2(x, y);
            }
            set
            {
                x = value.X;
                y = value.Y;
            }
        }
        private static Texture2D shadow_soft;

        /// <summary>
        /// Replaces all children with the argument
        /// </summary>
        /// <param name="obj"></param>
        public void replaceChildren(MovieClip obj)
        {
            // Clear does not reset parent on the children it removes, so they keep a stale parent
            // reference.
            Clear();
            addChild(obj);
        }
        /// <summary>
        /// Adds a child
        /// </summary>
        /// <param name="obj"></param>
        public void addChild(MovieClip obj)
        {
            obj.parent = this;
            this.Add(obj);
        }
        /// <summary>
        /// Removes the provided child or does nothing if it never existed
        /// </summary>
        /// <param name="obj"></param>
        public void removeChild(MovieClip obj)
        {
            obj.parent = null;
            Remove(obj);
        }

        /// <summary>
        /// Unlike addChild, this does not set obj.parent.
        /// </summary>
        public void addChildAt(MovieClip obj, int pos)
        {
            this.Insert(pos, obj);
        }

        /// <summary>
        /// Forces the animation to a particular frame and plays it
        /// </summary>
        /// <param name="frame">Frame number</param>
        public void gotoAndPlay(int frame)
        {
            // The frame is not range-checked. If it is above MaxFrame, the next Update clamps it
            // or wraps it to 1.
            currentFrame = frame;
            play();
        }
        /// <summary>
        /// Forces the animation to a particular frame
        /// </summary>
        /// <param name="frame">Frame number</param>
        public void gotoAndStop(int frame)
        {
            currentFrame = frame;
            stop();
        }

        public virtual void stop()
        {
            this.stopped = true;
        }
        public virtual void play()
        {
            this.stopped = false;
        }

        public static void DrawRoundedRectangle(Rectangle rect)
        {
            DrawRoundedRectangle(rect, 1);
        }
        /// <summary>
        /// Nine-slice draw: the texture's 3x3 cells of SECTSIZE become corners, edges and a
        /// stretched middle. The panel grows by one cell so the corners sit half outside rect.
        /// Color alpha is opacity, so the texture is tinted black.
        /// </summary>
        public static void DrawRoundedRectangle(Rectangle rect, float opacity)
        {
            float scaleX = 1, scaleY = 1;

            if (shadow_soft == null)
                shadow_soft = AvatarFighter.Game1.Instance.Content.Load<Texture2D>("gfx/round_rect");

            // Panels smaller than one cell shrink the corners. For a 40-wide rect, scaleX = 0.5,
            // so the width grows by 40 and X moves back by 20.
            if (rect.Width < SECTSIZE)
                scaleX = (float)rect.Width / SECTSIZE;
            if (rect.Height < SECTSIZE)
                scaleY = (float)rect.Height / SECTSIZE;
            rect.Width += (int)(MovieClip.SECTSIZE * scaleX);
            rect.Height += (int)(MovieClip.SECTSIZE * scaleY);
            rect.X -= (int)(MovieClip.SECTSIZE / 2 * scaleX);
            rect.Y -= (int)(MovieClip.SECTSIZE / 2 * scaleY);

            Vector2 drawPos = new Vector2(rect.X, rect.Y);
            for (int i = 0; i < 3; i++)//each row
            {
                int width = 0, height = 0;
                for (int j = 0; j < 3; j++)//each column
                {
                    width = (int)(MovieClip.SECTSIZE * scaleX);
                    height = (int)(MovieClip.SECTSIZE * scaleY);
                    if (i == 1)
                    {
                        // The stretch size takes off two full, unscaled cells. When it is 0 or
                        // less, the middle is skipped so the corners touch.
                        width = rect.Width - MovieClip.SECTSIZE * 2;
                        if (width <= 0)
                        {
                            width = 0;
                            continue;
                        }
                    }
                    if (j == 1)
                    {
                        height = rect.Height - MovieClip.SECTSIZE * 2;
                        if (height <= 0)
                        {
                            // drawPos.Y is not moved for a skipped middle cell, so the next cell
                            // draws straight below the previous one.
                            continue;
                        }
                    }
                    // Source cells are picked with i as the column and j as the row. This matches
                    // the loop, which walks columns on the outside and rows on the inside.
                    Rectangle selrect = new Rectangle(i * MovieClip.SECTSIZE, j * MovieClip.SECTSIZE, MovieClip.SECTSIZE, MovieClip.SECTSIZE);
                    SpriteBatch.Draw(shadow_soft, new Rectangle((int)drawPos.X, (int)drawPos.Y, width, height), selrect, new Color(0, 0, 0, opacity));
                    drawPos.Y += height;
                }
                // Each column starts back at the top; X moves by the last row's width, which
                // matches the column's width.
                drawPos.Y = rect.Y;
                drawPos.X += width;
            }
        }

        public static void MyDrawString(SpriteFont font, string text, Vector2 pos, FontAlignment align, Color clr)
        {
            MyDrawString(font, text, pos, align, clr, Vector2.One, new Vector2(2, 2));
        }
        /// <summary>
        /// Draws nothing at all when the font lacks any non-control character in text. Control
        /// characters are not checked, so a newline still draws.
        /// </summary>
        public static void MyDrawString(SpriteFont font, string text, Vector2 pos, FontAlignment align, Color clr, Vector2 scale, Vector2 shadowOffs, Color shadowColor, Vector2 maxWidth)
        {
            if (text == null)
                return;
            SpriteBatch spriteBatch = AvatarFighter.Game1.Instance.SpriteBatch;
            Vector2 size = new Vector2();
            bool fullRender = true;
            foreach (char c in text)
            {
                if (!char.IsControl(c))
                {
                    if (!font.Characters.Contains(c))
                    {
                        fullRender = false;
                    }
                }
            }
            if (!fullRender)
            {
                return;
            }
            else
            {
                size = font.MeasureString(text);
            }
            if (maxWidth != Vector2.Zero)
            {
                // Characters are cut from the end until the scaled width fits maxWidth.X. The
                // measured size is unscaled, while the check multiplies it by scale. An empty
                // string measures 0, so the loop ends.
                while (size.X * scale.X > maxWidth.X)//while too big
                {
                    text = text.Remove(text.Length - 1, 1);
                    size = font.MeasureString(text);
                }
            }

            // The shadow is drawn first so the main text lands on top. Both use the same origin,
            // so the alignment is the same.
            if (shadowOffs != Vector2.Zero)
            {
                switch (align)
                {
                    case FontAlignment.CenterWidth:
                        spriteBatch.DrawString(font, text, pos + shadowOffs, shadowColor, 0, new Vector2(size.X / 2, 0), scale, SpriteEffects.None, 0.1f);
                        break;
                    case FontAlignment.Center:
                        spriteBatch.DrawString(font, text, pos + shadowOffs, shadowColor, 0, size / 2, scale, SpriteEffects.None, 0.1f);
                        break;
                    case FontAlignment.Left:
                        spriteBatch.DrawString(font, text, pos + shadowOffs, shadowColor, 0, Vector2.Zero, scale, SpriteEffects.None, 0.1f);
                        break;
                    case FontAlignment.Right:
                        spriteBatch.DrawString(font, text, pos + shadowOffs, shadowColor, 0, new Vector2(size.X, 0), scale, SpriteEffects.None, 0.1f);
                        break;
                }
            }
            switch (align)
            {
                case FontAlignment.CenterWidth:
                    spriteBatch.DrawString(font, text, pos, clr, 0, new Vector2(size.X / 2, 0), scale, SpriteEffects.None, 0.1f);
                    break;
                case FontAlignment.Center:
                    spriteBatch.DrawString(font, text, pos, clr, 0, size / 2, scale, SpriteEffects.None, 0.1f);
                    break;
                case FontAlignment.Left:
                    spriteBatch.DrawString(font, text, pos, clr, 0, Vector2.Zero, scale, SpriteEffects.None, 0.1f);
                    break;
                case FontAlignment.Right:
                    spriteBatch.DrawString(font, text, pos, clr, 0, new Vector2(size.X, 0), scale, SpriteEffects.None, 0.1f);
                    break;
            }
        }
        public static void MyDrawString(SpriteFont font, string text, Vector2 pos, FontAlignment align, Color clr, Vector2 scale, Vector2 shadowOffs, Vector2 maxWidth)
        {
            MyDrawString(font, text, pos, align, clr, scale, shadowOffs, new Color(0, 0, 0, 192), maxWidth);
        }
        public static void MyDrawString(SpriteFont font, string text, Vector2 pos, FontAlignment align, Color clr, Vector2 scale, Vector2 shadowOffs)
        {
            MyDrawString(font, text, pos, align, clr, scale, shadowOffs, Vector2.Zero);
        }


        /// <summary>
        /// Draws a line in the world.
        /// </summary>
        /// <param name="start">start position (in game world pixels)</param>
        /// <param name="end">end position (in game world pixels)</param>
        /// <param name="color">Color of the line.</param>
        protected void drawLine(Vector2 start, Vector2 end, Color color, float width)
        {

            Vector2 edge = end - start;
            // calculate angle to rotate line
            float angle = (float)Math.Atan2(edge.Y, edge.X);
            float length = Vector2.Distance(start, end);
            // A 1x1 pixel is scaled to length by width pixels and rotated around its origin; width
            // is the thickness across the line.
            SpriteBatch.Draw(AvatarFighter.Game1.pixel, start, new Rectangle(0, 0, 1, 1), color, angle, Vector2.Zero, new Vector2(length, width), SpriteEffects.None, 0);

        }

        /// <summary>
        /// Renders the current frame to the screen
        /// </summary>
        public virtual void Render(Vector2 offs)
        {
            if (!visible)
                return;
            // Children draw in list order, so later children appear over earlier ones. Offsets
            // build up down the tree, and a hidden clip also hides all its children.
            for (int i = 0; i < this.Count; i++)
            {
                MovieClip obj = this[i];
                obj.Render(Position + offs);
            }
        }

        /// <summary>
        /// Deleted clips are gathered first and removed after, since removing inside a foreach over
        /// this list would throw. Then the children are cleaned recursively.
        /// </summary>
        public virtual void RemoveDeleted()
        {
            List<MovieClip> temp = new List<MovieClip>();
            foreach (MovieClip mc in this)
            {
                if (mc.delete)
                    temp.Add(mc);
            }
            foreach (MovieClip mc in temp)
            {
                this.Remove(mc);
            }
            foreach (MovieClip mc in this)
            {
                mc.RemoveDeleted();
            }
        }
        /// <summary>
        /// Updates the current frame 
        /// </summary>
        /// <param name="gameTime">Passed on to the children</param>
        public virtual void Update(GameTime gameTime)
        {
            // Children update before this clip's frame advances.
            for (int i = 0; i < this.Count; i++)
            {
                MovieClip obj = this[i];
                obj.Update(gameTime);
            }
            if (!stopped)
            {
                // Frames count from 1 to MaxFrame. A looping clip goes back to 1, and a
                // non-looping one stays on MaxFrame and stops.
                currentFrame++;
                if (currentFrame > MaxFrame)//reached the end of the timeline
                {
                    if (loop)
                    {
                        this.currentFrame = 1;
                    }
                    else
                    {
                        this.currentFrame = MaxFrame;
                        this.stop();
                    }
                }
            }
        }
    }
}
