// Stands in for the 3D avatar renderer's avatar (Vitaboy SimAvatar), a host that is not rebuilt here: instead of
// skinned meshes it draws a plain figure on its skeleton's joints, a head in the skin colour with the head outfit's
// hair, and a body in the body outfit's top and bottom colours, shaded by a fixed light. Rotation 0 faces the lot
// camera (the model's +z turned toward +x, +z).
using System;
using System.Collections.Generic;
using CYVEFEN.Common.Rendering.Framework;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CYVEFEN.Vitaboy
{
    /// <summary>
    /// An avatar as the 3D renderer draws it: its outfits, skin tone, skeleton and placement.
    /// </summary>
    public class SimAvatar : _3DComponent
    {
        private static readonly Color Shoes = new Color(50, 44, 40);
        private static readonly Color Eyes = new Color(40, 30, 30);
        private static readonly Vector3 Light = Vector3.Normalize(new Vector3(0.4f, 0.6f, 0.7f));

        public AppearanceType Appearance;
        public Outfit Head;
        public Outfit Body;
        public Outfit Handgroup;
        public Vector3 Scale = Vector3.One;
        public float RotationX;
        public float RotationY;
        public Skeleton Skeleton = Skeleton.Adult();

        private List<VertexPositionColor> Vertices = new List<VertexPositionColor>();
        private List<short> Indices = new List<short>();
        private object[] BuiltFrom;
        private BasicEffect Effect;

        public SimAvatar()
        {
        }

        public SimAvatar(SimAvatar copyFrom)
        {
            Appearance = copyFrom.Appearance;
            Head = copyFrom.Head;
            Body = copyFrom.Body;
            Handgroup = copyFrom.Handgroup;
            Scale = copyFrom.Scale;
            RotationX = copyFrom.RotationX;
            RotationY = copyFrom.RotationY;
        }

        public override Matrix World
        {
            get { return Matrix.CreateScale(Scale) * Matrix.CreateRotationX(RotationX) * Matrix.CreateRotationY(RotationY + MathHelper.PiOver4); }
        }

        public override void Draw(GraphicsDevice device)
        {
            if (Scene == null) return;
            Build();
            if (Indices.Count == 0) return;
            if (Effect == null || Effect.GraphicsDevice != device) Effect = new BasicEffect(device) { VertexColorEnabled = true, LightingEnabled = false };
            Effect.World = World;
            Effect.View = Scene.Camera.View;
            Effect.Projection = Scene.Camera.Projection;
            foreach (var pass in Effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                device.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, Vertices.ToArray(), 0, Vertices.Count, Indices.ToArray(), 0, Indices.Count / 3);
            }
        }

        /// <summary>Builds the figure's mesh when the outfits or the skin changed since the last build.</summary>
        private void Build()
        {
            var from = new object[] { Head, Body, Handgroup, Appearance };
            if (BuiltFrom != null && Same(BuiltFrom, from)) return;
            BuiltFrom = from;
            Vertices.Clear();
            Indices.Clear();
            var skin = SkinColours.Of(Appearance);
            if (Body != null)
            {
                var hands = Handgroup != null ? Handgroup.Colour : Body.Colour;
                Blob(new Vector3(0f, 4.15f, 0f), new Vector3(0.55f, 0.78f, 0.3f), Body.Colour);
                Blob(new Vector3(0f, 3.2f, 0f), new Vector3(0.5f, 0.38f, 0.29f), Body.Colour2);
                Limb("NECK", 4.85f, "HEAD", 5.1f, 0.13f, skin);
                foreach (var side in new[] { "L", "R" })
                {
                    Limb(side + "_UPPERARM", side + "_FOREARM", 0.15f, hands);
                    Limb(side + "_FOREARM", side + "_HAND", 0.13f, hands);
                    var hand = Bone(side + "_HAND");
                    Blob(hand - new Vector3(0f, 0.15f, 0f), new Vector3(0.11f, 0.16f, 0.1f), skin);
                    Limb(side + "_THIGH", side + "_CALF", 0.22f, Body.Colour2);
                    Limb(side + "_CALF", side + "_FOOT", 0.17f, Body.Colour2);
                    var foot = Bone(side + "_FOOT");
                    Blob(new Vector3(foot.X, 0.1f, 0.1f), new Vector3(0.14f, 0.1f, 0.27f), Shoes);
                }
            }
            if (Head != null)
            {
                Blob(new Vector3(0f, 5.42f, 0.02f), new Vector3(0.34f, 0.42f, 0.38f), skin);
                Blob(new Vector3(0.12f, 5.48f, 0.345f), new Vector3(0.055f, 0.055f, 0.055f), Eyes);
                Blob(new Vector3(-0.12f, 5.48f, 0.345f), new Vector3(0.055f, 0.055f, 0.055f), Eyes);
                if (Head.Style != 2) Blob(new Vector3(0f, 5.56f, -0.04f), new Vector3(0.37f, 0.33f, 0.39f), Head.Colour);
                if (Head.Style == 1) Blob(new Vector3(0f, 5.05f, -0.18f), new Vector3(0.36f, 0.6f, 0.2f), Head.Colour);
            }
        }

        private static bool Same(object[] a, object[] b)
        {
            for (int i = 0; i < a.Length; i++)
                if (!Equals(a[i], b[i])) return false;
            return true;
        }

        private Vector3 Bone(string name)
        {
            return Skeleton.GetBone(name).AbsolutePosition;
        }

        /// <summary>A limb between two joints.</summary>
        private void Limb(string from, string to, float radius, Color colour)
        {
            Segment(Bone(from), Bone(to), radius, colour);
        }

        /// <summary>A limb from one joint's height to another's, on the first joint's line.</summary>
        private void Limb(string from, float fromY, string to, float toY, float radius, Color colour)
        {
            var a = Bone(from);
            var b = Bone(to);
            Segment(new Vector3(a.X, fromY, a.Z), new Vector3(b.X, toY, b.Z), radius, colour);
        }

        /// <summary>An ellipsoid stretched from a to b, as thick as the radius.</summary>
        private void Segment(Vector3 a, Vector3 b, float radius, Color colour)
        {
            var axis = b - a;
            float half = axis.Length() / 2f + radius * 0.5f;
            var y = Vector3.Normalize(axis);
            var x = Vector3.Normalize(Vector3.Cross(y, Math.Abs(y.Z) < 0.9f ? Vector3.UnitZ : Vector3.UnitX));
            var z = Vector3.Cross(x, y);
            var basis = new Matrix(x.X, x.Y, x.Z, 0f, y.X, y.Y, y.Z, 0f, z.X, z.Y, z.Z, 0f, 0f, 0f, 0f, 1f);
            Ellipsoid(new Vector3(radius, half, radius), basis, (a + b) / 2f, colour);
        }

        /// <summary>An upright ellipsoid.</summary>
        private void Blob(Vector3 centre, Vector3 radii, Color colour)
        {
            Ellipsoid(radii, Matrix.Identity, centre, colour);
        }

        private void Ellipsoid(Vector3 radii, Matrix basis, Vector3 centre, Color colour)
        {
            const int rings = 10, segments = 14;
            int first = Vertices.Count;
            for (int i = 0; i <= rings; i++)
            {
                float v = MathHelper.Pi * i / rings;
                for (int j = 0; j <= segments; j++)
                {
                    float u = MathHelper.TwoPi * j / segments;
                    var unit = new Vector3((float)(Math.Sin(v) * Math.Cos(u)), (float)Math.Cos(v), (float)(Math.Sin(v) * Math.Sin(u)));
                    var pos = Vector3.Transform(unit * radii, basis) + centre;
                    var normal = Vector3.Normalize(Vector3.TransformNormal(unit / radii, basis));
                    float shade = 0.55f + 0.45f * Math.Max(0f, Vector3.Dot(normal, Light));
                    Vertices.Add(new VertexPositionColor(pos, new Color(colour.ToVector3() * shade)));
                }
            }
            for (int i = 0; i < rings; i++)
            {
                for (int j = 0; j < segments; j++)
                {
                    int k = first + i * (segments + 1) + j;
                    Indices.Add((short)k);
                    Indices.Add((short)(k + segments + 1));
                    Indices.Add((short)(k + 1));
                    Indices.Add((short)(k + 1));
                    Indices.Add((short)(k + segments + 1));
                    Indices.Add((short)(k + segments + 2));
                }
            }
        }
    }
}
