// Stands in for the lot renderer's world state, a host that is not rebuilt here: the view's turn and story, and its
// light map batch (none until a renderer makes one).
using CYVEFEN.LotView.LMap;

namespace CYVEFEN.LotView
{
    public class WorldState
    {
        public LMapBatch Light;
        /// <summary>Quarter turns of the view (0-3).</summary>
        public int Rotation;
        /// <summary>The story shown (1 = ground).</summary>
        public sbyte Level = 1;

        // SKELETON
        public Microsoft.Xna.Framework.Ray CameraRayAtScreenPos(Microsoft.Xna.Framework.Vector2 pos, sbyte level) { return new Microsoft.Xna.Framework.Ray(); }
    }
}
