/*
 * Plays the intro for 7.5 seconds. It fades a logo in and out, then slides the two halves of the
 * main-menu image in from opposite sides, and finally removes itself from the scene and gives the
 * menu layer a StartMenu. Music and both textures are started or loaded in the constructor.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AvatarFighter;
using MovieClips;

namespace MovieClips
{
    public class Intro : MovieClip
    {
        private float timer;
        private Texture2D logo, menu;

        public Intro() : base()
        {
            Sound.PlayMusic(Sounds.MenuMusic);
            logo = Game1.Instance.Content.Load<Texture2D>("gfx/zalnorelLogo");
            menu = Game1.Instance.Content.Load<Texture2D>("gfx/ui_mainMenu");
        }

        public override void Update(GameTime gameTime)
        {
            timer += (float)gameTime.ElapsedGameTime.TotalSeconds;
            // Removal happens within this Update call, and base.Update still runs afterwards.
            if (timer > 7.5f)
            {
                Game1.Scene.removeChild(this);
                Game1.Menus.replaceChildren(new Menus.StartMenu());
            }
            base.Update(gameTime);
        }

        public override void Render(Vector2 offs)
        {
            if (timer <= 5.5f)
            {
                // The logo fades in from 1 s to 2 s, stays fully visible until 4 s and fades out
                // by 5 s. For example, at 4.5 s the alpha is 0.5. From 5 s to 5.5 s it is drawn
                // fully transparent.
                float a = MathHelper.Clamp(timer - 1f, 0f, 1f);
                if (timer >= 4f)
                    a = MathHelper.Clamp(5 - timer, 0f, 1f);
                SpriteBatch.Draw(logo, new Vector2(1280 / 2, 720 / 2), new Rectangle(0, 0, logo.Width, logo.Height), new Color(a, a, a, a), 0f, new Vector2(logo.Width, logo.Height) / 2, 1f, SpriteEffects.None, 0.1f);
            }
            else
            {
                // The alpha goes from 0 at 6 s to 1 at 7 s. The top 390 rows slide in from the
                // left and the lower 330 rows from the right; at 6.5 s they sit at x = -640 and x
                // = 640.
                float a = MathHelper.Clamp(timer - 6f, 0f, 1f);
                SpriteBatch.Draw(menu, new Vector2(-1280 + a * 1280, 0), new Rectangle(0, 0, menu.Width, 390), new Color(a, a, a, a), 0f, new Vector2(0, 0), 1f, SpriteEffects.None, 0.1f);
                SpriteBatch.Draw(menu, new Vector2(1280 - a * 1280, 390), new Rectangle(0, 390, menu.Width, 330), new Color(a, a, a, a), 0f, new Vector2(0, 0), 1f, SpriteEffects.None, 0.1f);
            }
            base.Render(offs);
        }
    }
}
