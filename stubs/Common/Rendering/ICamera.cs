// Stands in for the 3D renderer's camera contract (ICamera), a host that is not rebuilt here: a camera gives the view
// and projection of the picture it takes, and learns the size of that picture from the scene that draws through it.
using Microsoft.Xna.Framework;

namespace CYVEFEN.Common.Rendering.Framework.Camera
{
    /// <summary>
    /// A camera of the 3D renderer.
    /// </summary>
    public interface ICamera
    {
        Matrix View { get; }
        Matrix Projection { get; }
        /// <summary>The size in pixels of the picture the camera takes.</summary>
        Point ViewSize { get; set; }
    }
}
