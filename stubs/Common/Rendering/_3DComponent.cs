// Stands in for the 3D renderer's drawable (_3DComponent), a host that is not rebuilt here: something a 3D scene
// draws with the scene's camera.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CYVEFEN.Common.Rendering.Framework
{
    /// <summary>
    /// A thing in a 3D scene, placed by its world matrix.
    /// </summary>
    public abstract class _3DComponent
    {
        public _3DAbstract Scene { get; set; }

        public abstract Matrix World { get; }

        public abstract void Draw(GraphicsDevice device);
    }
}
