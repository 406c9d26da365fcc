// Stands in for the 3D renderer's scene base (_3DAbstract), a host that is not rebuilt here: a scene holds a camera
// and the things it draws, in the order they were added.
using System.Collections.Generic;
using CYVEFEN.Common.Rendering.Framework.Camera;
using Microsoft.Xna.Framework.Graphics;

namespace CYVEFEN.Common.Rendering.Framework
{
    /// <summary>
    /// A 3D scene: a camera and the components drawn through it.
    /// </summary>
    public abstract class _3DAbstract
    {
        /// <summary>True while the graphics device is lost, so nothing should be drawn.</summary>
        public static bool IsInvalidated;

        public ICamera Camera;
        public string ID;
        protected List<_3DComponent> Components = new List<_3DComponent>();

        protected _3DAbstract(ICamera camera)
        {
            Camera = camera;
        }

        public void Add(_3DComponent item)
        {
            if (!Components.Contains(item)) Components.Add(item);
            item.Scene = this;
        }

        public void Remove(_3DComponent item)
        {
            Components.Remove(item);
        }

        public abstract void Draw(GraphicsDevice device);
    }
}
