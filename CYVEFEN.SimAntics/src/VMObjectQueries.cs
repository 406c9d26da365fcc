/*
 * Keeps a per-tile index of entities under a packed tile and level key, fed through Move by
 * VMEntity's Position setter and Attach; GUID and avatar queries scan VM.Entities instead on each
 * call.
 */
using System.Collections.Generic;
using System.Linq;
using CYVEFEN.LotView.Model;

namespace CYVEFEN.SimAntics
{
    /// <summary>
    /// Finds entities on the lot by tile, by GUID, and lists the avatars.
    /// </summary>
    public class VMObjectQueries
    {
        private VMContext Context;
        private Dictionary<int, List<VMEntity>> ByTile = new Dictionary<int, List<VMEntity>>();

        public VMObjectQueries(VMContext context)
        {
            Context = context;
        }

        private static int Key(LotTilePos p)
        {
            // Packs 12 bits of X, 12 of Y and 8 of level: tile (3,5) on level 1 gives 3 + 5·4096 +
            // 16777216 = 16797699. Higher bits are dropped, so tile 4096 shares a key with tile 0.
            return (p.TileX & 0xFFF) | ((p.TileY & 0xFFF) << 12) | ((p.Level & 0xFF) << 24);
        }

        public void Move(VMEntity e, LotTilePos from, LotTilePos to)
        {
            List<VMEntity> list;
            if (from != LotTilePos.OUT_OF_WORLD && ByTile.TryGetValue(Key(from), out list)) list.Remove(e);
            // A dead entity is taken off its old tile but never added to a new one.
            if (to == LotTilePos.OUT_OF_WORLD || e.Dead) return;
            if (!ByTile.TryGetValue(Key(to), out list)) { list = new List<VMEntity>(); ByTile[Key(to)] = list; }
            // Emptied lists stay in the dictionary; GetObjectsAt treats them as no entities.
            if (!list.Contains(e)) list.Add(e);
        }

        /// <summary>The entities on a tile, or null when there are none.</summary>
        public List<VMEntity> GetObjectsAt(LotTilePos pos)
        {
            List<VMEntity> list;
            // Returns the stored list itself, so changing it changes the index.
            if (pos == LotTilePos.OUT_OF_WORLD || !ByTile.TryGetValue(Key(pos), out list) || list.Count == 0) return null;
            return list;
        }

        public List<VMEntity> GetObjectsByGUID(uint guid)
        {
            return Context.VM.Entities.Where(e => e.Object?.OBJ != null && e.Object.OBJ.GUID == guid).ToList();
        }

        public IEnumerable<VMAvatar> Avatars
        {
            // A list built on each call, so later changes to the entity list don't show in it.
            get { return Context.VM.Entities.OfType<VMAvatar>().ToList(); }
        }
    }
}
