using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AvatarFighter;

namespace MyFightEngine
{
    /// <summary>
    /// A projectile thrown by a fighter. It flies at its velocity, hits the owner's opponent like
    /// an attack (and is blocked like one), cancels against the other side's projectiles by
    /// health, and explodes; FightEngine removes exploded ones with a FireballHit burst.
    /// </summary>
    public class Fireball
    {
        /// <summary>
        /// The atlas holds 4x4 cells of a quarter of its size each, played in a loop at 30 per second.
        /// </summary>
        const int ATLAS_CELLS = 4;

        public Avatar owner;
        public Vector2 Position;
        public Vector2 Velocity;
        public int direction;
        public Texture2D texture;
        public int health = 1;
        public int Damage = 10;
        public float timer;
        public float scale = 1;
        public bool explode;
        /// <summary>
        /// Bounced back by a projectile shield: it now belongs to the shield's fighter and flies
        /// on at its velocity until it hits or leaves the stage, whatever its own flight rules.
        /// </summary>
        public bool reflected;

        /// <summary>
        /// The box it hits with: 120x90 at scale 1, centred on Position.
        /// </summary>
        public virtual Rectangle HitArea
        {
            get
            {
                Rectangle r = RectangleFuncs.Scale(new Rectangle(-60, -45, 120, 90), scale);
                r.Offset((int)Position.X, (int)Position.Y);
                return r;
            }
        }

        public Fireball(Avatar a, Vector2 position, Vector2 velocity)
        {
            owner = a;
            Position = position;
            Velocity = velocity;
            direction = a.direction;
            texture = Game1.Instance.Content.Load<Texture2D>("gfx/fireball_atlas");
        }

        protected virtual void UpdateFrame(GameTime gameTime)
        {
            timer += (float)gameTime.ElapsedGameTime.TotalSeconds;
        }

        public virtual void Update(GameTime gameTime)
        {
            UpdateFrame(gameTime);
            Position += Velocity * (float)gameTime.ElapsedGameTime.TotalSeconds;

            if (explode)
                return;

            if (Position.X < FightEngine.MIN_X || Position.X > FightEngine.MAX_X)
            {
                explode = true;
                return;
            }

            // Two projectiles of opposite sides wear each other's health down; one left with
            // none explodes.
            foreach (Fireball f in FightEngine.Instance.fireballs)
            {
                if (f.owner != owner && !f.explode && f.HitArea.Intersects(HitArea))
                {
                    int h = health;
                    health -= f.health;
                    f.health -= h;
                    explode = health <= 0;
                    f.explode = f.health <= 0;
                    Sound.Play(Sounds.Explosion);
                    if (explode)
                        return;
                }
            }

            foreach (Avatar av in FightEngine.Instance.avatars)
            {
                if (av != owner && av.HitByProjectile(this))
                {
                    explode = true;
                    return;
                }
            }
        }

        public virtual void Render(Vector2 camera)
        {
            Rectangle r = new Rectangle(0, 0, texture.Width, texture.Height);
            float rotation = 0;
            if (texture == Game1.Instance.Content.Load<Texture2D>("gfx/fireball_atlas"))
            {
                int frame = (int)(timer * 30) % (ATLAS_CELLS * ATLAS_CELLS);
                r = new Rectangle(frame % ATLAS_CELLS * r.Width / ATLAS_CELLS, frame / ATLAS_CELLS * r.Height / ATLAS_CELLS, r.Width / ATLAS_CELLS, r.Height / ATLAS_CELLS);
            }
            else
            {
                // A single-sprite projectile (the alien ball) spins instead.
                rotation = timer * 10 * direction;
            }

            // The drawn sprite is 150 pixels across at scale 1; the camera's height counts half, as for the fighters.
            camera.Y = camera.Y / 2;
            Game1.Instance.SpriteBatch.Draw(texture, Position - camera + new Vector2(640, 450), r, Color.White, rotation,
                new Vector2(r.Width / 2f, r.Height / 2f), scale * 150f / r.Width,
                direction == -1 ? SpriteEffects.FlipHorizontally : SpriteEffects.None, 0.1f);
        }
    }
}
