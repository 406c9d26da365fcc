using System;
using System.Collections.Generic;
using CYVEFEN.Files.Formats.IFF.Chunks;
using CYVEFEN.LotView.Model;
using CYVEFEN.SimAntics.Model;

namespace CYVEFEN.SimAntics.Engine
{
    /// <summary>
    /// Turns a routing slot into the free places around an object where a sim can stand.
    /// </summary>
    public class VMSlotParser
    {
        private SLOTItem Slot;

        public VMSlotParser(SLOTItem slot)
        {
            Slot = slot;
        }

        /// <summary>
        /// The slot's offset (turned with the object) as the place to stand, facing the object,
        /// when it is on the lot and no other object stands there.
        /// </summary>
        public List<VMFindLocationResult> FindAvaliableLocations(VMEntity obj, VMContext context, VMAvatar avatar)
        {
            var list = new List<VMFindLocationResult>();
            if (obj == null || obj.Position == LotTilePos.OUT_OF_WORLD) return list;
            double a = obj.RadianDirection;
            double ox = Slot?.Offset.X ?? 0, oy = Slot?.Offset.Y ?? 0;
            var pos = new LotTilePos((short)(obj.Position.x + Math.Round(ox * Math.Cos(a) - oy * Math.Sin(a))),
                (short)(obj.Position.y + Math.Round(ox * Math.Sin(a) + oy * Math.Cos(a))), obj.Position.Level);
            var arch = context.Architecture;
            if (pos.x < 0 || pos.y < 0 || pos.TileX >= arch.Width || pos.TileY >= arch.Height) return list;
            var here = context.ObjectQueries.GetObjectsAt(pos);
            if (here != null && here.Exists(o => o != obj && o != avatar && !(o is VMAvatar) && o.Container == null)) return list;
            list.Add(new VMFindLocationResult
            {
                Position = pos,
                RadianDirection = (float)Math.Atan2(obj.Position.x - pos.x, pos.y - obj.Position.y),
                Score = 0
            });
            return list;
        }
    }
}
