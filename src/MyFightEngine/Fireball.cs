using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AvatarFighter;

namespace MyFightEngine
{
    /// <summary>
    /// A projectile thrown by a fighter.
    /// </summary>
    public class Fireball
    {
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
        public bool marioed;

        public virtual Rectangle HitArea
        {
            get { return Rectangle.Empty; }
        }

        public Fireball(Avatar a, Vector2 position, Vector2 velocity)
        {
            owner = a;
            Position = position;
            Velocity = velocity;
            direction = a.direction;
        }

        protected virtual void UpdateFrame(GameTime gameTime)
        {
        }

        public virtual void Update(GameTime gameTime)
        {
            UpdateFrame(gameTime);
            Position += Velocity * (float)gameTime.ElapsedGameTime.TotalSeconds;
        }

        public virtual void Render(Vector2 camera)
        {
        }
    }
}
