/*
 * Floating screen messages. The base popup rises while showing either text or a texture. The combo
 * popup slides in from a player's side and fades in. Update moves a popup and advances timer,
 * Render draws it, and here only ComboPopUp.Render reads timer.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using AvatarFighter;

namespace MyFightEngine
{
    public class PopUp
    {
        public const float SPRITEFPS = 1f / 30.0f; 

        public string value;

        public Vector2 position;
        public float timer;


        public Texture2D _texture;

        /// <summary>
        /// Virtual so a subclass can supply the texture; the base Render draws it whenever value is
        /// null.
        /// </summary>
        public virtual Texture2D texture{get{return _texture;}}

        public SpriteBatch spriteBatch { get { return Game1.Instance.SpriteBatch; } }
        public SpriteFont font { get { return Game1.pixelFontBig; } }


        public PopUp(string v, Vector2 p)
        {
            value = v;
            timer = 0;
            position = p;
            _texture = null;
        }

        public PopUp()
        {
            value = null;
            timer = 0;
            position = Vector2.Zero;
            _texture = null;
        }

        public PopUp(Texture2D t, Vector2 p)
        {
            value = null;
            // Texture popups start their timer at 0.75 instead of 0.
            timer = 0.75f;
            position = p;
            _texture = t;


        }

        public virtual void Update(GameTime gameTime)
        {
            // One pixel up per Update.
            position.Y -= 1;
            timer += (float)gameTime.ElapsedGameTime.TotalSeconds;
        }

        public virtual void Render(Vector2 camPos)
        {
            if (value == null)
            {            
                // Drawn centred on position, with (640, 420) mapping camera space to the screen.
                spriteBatch.Draw(texture,  position - camPos + new Vector2(640, 420), new Rectangle(0,0,texture.Width,texture.Height), Color.White, 0, new Vector2(texture.Width, texture.Height) / 2, 1, SpriteEffects.None, 0.1f);
            }
            else 
            {
                spriteBatch.DrawString(font, value, position - camPos + new Vector2(640, 420), Color.White);
                // Text popups rise one more pixel per Render, so they climb faster than texture
                // popups.
                position.Y -= 1;
            }
        }
    }

    public class ComboPopUp : PopUp
    {
        

        ComboInfo info;

        Vector2 start;
        /// <summary>
        /// A per-update step rather than an end point. It starts at ±12 px and shrinks by 0.9 each
        /// update, so the popup glides about 120 px (12 / 0.1) and settles; player 1 goes from x
        /// -20 to near 100.
        /// </summary>
        Vector2 end;

        public ComboPopUp(int player, ComboInfo inf)
        {
            info = inf;

            if (player == 1)
            {
                start = new Vector2(-20, 165);
                end = new Vector2(12, 0);
            }
            else
            {
                start = new Vector2(1100, 165);
                end = new Vector2(-12, 0);
            }
            // Screen coordinates; Render draws without subtracting the camera.
            position = start;
        }

        public override void Update(GameTime gameTime)
        {
            // It skips base.Update, so combo popups do not rise.
            base.position += end;
            
            end *= 0.9f;
            // The timer runs at a tenth of real time, so the fade-in takes about 7.7 s.
            timer += (float)gameTime.ElapsedGameTime.TotalSeconds / 10;
        }

        public override void Render(Vector2 camPos)
        {
            Color col = Color.LightGray;
            // Alpha reaches 255 when timer hits 1/1.3, about 0.77.
            col.A = (byte)MathHelper.Lerp(0, 255, MathHelper.Clamp(timer * 1.3f,0,1));

            // Fully opaque text uses the short overload; before that, the overload with (1, 1) and
            // (0, 0).
            if(col.A == 255)

            MovieClips.MovieClip.MyDrawString(Game1.pixelFontSml, info.Count.ToString() + " Hit Combo", base.position, MovieClips.FontAlignment.Left, col);
            else
            MovieClips.MovieClip.MyDrawString(Game1.pixelFontSml, info.Count.ToString() + " Hit Combo", base.position, MovieClips.FontAlignment.Left, col, new Vector2(1, 1), new Vector2(0,0));
            
            // "###.#" keeps one decimal, so 12.34 prints "12.3"; this line sits 35 px below the
            // count.
            if (col.A == 255)

            MovieClips.MovieClip.MyDrawString(Game1.pixelFontSml, (info.Damage).ToString("###.#") + "% damage", base.position + new Vector2(0, 35), MovieClips.FontAlignment.Left, col);
            else
                MovieClips.MovieClip.MyDrawString(Game1.pixelFontSml, (info.Damage).ToString("###.#") + "% damage", base.position + new Vector2(0, 35), MovieClips.FontAlignment.Left, col, new Vector2(1, 1), new Vector2(0, 0));

            
        }
    }
}
