/*
 * Shows a loading image, then does its blocking preload in Update once a frame has been rendered,
 * so the image is already on screen while loading runs. After loading, the scene is replaced with
 * the menu background and the Intro clip is added on top of it.
 */
using AvatarFighter;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MovieClips
{
	public class Loading : MovieClip
    {
        private Texture2D texture;
        /// <summary>
        /// Set by Render; it keeps Update from loading before the loading image has been drawn
        /// once.
        /// </summary>
        private bool drew;

        public Loading()
            : base()
        {
            texture = Game1.Instance.Content.Load<Texture2D>("gfx/loading");
        }

        /// <summary>
        /// The loaded assets are discarded; the calls only fill the content manager's cache.
        /// InitAnims reads the animation file again even if it was already loaded.
        /// </summary>
        public static void Preload()
        {
            MyAnimation.InitAnims();
            Game1.Instance.Content.Load<CustomAvatarAnimation.CustomAvatarAnimationData>("anims/avatar");
            Game1.Instance.Content.Load<Texture2D>("gfx/fireball_atlas");
            Game1.Instance.Content.Load<Texture2D>("gfx/ninjaStar");
            Game1.Instance.Content.Load<Texture2D>("gfx/alienBall");
            Game1.Instance.Content.Load<Model>("anims/ko");
            Game1.Instance.Content.Load<Texture2D>("gfx/ko_flash");
            Game1.Instance.Content.Load<Texture2D>("gfx/ui_charSelect_trial");
            Game1.Instance.Content.Load<Texture2D>("gfx/ui_charSelect");
        }

        public override void Update(GameTime gameTime)
        {
            // An Update that comes before the first Render does nothing.
            if (!drew)
                return;
            //I know it's not a beautiful place for preloading, but meh... don't hate me
            Preload();
            
            // The scene's children are replaced first and Intro is added after, so Intro is added
            // after the background.
            Game1.Scene.replaceChildren(new Menus.MenuBG());
            Game1.Scene.addChild(new Intro());
            
            base.Update(gameTime);
        }

        public override void Render(Vector2 offs)
        {
            drew = true;

            SpriteBatch.Draw(Game1.pixel, new Rectangle(0, 0, 1280, 720), Color.Black);
            // The loading image is centred 140 px to the right of the screen's centre.
            SpriteBatch.Draw(texture, new Vector2(1280 / 2 + 140, 720 / 2), new Rectangle(0, 0, texture.Width, texture.Height), Color.White, 0f, new Vector2(texture.Width, texture.Height) / 2, 1f, SpriteEffects.None, 0.1f);

            base.Render(offs);
        }
    }
}
