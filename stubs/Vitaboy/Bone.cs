// Stands in for the 3D avatar renderer's bone (Vitaboy Bone), a host that is not rebuilt here: a joint of the plain
// figure that the stand-in draws, placed in the model's space.
using Microsoft.Xna.Framework;

namespace CYVEFEN.Vitaboy
{
    /// <summary>
    /// A joint of an avatar's skeleton.
    /// </summary>
    public class Bone
    {
        public string Name;
        public string ParentName;
        /// <summary>Where the joint is in the model's space (world units, feet at 0, facing +z).</summary>
        public Vector3 AbsolutePosition;
    }
}
