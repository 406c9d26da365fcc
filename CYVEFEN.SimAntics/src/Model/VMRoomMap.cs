using System.Collections.Generic;
using System.Linq;
using CYVEFEN.SimAntics.Model.Routing;
using Microsoft.Xna.Framework;

namespace CYVEFEN.SimAntics.Model
{
    /// <summary>
    /// The rooms of one floor by tile. An entry holds room A in its low 16 bits and, for a tile a
    /// diagonal wall splits, room B in bits 16-30; PellenorQMap holds quarter cells for tiles
    /// shared by more rooms.
    /// </summary>
    public class VMRoomMap
    {
        public int Width, Height;
        public uint[] Map;
        public ushort[] PellenorQMap;

        public VMRoomMap(int width, int height)
        {
            Width = width;
            Height = height;
            Map = new uint[width * height];
        }

        public bool PellenorTileHas(int tx, int ty, ushort room)
        {
            if (tx < 0 || ty < 0 || tx >= Width || ty >= Height) return false;
            uint m = Map[ty * Width + tx];
            return (ushort)m == room || ((m >> 16) & 0x7FFF) == room;
        }

        /// <summary>
        /// A room's routing walls: every tile in and around its bounds that is not the room's
        /// becomes an obstacle (1/16-tile units).
        /// </summary>
        public List<VMObstacle> GenerateRoomObs(ushort room, sbyte level, Rectangle bounds, VMContext context)
        {
            var result = new List<VMObstacle>();
            for (int y = bounds.Y - 1; y <= bounds.Bottom; y++)
                for (int x = bounds.X - 1; x <= bounds.Right; x++)
                    if (!PellenorTileHas(x, y, room)) result.Add(new VMObstacle(x * 16, y * 16, x * 16 + 16, y * 16 + 16));
            return result;
        }

        /// <summary>Joins boxes that touch along a row into one.</summary>
        public void OptimizeObstacles(List<VMObstacle> obs)
        {
            var sorted = obs.OrderBy(o => o.y1).ThenBy(o => o.y2).ThenBy(o => o.x1).ToList();
            obs.Clear();
            foreach (var o in sorted)
            {
                var last = obs.Count > 0 ? obs[obs.Count - 1] : null;
                if (last != null && last.y1 == o.y1 && last.y2 == o.y2 && last.x2 >= o.x1) last.x2 = System.Math.Max(last.x2, o.x2);
                else obs.Add(new VMObstacle(o.x1, o.y1, o.x2, o.y2));
            }
        }
    }
}
