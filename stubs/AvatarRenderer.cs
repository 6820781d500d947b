// Stands in for the Xbox LIVE avatar renderer of Microsoft.Xna.Framework.GamerServices. There are
// no avatar models here, so it draws one solid box of an avatar's size (1.8 units tall, standing
// on y = 0 of World), lit by the given lights and tinted from the description, so that a
// screenshot shows where each avatar stands.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.GamerServices
{
    public class AvatarRenderer : IDisposable
    {
        const float Height = 1.8f;
        const float HalfWidth = 0.25f;
        const float HalfDepth = 0.15f;

        readonly Vector3 tint;
        BasicEffect effect;
        VertexPositionNormalTexture[] vertices;
        short[] indices;
        bool disposed;

        public AvatarRenderer(AvatarDescription description, bool useLoadingEffect)
        {
            // Three bytes of the description pick the box's colour, kept away from black.
            byte[] d = description != null ? description.Description : null;
            tint = d != null && d.Length >= 3
                ? new Vector3(0.3f + d[0] / 364f, 0.3f + d[1] / 364f, 0.3f + d[2] / 364f)
                : new Vector3(0.8f);
            World = View = Projection = Matrix.Identity;
            AmbientLightColor = new Vector3(0.4f);
            LightColor = Vector3.One;
            LightDirection = new Vector3(0, -1, -1);
        }

        public Matrix World { get; set; }
        public Matrix View { get; set; }
        public Matrix Projection { get; set; }
        public Vector3 AmbientLightColor { get; set; }
        public Vector3 LightColor { get; set; }
        public Vector3 LightDirection { get; set; }

        /// <summary>
        /// Always Ready: the box needs nothing loaded.
        /// </summary>
        public AvatarRendererState State
        {
            get { return AvatarRendererState.Ready; }
        }

        /// <summary>
        /// Draws the box at World; the bones and the expression do not change a box.
        /// </summary>
        public void Draw(IList<Matrix> bones, AvatarExpression expression)
        {
            if (disposed)
                throw new ObjectDisposedException("AvatarRenderer");
            GraphicsDevice device = GamerServicesComponent.CurrentGame.GraphicsDevice;
            if (effect == null)
                Build(device);

            effect.World = World;
            effect.View = View;
            effect.Projection = Projection;
            effect.AmbientLightColor = AmbientLightColor;
            effect.DiffuseColor = tint;
            effect.DirectionalLight0.DiffuseColor = LightColor;
            Vector3 dir = LightDirection;
            effect.DirectionalLight0.Direction = dir == Vector3.Zero ? Vector3.Down : Vector3.Normalize(dir);

            device.DepthStencilState = DepthStencilState.Default;
            device.RasterizerState = RasterizerState.CullNone;
            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                device.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, vertices, 0, vertices.Length, indices, 0, indices.Length / 3);
            }
        }

        void Build(GraphicsDevice device)
        {
            effect = new BasicEffect(device);
            effect.LightingEnabled = true;
            effect.DirectionalLight0.Enabled = true;
            effect.DirectionalLight0.SpecularColor = Vector3.Zero;

            // Six faces, four corners each, so every face has its own normal.
            Vector3[] normals = { Vector3.Right, Vector3.Left, Vector3.Up, Vector3.Down, Vector3.Backward, Vector3.Forward };
            Vector3 centre = new Vector3(0, Height / 2, 0);
            Vector3 half = new Vector3(HalfWidth, Height / 2, HalfDepth);
            vertices = new VertexPositionNormalTexture[24];
            indices = new short[36];
            for (int f = 0; f < 6; f++)
            {
                Vector3 n = normals[f];
                Vector3 side1 = new Vector3(n.Y, n.Z, n.X);
                Vector3 side2 = Vector3.Cross(n, side1);
                Vector3[] corners = { n - side1 - side2, n - side1 + side2, n + side1 + side2, n + side1 - side2 };
                for (int c = 0; c < 4; c++)
                    vertices[f * 4 + c] = new VertexPositionNormalTexture(centre + corners[c] * half, n, Vector2.Zero);
                short b = (short)(f * 4);
                short[] face = { b, (short)(b + 1), (short)(b + 2), b, (short)(b + 2), (short)(b + 3) };
                Array.Copy(face, 0, indices, f * 6, 6);
            }
        }

        public void Dispose()
        {
            if (effect != null)
                effect.Dispose();
            effect = null;
            vertices = null;
            indices = null;
            disposed = true;
        }
    }
}
