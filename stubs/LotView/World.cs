// Stands in for the lot renderer's world (the lot's view), a host that is not rebuilt here: for now only its state,
// which the live settings' sun sweep and light dump read.
namespace CYVEFEN.LotView
{
    public class World
    {
        public WorldState State = new WorldState();

        // SKELETON
        public short GetObjectIDAtScreenPos(int x, int y, Microsoft.Xna.Framework.Graphics.GraphicsDevice gd) { return 0; }
        public Microsoft.Xna.Framework.Vector2 EstTileAtPosWithScroll(Microsoft.Xna.Framework.Vector2 pos, sbyte level = -1) { return pos; }
    }
}
