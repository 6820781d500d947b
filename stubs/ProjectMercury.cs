// Stands in for the ProjectMercury particle library: an effect loaded as content (plain public
// settings, so MonoGame's reflective reader loads it from XmlImporter output) that releases
// particles on Trigger, moves, fades and retires them in Update, and a SpriteBatch renderer that
// draws them through a transform with a soft round texture it makes itself.
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace ProjectMercury
{
    public class ParticleEffect
    {
        /// <summary>
        /// The most particles alive at once.
        /// </summary>
        public int Budget = 200;
        /// <summary>
        /// Particles released by one Trigger.
        /// </summary>
        public int Quantity = 10;
        /// <summary>
        /// Top release speed in pixels per second; each particle gets a random share of it.
        /// </summary>
        public float Speed = 100f;
        /// <summary>
        /// Seconds a particle lives; it fades out over that time.
        /// </summary>
        public float Life = 0.5f;
        /// <summary>
        /// Drawn size as a multiple of the texture's 16 pixels.
        /// </summary>
        public float Scale = 1f;
        public Vector3 Colour = Vector3.One;
        /// <summary>
        /// Pixels per second added to every particle's velocity each second.
        /// </summary>
        public Vector2 Gravity = Vector2.Zero;
        /// <summary>
        /// Optional texture asset; empty draws with the renderer's own texture.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public string TextureAsset = "";

        internal struct Particle
        {
            public Vector2 Position;
            public Vector2 Velocity;
            public float Age;
        }

        internal Particle[] particles = new Particle[0];
        internal int activeCount;
        internal Texture2D texture;
        static readonly Random random = new Random();

        /// <summary>
        /// Makes room for Budget particles and retires any alive.
        /// </summary>
        public void Initialise()
        {
            particles = new Particle[Budget];
            activeCount = 0;
        }

        public void LoadContent(ContentManager content)
        {
            texture = string.IsNullOrEmpty(TextureAsset) ? null : content.Load<Texture2D>(TextureAsset);
        }

        /// <summary>
        /// Releases Quantity particles at position in random directions, as far as the budget allows.
        /// </summary>
        public void Trigger(Vector2 position)
        {
            for (int i = 0; i < Quantity && activeCount < particles.Length; i++)
            {
                double angle = random.NextDouble() * MathHelper.TwoPi;
                float speed = Speed * (0.25f + 0.75f * (float)random.NextDouble());
                particles[activeCount].Position = position;
                particles[activeCount].Velocity = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle)) * speed;
                particles[activeCount].Age = 0f;
                activeCount++;
            }
        }

        /// <summary>
        /// Ages and moves every particle by seconds; those past Life are retired.
        /// </summary>
        public void Update(float seconds)
        {
            int i = 0;
            while (i < activeCount)
            {
                particles[i].Age += seconds;
                if (particles[i].Age >= Life)
                {
                    activeCount--;
                    particles[i] = particles[activeCount];
                    continue;
                }
                particles[i].Velocity += Gravity * seconds;
                particles[i].Position += particles[i].Velocity * seconds;
                i++;
            }
        }
    }
}

namespace ProjectMercury.Modifiers
{
    /// <summary>
    /// How far a particle has faded: opaque when released, clear at the end of its life.
    /// </summary>
    internal static class FadeModifier
    {
        public static float Alpha(float age, float life)
        {
            return MathHelper.Clamp(1f - age / life, 0f, 1f);
        }
    }
}

namespace ProjectMercury.Renderers
{
    public abstract class Renderer
    {
        public abstract void LoadContent(ContentManager content);

        public abstract void RenderEffect(ParticleEffect effect, ref Matrix transform);
    }

    public class SpriteBatchRenderer : Renderer
    {
        const int TextureSize = 16;

        public IGraphicsDeviceService GraphicsDeviceService { get; set; }

        SpriteBatch batch;
        Texture2D texture;

        /// <summary>
        /// Makes the batch and a white disc that fades towards its rim.
        /// </summary>
        public override void LoadContent(ContentManager content)
        {
            GraphicsDevice device = GraphicsDeviceService.GraphicsDevice;
            batch = new SpriteBatch(device);
            texture = new Texture2D(device, TextureSize, TextureSize);
            Color[] pixels = new Color[TextureSize * TextureSize];
            float r = TextureSize / 2f;
            for (int y = 0; y < TextureSize; y++)
            {
                for (int x = 0; x < TextureSize; x++)
                {
                    float d = new Vector2(x + 0.5f - r, y + 0.5f - r).Length() / r;
                    pixels[y * TextureSize + x] = Color.White * MathHelper.Clamp(1f - d, 0f, 1f);
                }
            }
            texture.SetData(pixels);
        }

        /// <summary>
        /// Draws the effect's particles through transform, each tinted and faded by its age.
        /// </summary>
        public override void RenderEffect(ParticleEffect effect, ref Matrix transform)
        {
            if (effect.activeCount == 0)
                return;
            Texture2D tex = effect.texture ?? texture;
            Vector2 origin = new Vector2(tex.Width / 2f, tex.Height / 2f);
            float scale = effect.Scale * TextureSize / tex.Width;
            batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null, transform);
            for (int i = 0; i < effect.activeCount; i++)
            {
                ParticleEffect.Particle p = effect.particles[i];
                float alpha = Modifiers.FadeModifier.Alpha(p.Age, effect.Life);
                batch.Draw(tex, p.Position, null, new Color(effect.Colour) * alpha, 0f, origin, scale, SpriteEffects.None, 0f);
            }
            batch.End();
        }
    }
}
