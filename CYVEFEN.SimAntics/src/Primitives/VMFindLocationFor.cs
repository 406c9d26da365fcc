/*
 * Tries tiles at growing distance from nearObj, on nearObj's level, and leaves obj at the first
 * tile where SetPosition reports success. It returns false when either entity is missing, nearObj
 * is out of the world, or no tile accepts obj.
 */
using CYVEFEN.LotView.Model;
using CYVEFEN.SimAntics.Model;

namespace CYVEFEN.SimAntics.Primitives
{
    /// <summary>
    /// Places an entity on the nearest free tile around another, searching outward ring by ring.
    /// </summary>
    public static class VMFindLocationFor
    {
        public static bool FindLocationFor(VMEntity obj, VMEntity nearObj, VMContext context, VMPlaceRequestFlags flags, bool any)
        {
            if (obj == null || nearObj == null || nearObj.Position == LotTilePos.OUT_OF_WORLD) return false;
            var arch = context.Architecture;
            int cx = nearObj.Position.TileX, cy = nearObj.Position.TileY;
            sbyte level = nearObj.Position.Level;
            int max = System.Math.Max(arch.Width, arch.Height);
            // Ring r holds the tiles whose larger offset on either axis is exactly r. The search
            // stops before r reaches the larger lot side.
            for (int r = 1; r < max; r++)
            {
                for (int dy = -r; dy <= r; dy++)
                {
                    for (int dx = -r; dx <= r; dx++)
                    {
                        // Skips inner tiles that smaller rings already tried; for r = 2 the 5 by 5
                        // square gives 16 tiles.
                        if (System.Math.Max(System.Math.Abs(dx), System.Math.Abs(dy)) != r) continue;
                        int x = cx + dx, y = cy + dy;
                        // Ring tiles that fall off the lot are skipped, so rings near an edge try
                        // fewer tiles.
                        if (x < 0 || y < 0 || x >= arch.Width || y >= arch.Height) continue;
                        var pos = LotTilePos.FromBigTile((short)x, (short)y, level);
                        if (obj.SetPosition(pos, obj.Direction, context, flags).Status == VMPlacementError.Success) return true;
                    }
                }
            }
            return false;
        }
    }
}
