/*
 * Sync rebuilds the visual plant pads from the lot's wall data. For each level and each of the two
 * plant styles, it gathers the quarter edges that carry that style and passes them to
 * PellenorPlantFence.QuarterLayout. Each resulting pad is keyed by a string of its style, level,
 * graphic, direction, position and cuts. Pads whose key is still wanted are kept, pads whose key
 * is no longer wanted are deleted, and new keys get a fresh group that is placed only visually.
 * Stale compares the current versions with those recorded by the last Sync, so callers can check
 * it before calling Sync.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using CYVEFEN.LotView.Components;
using CYVEFEN.LotView.Model;
using CYVEFEN.SimAntics;
using CYVEFEN.SimAntics.Entities;
using Microsoft.Xna.Framework;

namespace CYVEFEN.SimAntics.Model
{
    /// <summary>
    /// Procedural plant decor: plant pads are derived from the quarter edges that carry the plant
    /// styles (0xF1/0xF2) on each level, from the decor walls and the shown quarter walls.
    /// The layout comes from PellenorPlantFence; the pads are created out of world and only positioned
    /// visually. Owner-side only, never serialized; regenerated whenever the topology's
    /// PellenorQVersion or the fence parameter version changes.
    /// </summary>
    public class PellenorPlantDecor
    {
        /// <summary>
        /// Versions recorded by the last Sync that had an architecture; starting at -1 makes Stale
        /// report true before the first such Sync unless a current version is itself -1.
        /// </summary>
        private int SeenQV = -1;
        private int SeenPV = -1;
        /// <summary>
        /// Sync clears this flag; nothing in this class sets it.
        /// </summary>
        public bool Dirty;
        /// <summary>
        /// Because every key part is in the string, a pad whose position, graphic or cuts change is
        /// deleted and recreated rather than moved.
        /// </summary>
        private Dictionary<string, Entry> Entries = new Dictionary<string, Entry>();
        /// <summary>
        /// Compared by reference in Sync to detect that a different Blueprint instance is now in
        /// use.
        /// </summary>
        private object LastBlueprint;

        private class Entry
        {
            public VMMultitileGroup Group;
            public ushort Room;
            /// <summary>
            /// The cuts as first generated, reused when only the fence parameters change.
            /// </summary>
            public Vector4[] Cuts;
        }

        /// <summary>True when the topology or the fence parameters changed since the last sync.</summary>
        public bool Stale(VMArchitecture arch)
        {
            return arch != null && (arch.PellenorQVersion != SeenQV || PellenorPlantFence.ParamVersion != SeenPV);
        }

        private static string Key(ushort style, int level, PellenorPlantFence.PlantItem p)
        {
            // Invariant culture with round-trip "R" formatting keeps keys independent of locale
            // and distinct for distinct floats; style 0xF1 on level 2, graphic 3, at X 2.5, Y 4
            // with no cuts gives "241|2|3|d|2.5|4", where d is the direction's integer value.
            var inv = CultureInfo.InvariantCulture;
            var parts = new List<string> { style.ToString(inv), level.ToString(inv), p.Graphic.ToString(inv),
                ((int)p.Dir).ToString(inv),
                p.X.ToString("R", inv), p.Y.ToString("R", inv) };
            // Each cut adds one comma-joined part of four components, so changed cuts produce a
            // new key.
            if (p.Cuts != null)
                foreach (var c in p.Cuts)
                    parts.Add(c.X.ToString("R", inv) + "," + c.Y.ToString("R", inv) +
                        "," + c.Z.ToString("R", inv) + "," + c.W.ToString("R", inv));
            return string.Join("|", parts.ToArray());
        }

        private struct Want
        {
            public ushort Style;
            public int Level;
            public PellenorPlantFence.PlantItem Item;
        }

        /// <summary>Every quarter edge carrying `style` on `level`: the full-tile edges of the
        /// decor walls (Arch.PellenorDecorWalls) plus the set mask bits of the shown quarter walls.</summary>
        private static HashSet<long> QuarterEdges(VMArchitecture arch, ushort style, int level)
        {
            var set = new HashSet<long>();
            // Tile index i is row-major over the lot width: i maps to (i % w, i / w).
            int w = arch.Width;

            var plain = arch.PellenorDecorWalls;
            // Levels are 1-based while the arrays are 0-based; a missing array or level
            // contributes no edges.
            if (plain != null && level >= 1 && level <= plain.Length && plain[level - 1] != null)
            {
                var gp = plain[level - 1];
                for (int i = 0; i < gp.Length; i++)
                {
                    var t = gp[i];
                    if (t.Segments == 0) continue;
                    int tx = i % w, ty = i / w;
                    // A full-tile wall becomes four consecutive quarter edges, for example tile
                    // (2,5) TopRight gives direction 0 at x 8 to 11 and y 20; TopLeft runs the
                    // same way along y with direction 1.
                    if ((t.Segments & WallSegments.TopRight) != 0 && t.TopRightStyle == style)
                        for (int k = 0; k < 4; k++) set.Add(PellenorPlantFence.QK(0, 4 * tx + k, 4 * ty));
                    if ((t.Segments & WallSegments.TopLeft) != 0 && t.TopLeftStyle == style)
                        for (int k = 0; k < 4; k++) set.Add(PellenorPlantFence.QK(1, 4 * tx, 4 * ty + k));
                }
            }

            var qs = arch.PellenorShownQWalls;
            if (qs != null && level >= 1 && level <= qs.Length && qs[level - 1] != null)
            {
                var gq = qs[level - 1];
                for (int i = 0; i < gq.Length; i++)
                {
                    uint m = gq[i].Mask;
                    if (m == 0) continue;
                    int tx = i % w, ty = i / w;
                    // Each of the 32 mask bits is one quarter segment; EdgeStart maps it into the
                    // same key space as the decor walls, so edges present in both sources collapse
                    // in the set.
                    for (int b = 0; b < 32; b++)
                        if ((m & (1 << b)) != 0 && gq[i].StyleOf(b) == style)
                        {
                            int x4, y4, dir;
                            PellenorQuarterArch.EdgeStart(tx, ty, b, out x4, out y4, out dir);
                            set.Add(PellenorPlantFence.QK(dir, x4, y4));
                        }
                }
            }
            return set;
        }

        /// <summary>Reconcile the generated pads with the current topology.</summary>
        public void Sync(VM vm)
        {
            // The flag and the versions are updated even when Sync returns early below, so Stale
            // turns false although no pads were touched.
            Dirty = false;
            VMContext c = vm != null ? vm.Context : null;
            VMArchitecture arch = c != null ? c.Architecture : null;
            Blueprint bp = c != null ? c.Blueprint : null;
            // Read before SeenPV is overwritten; it is true whenever the parameters changed,
            // whether or not the topology changed too.
            bool paramsOnly = arch != null && SeenPV != PellenorPlantFence.ParamVersion;
            if (arch != null)
            {
                SeenQV = arch.PellenorQVersion;
                SeenPV = PellenorPlantFence.ParamVersion;
            }
            if (arch == null || bp == null || vm.TS1 || !VM.UseWorld) return;
            // Entries are dropped without deleting their groups, so every wanted pad is created
            // anew on this Blueprint.
            if (LastBlueprint != null && !object.ReferenceEquals(LastBlueprint, bp))
                Entries.Clear(); // fresh Blueprint: the cached components are stale
            LastBlueprint = bp;

            var want = new Dictionary<string, Want>();
            // Loops to the longer of the two arrays; QuarterEdges skips levels the shorter one
            // lacks.
            int decorLevels = Math.Max(arch.PellenorDecorWalls != null ? arch.PellenorDecorWalls.Length : 0,
                                       arch.PellenorShownQWalls != null ? arch.PellenorShownQWalls.Length : 0);
            for (int lv = 1; lv <= decorLevels; lv++)
                foreach (ushort st in new ushort[] { 0xF1, 0xF2 })
                {
                    var edges = QuarterEdges(arch, st, lv);
                    if (edges.Count == 0) continue;
                    foreach (var item in PellenorPlantFence.QuarterLayout(edges))
                    {
                        var k = Key(st, lv, item);
                        want[k] = new Want { Style = st, Level = lv, Item = item };
                    }
                }

            var stale = new List<string>();
            // Keys are collected first because the dictionary cannot be modified while it is
            // enumerated.
            foreach (var kv in Entries) if (!want.ContainsKey(kv.Key)) stale.Add(kv.Key);
            foreach (var k in stale)
            {
                // Deletion errors are ignored; the entry is removed either way.
                try { Entries[k].Group?.Delete(c); } catch (Exception) { }
                Entries.Remove(k);
            }

            foreach (var kv in want)
            {
                var address = kv.Value;
                var item = address.Item;
                Entry e;
                bool create = !Entries.TryGetValue(kv.Key, out e);
                if (create)
                {
                    VMMultitileGroup g = null;
                    try { g = c.CreateObjectInstance(PellenorPlantFence.GuidOf(address.Style), LotTilePos.OUT_OF_WORLD, item.Dir, true); }
                    catch (Exception) { }
                    // A failed creation leaves no entry, so the pad is tried again on the next
                    // Sync.
                    if (g == null) continue;
                    e = new Entry { Group = g, Cuts = item.Cuts };
                    Entries[kv.Key] = e;
                    foreach (var member in e.Group.Objects)
                    {
                        member.SetValue(VMStackObjectVariable.Graphic, item.Graphic);
                        if (member is VMGameObject) ((VMGameObject)member).RefreshGraphic();
                    }
                    SetCrop(e.Group, item.Cuts);                    
                }
                // The fence parameters changed but the pad is kept: just re-crop in place.
                if (!create && paramsOnly) SetCrop(e.Group, e.Cuts);
                ushort roomID = 0;
                // Pad coordinates are scaled by 16 into LotTilePos units, so X 2.5 becomes 40; a
                // lookup error or room 0 ends as room 65535.
                try { roomID = c.GetRoomAt(new LotTilePos((short)Math.Round(item.X * 16f), (short)Math.Round(item.Y * 16f), (sbyte)address.Level)); }
                catch (Exception) { }
                if (roomID == 0) roomID = 65535;                
                if (create)
                {
                    foreach (var o in e.Group.Objects)
                    {
                        var wui = o.WorldUI as ObjectComponent;
                        if (wui != null) wui.Room = roomID;
                    }
                    e.Room = roomID;
                    // Each level is raised 2.95 units above the one below, so level 3 sits at
                    // height 5.9.
                    e.Group.SetVisualPosition(new Vector3(item.X, item.Y, (address.Level - 1) * 2.95f), item.Dir, c);
                    foreach (var o in e.Group.Objects)
                    {
                        var wui = o.WorldUI as ObjectComponent;
                        // Registered after the room and position are set so the Blueprint redraws
                        // the new state.
                        if (wui != null) bp.Changes.RegisterObjectChange(wui);
                    }
                }
                // Kept pads are re-registered only when their room changed.
                if (!create && e.Room != roomID)
                {
                    foreach (var o in e.Group.Objects)
                    {
                        var wui = o.WorldUI as ObjectComponent;
                        if (wui != null) { wui.Room = roomID; bp.Changes.RegisterObjectChange(wui); }
                    }
                    e.Room = roomID;
                }
            }
        }

        /// <summary>
        /// Looked up once by reflection; when ObjectComponent has no such property, SetCrop does
        /// nothing.
        /// </summary>
        private static readonly PropertyInfo CropProp = typeof(ObjectComponent).GetProperty("PellenorCrop");

        private static void SetCrop(VMMultitileGroup g, Vector4[] cuts)
        {
            if (CropProp == null) return;
            foreach (var o in g.Objects)
            {
                var wui = o.WorldUI as ObjectComponent;
                // A null or empty cut array clears the crop by setting null.
                if (wui != null) CropProp.SetValue(wui, cuts != null && cuts.Length > 0 ? cuts : null, null);
            }
        }
    }
}
