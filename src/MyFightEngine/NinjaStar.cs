/*
 * A projectile whose horizontal speed shrinks over its life until it stops at 0.7 s and explodes
 * at 0.8 s. When reflected, it skips this and moves only through Fireball's update. Frames come
 * from a two-column sprite sheet.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


using AvatarFighter;

namespace MyFightEngine
{
    public class NinjaStar : Fireball
    {
        Vector2 speed;
        float timeLife = 0;

        public override Rectangle HitArea
        {
            get
            {
                // A 114 by 86 box centred on the star, mirrored for leftward travel.
                Rectangle r = new Rectangle(-57, -43, 114, 86);
                if (direction == -1)
                    r = RectangleFuncs.FlipX(r);

                r.Offset((int)Position.X, (int)Position.Y);
                return r;
            }
        }

        public NinjaStar(Avatar a, Vector2 p, Vector2 v)
            : base(a, p, v)
        {
            texture = Game1.Instance.Content.Load<Texture2D>("gfx/ninjaStar");
            health = 1;
            speed = v;
            Damage = 5;
        }


        protected override void UpdateFrame(GameTime gameTime)
        {
            timer += (float)gameTime.ElapsedGameTime.TotalSeconds;
            // While flying, the timer loops between 0 and 0.1 s, cycling the first few animation
            // frames.
            if (!explode)
                if (timer > 0.1f)
                    timer = 0;
            if (explode && timer < 0.1f)
            {
                Velocity = Vector2.Zero;
                // Setting the timer to 90 lets this block run only once after explode.
                timer = 90;
            }
        }

        public override void Update(GameTime gameTime)
        {
            if (reflected)
            {

                base.Update(gameTime);

                return;
            }

            timeLife += (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (timeLife >= 0.8f)
                explode = true;

            // At 0.35 s the star moves at half its launch speed; from 0.7 s it stands still until
            // it explodes.
            Velocity.X = speed.X * Math.Max(1 - timeLife / .7f, 0);

            base.Update(gameTime);
        }


        public override void Render(Vector2 camera)
        {
            Color col = Color.White;

            scale = 0.9f;

            int frame = (int)((timer) / (1f / 30));
            // Two frames per row of 204 by 137: frame 2 is at (0, 137).
            Rectangle r = new Rectangle(frame % 2 * 204, frame / 2 * 137, 204, 137);

            // The vertical camera offset is applied at half strength.
            camera.Y = camera.Y / 2;



            Game1.Instance.SpriteBatch.Draw(texture, Position - camera + new Vector2(640, 450), r, col, 0, new Vector2(204 / 2f, 137 / 2f), scale, direction == -1 ? SpriteEffects.FlipHorizontally : SpriteEffects.None, 0.1f);
        }
    }
}
