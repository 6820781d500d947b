/*
 * Wraps a shader Effect so its world, view, projection, texture and shadow-texture parameters can
 * be read and set through typed properties, and exposes the matrices through IEffectMatrices. The
 * constructor looks up each parameter once by name and caches the handle. Each property then reads
 * or writes its cached handle directly. BaseEffect keeps the wrapped Effect for use when drawing.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace AvatarShadows
{
    public class GroundEffect : IEffectMatrices 
    {
        EffectParameter world;
        EffectParameter view;
        EffectParameter projection;
        EffectParameter texture;
        EffectParameter shadow;

        public Effect BaseEffect { get; private set; }

        public Matrix World
        {
            get { return world.GetValueMatrix(); }
            set { world.SetValue(value); }
        }

        public Matrix View
        {
            get { return view.GetValueMatrix(); }
            set { view.SetValue(value); }
        }

        public Matrix Projection
        {
            get { return projection.GetValueMatrix(); }
            set { projection.SetValue(value); }
        }

        public Texture2D Texture
        {
            get { return texture.GetValueTexture2D(); }
            set { texture.SetValue(value); }
        }
        public Texture2D Shadow
        {
            get { return shadow.GetValueTexture2D(); }
            set { shadow.SetValue(value); }
        }

        /// <summary>
        /// The lookups match by exact name, so the shader must declare parameters named World,
        /// View, Projection, Texture and ShadowTexture.
        /// </summary>
        public GroundEffect(Effect effect)
        {
            this.BaseEffect = effect;
            world = effect.Parameters["World"];
            view = effect.Parameters["View"];
            projection=effect.Parameters["Projection"];
            texture=effect.Parameters["Texture"];
            // The Shadow property is backed by the shader parameter named ShadowTexture, not one
            // named Shadow.
            shadow = effect.Parameters["ShadowTexture"];
        }
    }
}
