using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CYVEFEN.Client.UI.Controls.Catalog;
using CYVEFEN.SimAntics;
using CYVEFEN.SimAntics.Model;

namespace CYVEFEN.Client.UI.Panels
{
    /// *What it does:* which objects on the lot count as hidden. The kinds (wall
    /// lamps, pictures, mirrors, other wall things, ceiling lights, other ceiling
    /// things) live in settings as a bit sum (PellenorHideKinds); only sold catalog
    /// items count. Marking one thing overrides the kind for that object type
    /// alone, kept as a comma-separated list in PellenorHideList (GUID hex +/-).
    public static class PellenorHide
    {
        /// <summary>
        /// Each kind is its own power of two, so any set of kinds fits in one sum.
        /// </summary>
        public const int WallLamps = 1;
        public const int WallPictures = 2;
        public const int Mirrors = 4;
        public const int WallOther = 8;
        public const int CeilingLights = 16;
        public const int CeilingOther = 32;
        /// <summary>
        /// Bits and Names pair up by index.
        /// </summary>
        public static readonly int[] Bits = { WallLamps, WallPictures, Mirrors, WallOther, CeilingLights, CeilingOther };
        public static readonly string[] Names = { "Wall lamps", "Pictures and wall decor", "Mirrors", "Other wall things", "Ceiling lights", "Other ceiling things" };

        /// *What it does:* the turned-on kinds, as the same bit sum.
        public static int Kinds
        {
            get
            {
                // An unreadable setting means 59 = 1+2+8+16+32, every kind except Mirrors.
                int v; return int.TryParse(GlobalSettings.Default.PellenorHideKinds, out v) ? v : 59;
            }
            set
            {
                GlobalSettings.Default.PellenorHideKinds = value.ToString();
                // A failed save is ignored. The new value still holds for this run.
                try { GlobalSettings.Default.Save(); } catch (Exception) { }
            }
        }

        /// *Why:* the list is parsed once and reused until the setting changes.
        static Dictionary<uint, bool> Parsed = new Dictionary<uint, bool>();
        /// <summary>
        /// This starts null, while the list read is never null, so the first read always parses.
        /// </summary>
        static string ParsedFrom;
        public static int Version;
        static Dictionary<uint, bool> Overrides
        {
            get
            {
                string list = GlobalSettings.Default.PellenorHideList ?? "";
                if (list == ParsedFrom) { return Parsed; }
                var d = new Dictionary<uint, bool>();
                foreach (var part in list.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var tok = part.Trim();
                    // Only tokens of 8 hex digits followed by + or - are kept, such as 1A2B3C4D+.
                    // Others are skipped, and a later duplicate wins.
                    if (tok.Length != 9 || (tok[8] != '+' && tok[8] != '-')) { continue; }
                    uint g;
                    if (uint.TryParse(tok.Substring(0, 8), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out g))
                    { d[g] = tok[8] == '+'; }
                }
                Parsed = d; ParsedFrom = list;
                return d;
            }
        }
        public static bool HasOverride(uint guid) { return Overrides.ContainsKey(guid); }

        /// <summary>
        /// Every tile of a multitile object maps to its base, so all tiles share one kind and one
        /// override.
        /// </summary>
        static VMEntity BaseOf(VMEntity e)
        {
            var g = e.MultitileGroup;
            return g != null && g.BaseObject != null ? g.BaseObject : e;
        }

        /// *What it does:* the definition GUID of the group's base object.
        public static uint GuidOf(VMEntity e)
        {
            var b = BaseOf(e);
            return (b.MasterDefinition ?? b.Object.OBJ).GUID;
        }
        public static CYVEFEN.Files.Formats.IFF.Chunks.OBJD DefOf(VMEntity e)
        {
            var b = BaseOf(e);
            return b.MasterDefinition ?? b.Object.OBJ;
        }

        static HashSet<uint> CatGuids = new HashSet<uint>();
        /// <summary>
        /// This starts far from the current tick so the first call gathers at once. Math.Abs keeps
        /// a tick-count wraparound from stalling it.
        /// </summary>
        static int CatTick = -100000;
        /// *What it does:* a sold catalog item placed on the lot, not held by an avatar.
        public static bool Candidate(VMEntity e)
        {
            return e is VMGameObject && !(e.Container is VMAvatar) && Sold(e);
        }
        static bool Sold(VMEntity e)
        {
            // the GUIDs the catalog sells, gathered at most once a second until found
            try
            {
                // Gathering is retried only while nothing has been found. Once filled, the set is
                // never refreshed.
                if (CatGuids.Count == 0 && Math.Abs(Environment.TickCount - CatTick) > 1000)
                {
                    CatTick = Environment.TickCount;
                    var cat = UICatalog.Catalog;
                    var set = new HashSet<uint>();
                    for (int i = 0; i < cat.Length; i++)
                    {
                        // Only catalog pages 0–9, 12–20 and 29 are read.
                        if (!((i >= 0 && i <= 9) || (i >= 12 && i <= 20) || i == 29) || cat[i] == null) { continue; }
                        foreach (var rec in cat[i])
                        {
                            // special entries count only when they place rows
                            if (rec.Special != null && rec.Special.Control != typeof(LotControls.UIPellenorRowPlacer)) { continue; }
                            set.Add(rec.Item.GUID);
                        }
                    }
                    CatGuids = set;
                }
                var b = BaseOf(e);
                // A match on the base's master GUID, the base's own GUID or the entity's own GUID
                // is enough.
                return (b.MasterDefinition != null && CatGuids.Contains(b.MasterDefinition.GUID))
                    || (b.Object?.OBJ != null && CatGuids.Contains(b.Object.OBJ.GUID))
                    || (e.Object?.OBJ != null && CatGuids.Contains(e.Object.OBJ.GUID));
            }
            catch (Exception) { return false; }
        }

        /// *What it does:* where the thing sits, from its object flags: 1 or 2 for the
        /// two kinds of wall placement, 3 for everything else.
        public static byte HowOf(VMEntity e)
        {
            if ((e.GetValue(VMStackObjectVariable.Flags) & 4) != 0)
            {
                if ((e.GetValue(VMStackObjectVariable.WallPlacementFlags) & 15) != 0) { return 1; }
                // Only objects with bit 4 of Flags can return 1 or 2.
                if ((e.GetValue((VMStackObjectVariable)63) & 4) != 0) { return 2; }
            }
            return 3;
        }
        /// *What it does:* the kind bit from the placement and the object data's
        /// function flags.
        public static int KindOf(VMEntity e)
        {
            byte how = HowOf(e);
            // 0 matches no kind bit, so these things are hidden only through an override.
            if (how == 3) { return 0; }
            var d = DefOf(e);
            if (how == 1)
            {
                // mirrors are told apart from other wall things only by their name
                var nm = d == null ? null : d.ChunkLabel;
                var nm2 = e.Object == null || e.Object.OBJ == null ? null : e.Object.OBJ.ChunkLabel;
                if ((nm != null && nm.IndexOf("mirror", StringComparison.OrdinalIgnoreCase) >= 0)
                  || (nm2 != null && nm2.IndexOf("mirror", StringComparison.OrdinalIgnoreCase) >= 0))
                { return Mirrors; }
                int ff = d == null ? 0 : d.FunctionFlags;
                // The lamp flag is tested first, so a thing with both flags counts as a lamp.
                if ((ff & 128) != 0) { return WallLamps; }
                if ((ff & 32) != 0) { return WallPictures; }
                return WallOther;
            }
            // Placement 2 is always a ceiling kind.
            int fn = d == null ? 0 : d.FunctionFlags;
            return (fn & 128) != 0 ? CeilingLights : CeilingOther;
        }
        static bool ByKind(VMEntity e)
        {
            int k = KindOf(e);
            return k != 0 && (Kinds & k) != 0;
        }
        /// *What it does:* whether the thing counts as hidden.
        public static bool Marked(VMEntity e)
        {
            if (!Candidate(e)) { return false; }
            bool o;
            // An override for the type wins over its kind's setting.
            return Overrides.TryGetValue(GuidOf(e), out o) ? o : ByKind(e);
        }
        /// *What it does:* sets the object's own mark, remembered per object type as
        /// the comma-separated list; a mark equal to its kind's is dropped.
        public static void SetMarked(VMEntity e, bool on)
        {
            if (!Candidate(e)) { return; }
            uint g = GuidOf(e);
            // Edits go to a copy so the cached dictionary is never changed. The new string is
            // parsed on the next read.
            var o = new Dictionary<uint, bool>(Overrides);
            // Only exceptions to the kind are stored. A dropped mark then follows any later change
            // to the kinds.
            if (on == ByKind(e)) { o.Remove(g); } else { o[g] = on; }
            var sb = new StringBuilder();
            foreach (var kv in o)
            {
                if (sb.Length > 0) { sb.Append(','); }
                // X8 writes exactly the 8 hex digits the parser requires.
                sb.Append(kv.Key.ToString("X8")).Append(kv.Value ? '+' : '-');
            }
            GlobalSettings.Default.PellenorHideList = sb.ToString();
            try { GlobalSettings.Default.Save(); } catch (Exception) { }
            Version++;
        }
        /// *What it does:* flips one kind, changes nothing else.
        public static void ToggleKind(int bit)
        {
            Kinds = Kinds ^ bit;
            Version++;
        }
        /// *What it does:* the kind's line in the menu.
        public static string KindName(int kind)
        {
            for (int i = 0; i < Bits.Length; i++) { if (Bits[i] == kind) { return Names[i]; } }
            // A bit that is not a single known kind gives an empty name.
            return "";
        }

        /// *What it does:* the thing's name for the list menu.
        public static string NameOf(VMEntity e)
        {
            try
            {
                var b = BaseOf(e);
                var d = b.MasterDefinition ?? b.Object.OBJ;
                var strs = b.Object.Resource.Get<CYVEFEN.Files.Formats.IFF.Chunks.CTSS>(d.CatalogStringsID);
                // The catalog name is string 0 of the catalog strings. The chunk label is the
                // fallback when that is missing.
                var nm = strs == null ? null : strs.GetString(0);
                return string.IsNullOrEmpty(nm) ? (d.ChunkLabel ?? "") : nm;
            }
            catch (Exception) { try { return e.Object.OBJ.ChunkLabel ?? ""; } catch (Exception) { return ""; } }
        }
    }
}
