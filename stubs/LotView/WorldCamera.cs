// Stands in for the lot renderer's 3D camera (WorldCamera), a host that is not rebuilt here: an orthographic camera
// looking down at 30 degrees from the lot's front corner (from +x, +z toward -x, -z), with CenterTile at the middle of
// the picture and as many pixels a world unit as the zoom gives. World units: 3 a tile, 8.85 a level, y up.
using System;
using CYVEFEN.Common.Rendering.Framework.Camera;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CYVEFEN.LotView.Utils
{
    /// <summary>
    /// The lot's camera: the tile it centres on (x, y, level) and its zoom.
    /// </summary>
    public class WorldCamera : ICamera
    {
        public WorldZoom Zoom = WorldZoom.Near;
        public Vector3 CenterTile;
        public Point ViewSize { get; set; }

        public WorldCamera(GraphicsDevice device)
        {
            ViewSize = new Point(device.Viewport.Width, device.Viewport.Height);
        }

        /// <summary>The world point the camera looks at.</summary>
        private Vector3 Target
        {
            get { return new Vector3(CenterTile.X * 3f, CenterTile.Z * 8.85f, CenterTile.Y * 3f); }
        }

        public Matrix View
        {
            get
            {
                float tilt = MathHelper.ToRadians(30f);
                var back = new Vector3((float)Math.Cos(tilt) * 0.7071f, (float)Math.Sin(tilt), (float)Math.Cos(tilt) * 0.7071f);
                return Matrix.CreateLookAt(Target + back * 500f, Target, Vector3.Up);
            }
        }

        public Matrix Projection
        {
            get
            {
                float perUnit = (int)Zoom * 20f;
                return Matrix.CreateOrthographic(ViewSize.X / perUnit, ViewSize.Y / perUnit, 1f, 1000f);
            }
        }
    }
}
