// Stands in for the lot renderer's entity drawer (WorldEntities), a host that is not rebuilt here: its switches are
// plain fields that a real renderer would read.
using Microsoft.Xna.Framework;

namespace CYVEFEN.LotView
{
    public class WorldEntities
    {
        public static float PellenorDynBias;
        public static Vector2 PellenorDynPx = new Vector2(-0.5f, 0f);
    }
}
