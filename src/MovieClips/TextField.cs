/*
 * Draws a block of text inside a box at x, y, wrapping words to the box width and stopping at its
 * height. The text is kept as one string and re-split into lines on '\n' whenever it changes.
 * Render calls RenderLine for each line and moves down by the height that call returns plus a
 * third of lineSpace. RenderLine splits a line further on '<' and '>' into runs. The two-argument
 * overload reads size and color tags to change the scale and RGB colour of the runs that follow;
 * the colour overload does not read tags and draws every run in the colour it is given.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace MovieClips
{
	/// <summary>
	/// A simple class that renders text, used only because the XNA functions are annoying any way :)
	/// </summary>
    public class TextField
    {
        #region Fields

        private FontAlignment alignment;
        /// <summary>
        /// height limits how far below y text may go; width is the wrap width.
        /// </summary>
        private int x, y, width, height;
        /// <summary>
        /// Static, so it is shared by every TextField. It is taken from Game1.pixelFontBig on first
        /// use and kept after that.
        /// </summary>
        private static SpriteFont font;
        public string text;
        private string[] lines;
        /// <summary>
        /// This marker is drawn when a word would pass the bottom of the box.
        /// </summary>
        public bool doContinued; //prints "..." if text overflows
        public bool shadow;
        /// <summary>
        /// The step between wrapped lines, also added to the height each RenderLine returns.
        /// </summary>
        public int lineSpace;

        #endregion

        #region Properties

        public SpriteBatch SpriteBatch
        {
            get { return AvatarFighter.Game1.Instance.SpriteBatch; }
        }

        public SpriteFont Font
        {
            get
            {
                if (font == null)
                    font = AvatarFighter.Game1.pixelFontBig;
                return font;
            }
        }

        #endregion

        #region Public Functions

        public TextField(int x, int y, int width, int height, FontAlignment align)
        {
            this.x = x;
            this.y = y;
            this.text = "";
            this.height = height;
            this.width = width;
            this.alignment = align;
            this.lineSpace = 24;
            this.shadow = true;

            // Splitting the empty text gives one empty line, so Render works before any text is
            // set.
            UpdateLines();
        }

        public void AppendText(string text)
        {
            this.text = this.text + text;
            UpdateLines();
        }

        public void InsertText(string text)
        {
            this.text = text + this.text;
            UpdateLines();
        }

        public void SetText(string text)
        {
            this.text = text;
            UpdateLines();
        }

        private void UpdateLines()
        {
            lines = text.Split('\n');
        }

        /// <summary>
        /// Unlike the tag-reading overload, this one measures alignment with the raw text, brackets
        /// included, and steps wrapped lines by lineSpace times 1.25. It tests the box height from
        /// the position passed in, which is the top of this line.
        /// </summary>
        public float RenderLine(string text, Vector2 position, Color color)
        {
            char[] delims = new[] { '<', '>' };
            string[] split = text.Split(delims);

            float m_leftOffset = 0;
            float m_topOffset = 0;
            float baseScale = 1;
            float startH = 0;
            Vector2 textDim = Vector2.Zero;
            Vector2 alignOffset = Vector2.Zero;
            if (alignment != FontAlignment.Left) //Center align requires measure of text first
            {
                textDim = Font.MeasureString(text);
                switch (alignment)
                {
                    case FontAlignment.Center:
                        alignOffset = new Vector2(textDim.X / 2, 0);
                        break;
                    case FontAlignment.Right:
                        alignOffset = new Vector2(textDim.X, 0);
                        break;
                }
            }

            // Runs are placed left to right; m_leftOffset adds each run's full measured width.
            for (int line = 0; line < split.Length; line++)
            {
                textDim = Font.MeasureString(split[line]) * baseScale;
                if (startH == 0)
                    startH = textDim.Y;
                string[] words = split[line].Split(' ');
                // Runs smaller than the first are lowered by the height difference divided by 1.4.
                // For example, a 20 px run after a 30 px run moves down about 7.1 px.
                Vector2 BasePosition = (position - alignOffset + new Vector2(m_leftOffset, (startH - textDim.Y) / 1.4f));
                Vector2 pos = Vector2.Zero;
                for (int i = 0; i < words.Length; i++)
                {
                    // The width includes a trailing space. The height is forced to lineSpace, so
                    // the wrap and bottom tests use line spacing instead of glyph height.
                    Vector2 wordDim = MeasureLine(words[i] + " ") * baseScale;
                    wordDim.Y = lineSpace;
                    // Wrapping is per tag run: pos restarts at zero for every run, so a later run
                    // does not wrap with the words before it. A run's first word never wraps.
                    if (pos.X > 0 && pos.X + wordDim.X > width)
                    {
                        pos.X = 0;
                        pos.Y = pos.Y + wordDim.Y * 1.25f;
                    }
                    Vector2 final = pos + ((BasePosition) - new Vector2(position.X, position.Y));
                    // The first word that would cross the bottom stops this run and draws the
                    // optional marker in its place. Later runs are still processed.
                    if (final.Y + wordDim.Y > height)
                    {
                        if (doContinued)
                            MovieClip.MyDrawString(Font, "  ... (continued)", BasePosition + pos, FontAlignment.Left, Color.Orange, new Vector2(0.6f, 0.6f), Vector2.One * 2);
                        break;
                    }

                    // Draw the text here:
                    if (shadow)
                        MovieClip.MyDrawString(Font, words[i], BasePosition + pos, FontAlignment.Left, color, new Vector2(baseScale, baseScale), Vector2.One * 2, new Color(0, 0, 0, color.A * 192 / 255), new Vector2(width, 0));
                    else
                        this.SpriteBatch.DrawString(Font, words[i], BasePosition + pos, color, 0f, Vector2.Zero, baseScale, SpriteEffects.None, 0.1f);
                    pos.X = pos.X + wordDim.X;
                }
                m_leftOffset += textDim.X;
                m_topOffset = pos.Y;
            }

            // Only the last run's wrap offset counts toward the result. For example, one wrap with
            // lineSpace 24 returns 24 + 30 = 54.
            return lineSpace + m_topOffset;
        }

        /// <summary>
        /// Renders a line of text checking for formatting tags etc.
        /// </summary>
        /// <param name="text">Text to render.</param>
        /// <param name="position">Position to render at.</param>
        public float RenderLine(string text, Vector2 position)
        {
            char[] delims = new[] { '<', '>' };
            string[] split = text.Split(delims);

            float m_leftOffset = 0;
            float m_topOffset = 0;
            float baseScale = 1;
            int colorwheel = 0;
            float startH = 0;
            Vector2 textDim = Vector2.Zero;
            Vector2 alignOffset = Vector2.Zero;
            // Center align requires measure of text first
            if (alignment != FontAlignment.Left) 
            {
                // MeasureLine leaves out tag runs and applies size tags, so alignment matches the
                // drawn width.
                textDim = MeasureLine(text);
                switch (alignment)
                {
                    case FontAlignment.Center:
                        alignOffset = new Vector2(textDim.X / 2, 0);
                        break;
                    case FontAlignment.Right:
                        alignOffset = new Vector2(textDim.X, 0);
                        break;
                }
            }

            // Holds a pending tag name; the next non-empty run becomes its value.
            string format = null;
            // Loop through split lines
            for (int line = 0; line < split.Length; line++)
            {   
                // Tag names match exactly and are case-sensitive. "<size>1.5>Big" splits into "",
                // "size", "1.5" and "Big", so "Big" is drawn at scale 1.5.
                switch (split[line])
                {
                    case "size":
                    case "color":
                        format = split[line];
                        continue;
                }
                if (format != null)
                {
                    // Skipping empty runs allows forms such as "<size><2>", which splits into
                    // "size", "" and "2".
                    if (split[line] == "")
                        continue;
                    switch (format)
                    {
                        case "color":
                            // The value is read as hex: "FF8000" gives r 255, g 128, b 0. A bad
                            // value is logged and the previous colour is kept.
                            try { colorwheel = Convert.ToInt32(split[line], 16); }
                            catch { AvatarFighter.Game1.Log("Expected: color"); }
                            break;
                        case "size":
                            // The invariant culture makes "1.5" parse with a dot in every locale.
                            try { baseScale = Convert.ToSingle(split[line], System.Globalization.CultureInfo.InvariantCulture.NumberFormat); }
                            catch { AvatarFighter.Game1.Log("Expected: scale"); }
                            break;
                    }
                    format = null;
                    continue;
                }

                // colorwheel starts at 0, so text is black until a color tag appears.
                byte r1, g1, b1;
                r1 = (byte)((colorwheel & 0xFF0000) >> 16);
                g1 = (byte)((colorwheel & 0xFF00) >> 8);
                b1 = (byte)(colorwheel & 0xFF);


                textDim = Font.MeasureString(split[line]) * baseScale;
                if (startH == 0)
                    startH = textDim.Y;
                string[] words = split[line].Split(' ');
                Vector2 BasePosition = (position - alignOffset + new Vector2(m_leftOffset, (startH - textDim.Y) / 1.4f));
                Vector2 pos = Vector2.Zero;

                for (int i = 0; i < words.Length; i++)
                {
                    Vector2 wordDim = MeasureLine(words[i] + " ") * baseScale;
                    wordDim.Y = lineSpace;
                    if (pos.X > 0 && pos.X + wordDim.X > width)
                    {
                        pos.X = 0;
                        // In this overload a wrap steps by lineSpace exactly, with no 1.25 factor.
                        pos.Y = pos.Y + wordDim.Y;
                    }
                    // This measures from the box origin x, y. Render passes drawPosition inside
                    // position, so the height test is cumulative over all lines.
                    Vector2 final = pos + ((BasePosition) - new Vector2(x, y));
                    if (final.Y + wordDim.Y > height)
                    {
                        if (doContinued)
                            MovieClip.MyDrawString(Font, "  ... (continued)", BasePosition + pos, FontAlignment.Left, Color.Orange, new Vector2(0.6f, 0.6f), Vector2.One * 2);
                        break;
                    }

                    // Draw the text here:
                    if (shadow)
                        MovieClip.MyDrawString(Font, words[i], BasePosition + pos, FontAlignment.Left, new Color(r1, g1, b1), new Vector2(baseScale, baseScale), Vector2.One * 2);
                    else
                        this.SpriteBatch.DrawString(Font, words[i], BasePosition + pos, new Color(r1, g1, b1), 0f, Vector2.Zero, baseScale, SpriteEffects.None, 0.1f);
                    pos.X = pos.X + wordDim.X;
                }
                m_leftOffset += textDim.X;
                m_topOffset = pos.Y;
            }

            return lineSpace + m_topOffset;
        }

        /// <summary>
        /// Calculates the width and height of the rendered text.
        /// </summary>
        /// <param name="text">Text to measure.</param>
        /// <returns>Dimensions as vector2.</returns>
        public Vector2 MeasureLine(string text)
        {
            Vector2 rt = Vector2.Zero;
            char[] delims = new[] { '<', '>' };
            string[] split = text.Split(delims);
            float baseScale = 1;
            string format = null;

            for (int line = 0; line < split.Length; line++)
            {
                switch (split[line])
                {
                    case "size":
                    case "color":
                        format = split[line];
                        continue;
                }
                if (format != null)
                {
                    if (split[line] == "")
                        continue;
                    switch (format)
                    {
                        case "size":
                            try { baseScale = Convert.ToSingle(split[line], System.Globalization.CultureInfo.InvariantCulture.NumberFormat); }
                            catch { AvatarFighter.Game1.Log("Expected: scale"); }
                            break;
                    }
                    format = null;
                    continue;
                }
                Vector2 dim = Font.MeasureString(split[line]) * baseScale;
                rt.X += dim.X;
                if (rt.Y < dim.Y)
                    rt.Y = dim.Y;
            }

            return rt;
        }

        public void Render()
        {
            Vector2 position = new Vector2(x, y);
            Vector2 drawPosition = Vector2.Zero;

            if (alignment == FontAlignment.Center)
            {
                // Centre and right alignment move the anchor to the middle or right edge of the
                // box; RenderLine then subtracts half or all of each line's width from it.
                drawPosition.X = drawPosition.X + width / 2;
            }
            if (alignment == FontAlignment.Right)
            {
                drawPosition.X = drawPosition.X + width;
            }

            for (int i = 0; i < lines.Length; i++)
            {
                float numLines = 0;
                // An exception in any line stops all remaining lines.
                try { numLines = RenderLine(lines[i], position + drawPosition); }
                catch { break; }
                // lineSpace / 3 uses integer division: with lineSpace 24, a line without wraps
                // advances 24 + 8 = 32.
                drawPosition.Y = drawPosition.Y + (numLines + lineSpace / 3);

                // Lines stop once the next line's start is below height.
                if (drawPosition.Y > height)
                    break;
            }
        }

        /// <summary>
        /// Render with an offset.
        /// </summary>
        /// <param name="offset">Offset.</param>
        public void Render(Vector2 offset, Color color)
        {
            // Here lineSpace / 3f divides in floating point, so lineSpace 25 steps 8.33 instead of
            // 8.
            Vector2 position = new Vector2(x, y) + offset;
            Vector2 drawPosition = Vector2.Zero;

            if (alignment == FontAlignment.Center)
            {
                drawPosition.X = drawPosition.X + width / 2;
            }
            if (alignment == FontAlignment.Right)
            {
                drawPosition.X = drawPosition.X + width;
            }

            for (int i = 0; i < lines.Length; i++)
            {
                float numLines = 0;

                // This uses the colour overload, which does not interpret tags.
                try { numLines = RenderLine(lines[i], position + drawPosition, color); }
                catch { break; }

                drawPosition.Y = drawPosition.Y + (numLines + lineSpace / 3f);

                if (drawPosition.Y > height)
                    break;
            }
        }

        #endregion
    }
}
