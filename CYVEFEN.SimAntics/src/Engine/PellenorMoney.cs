/*
 * Maps a few craft objects to their make and sell routines and answers engine questions about
 * them. Allowed decides who may start or sell a piece, Started records the maker, and Payee scales
 * a sale by progress and sends the money to the maker. State lives in object attributes, and Parts
 * spreads every write across all tiles of a multitile object. OnCut saves the animation and frame
 * when a make is cut short; Resume hands that frame back once on the next matching animation.
 * StoppedInMove and PlantWaterCut report and clear interrupted moves. Allowed, Started, Payee,
 * OnCut and Resume do nothing unless On reports the feature enabled.
 */
using System;
using System.Collections.Generic;
using CYVEFEN.Files.Formats.IFF.Chunks;
using CYVEFEN.HIT;
using CYVEFEN.SimAntics.Engine.Scopes;
using CYVEFEN.SimAntics.Model;
using CYVEFEN.SimAntics.Model.TSOPlatform;
using CYVEFEN.SimAntics.Primitives;
using CYVEFEN.Vitaboy;

namespace CYVEFEN.SimAntics.Engine
{
    public static class PellenorMoney
    {
        /// <summary>
        /// One craft: Make and Sell hold routine IDs, matched against the running action routine
        /// and against tree table action functions. Prog is the attribute index that holds
        /// progress, and Fin is the progress at which the work counts as finished.
        /// </summary>
        public class Kind
        {
            public string Name;
            public ushort[] Make;
            public ushort[] Sell;
            public int Prog;
            public int Fin;
            /// <summary>
            /// Unfinished lets an owner sell a half-done piece whose maker is gone; Resume lets
            /// OnCut save a cut make animation for a later restart.
            /// </summary>
            public bool Unfinished = true;
            public bool Resume = true;
        }
        /// <summary>
        /// Keyed by object GUID; Of also tries the master definition and the acts-as GUID of each.
        /// </summary>
        public static readonly Dictionary<uint, Kind> Kinds = new Dictionary<uint, Kind>
        {
            { 0x9FB223CE, new Kind { Name = "easel",          Make = new ushort[]{ 4097 }, Sell = new ushort[]{ 4100 }, Prog = 0, Fin = 10 } },
            { 0xF77D1200, new Kind { Name = "typewriter",     Make = new ushort[]{ 4105 }, Sell = new ushort[]{ 4111 }, Prog = 0, Fin = 260 } },
            { 0xB65D7564, new Kind { Name = "telemarketing",  Make = new ushort[]{ 4105 }, Sell = new ushort[]{ 4111 }, Prog = 0, Fin = 10 } },
            { 0x2355AF84, new Kind { Name = "pinata",         Make = new ushort[]{ 4112 }, Sell = new ushort[]{ 4110 }, Prog = 0, Fin = 6 } },
            { 0x4DDF498C, new Kind { Name = "gnome",          Make = new ushort[]{ 4112 }, Sell = new ushort[]{ 4110 }, Prog = 0, Fin = 290 } },
            { 0xAD0B9DD6, new Kind { Name = "canning",        Make = new ushort[]{ 4106, 4190 }, Sell = new ushort[]{ 4121 }, Prog = 7, Fin = 6, Resume = false } },
            { 0xF662FBB4, new Kind { Name = "chemistry",      Make = new ushort[]{ 4112 }, Sell = new ushort[]{ 4195 }, Prog = 8, Fin = 100, Unfinished = false } }
        };
        /// <summary>
        /// Attribute indices: the maker's persist ID split into low and high 16 bits, the hash of a
        /// cut animation, and the frame it stopped on.
        /// </summary>
        public const int MAKER_LO = 60, MAKER_HI = 61, MOVE = 62, FRAME = 63;
        public const short WATER_CUT = 32756;
        /// <summary>
        /// VEG is the attribute holding the preserve mark, clamped to 0..VegCount; VegBonus is used
        /// both as a tuning index and as the base bonus passed to PreserveBonus.
        /// </summary>
        public const int VEG = 59, VegBonus = 20, VegCount = 4;
        /// <summary>
        /// Resource name prefixes that IsPlant matches after lowercasing.
        /// </summary>
        private static readonly string[] Plants = new[] { "plants", "officeplant", "plantflowersurn", "plantmoroccan", "plantpottedalien", "flowerscoped", "flowersoutdoor", "flowersunleashed", "planttrellisvine" };
        /// <summary>
        /// Returns true during a tracked craft action when the routine's chunk label mentions
        /// Celebrate Payout, or when misc animation 337 plays during one of the kind's sell
        /// routines. Tuning entry VegBonus at or below zero turns this off, and a missing tuning
        /// counts as on.
        /// </summary>
        public static bool NoCheer(VMStackFrame context, ushort animId, VMAnimationScope source)
        {
            if (!context.ActionTree || context.Thread == null || context.Thread.IsCheck) { return false; }
            VMQueuedAction act = context.Thread.ActiveAction; if (act == null || act.ActionRoutine == null) { return false; }
            var kind = Of(act.Callee); if (kind == null) { return false; }
            if ((context.VM.Tuning?.GetTuning("pellenor", 0, VegBonus) ?? 1f) <= 0f) { return false; }
            if (((act.ActionRoutine.Chunk?.ChunkLabel) ?? "").IndexOf("Celebrate Payout", StringComparison.OrdinalIgnoreCase) >= 0) { return true; }
            return source == VMAnimationScope.Misc && animId == 337 && Array.IndexOf(kind.Sell, act.ActionRoutine.ID) >= 0;
        }
        /// <summary>
        /// A missing VM gives false, but a missing tuning table or entry counts as 1, so the
        /// feature is on by default.
        /// </summary>
        public static bool On(VM vm) { return vm != null && (vm.Tuning?.GetTuning("pellenor", 0, 19) ?? 1f) > 0f; }
        /// <summary>
        /// Lookup order is the object's GUID, its master definition's GUID, then the acts-as GUID
        /// of each; avatars and objects without a definition never match.
        /// </summary>
        public static Kind Of(VMEntity obj)
        {
            if (obj == null || obj.Object == null || obj is VMAvatar) { return null; }
            if (Kinds.TryGetValue(obj.Object.OBJ.GUID, out var kind)) { return kind; }
            if (obj.MasterDefinition != null && Kinds.TryGetValue(obj.MasterDefinition.GUID, out kind)) { return kind; }
            if (Kinds.TryGetValue(VMEntity.PellenorActsAs(obj.Object.OBJ), out kind)) { return kind; }
            if (obj.MasterDefinition != null && Kinds.TryGetValue(VMEntity.PellenorActsAs(obj.MasterDefinition), out kind)) { return kind; }
            return null;
        }
        /// <summary>
        /// All tiles of a multitile object, or just the object itself; setters write to every part
        /// so reads from any tile agree.
        /// </summary>
        public static IEnumerable<VMEntity> Parts(VMEntity o) { return (o.MultitileGroup != null && o.MultitileGroup.Objects.Count > 0) ? o.MultitileGroup.Objects : (IEnumerable<VMEntity>)(new[] { o }); }
        /// <summary>
        /// First tile whose tree table offers one of the kind's make routines, falling back to the
        /// object passed in.
        /// </summary>
        public static VMEntity WorkPart(VMEntity o, Kind k)
        {
            foreach (var p in Parts(o)) { var t = p.TreeTable; if (t != null && Array.Exists(t.Interactions, i => Array.IndexOf(k.Make, i.ActionFunction) >= 0)) { return p; } }
            return o;
        }
        /// <summary>
        /// Takes the highest progress among all make tiles, so tiles at 3 and 7 give 7.
        /// </summary>
        public static int Progress(VMEntity o, Kind k) //on the tile that actually makes it, else the object's own
        {
            int p = 0; bool found = false;
            foreach (var q in Parts(o))
            {
                var t = q.TreeTable;
                if (t != null && Array.Exists(t.Interactions, i => Array.IndexOf(k.Make, i.ActionFunction) >= 0)) { found = true; p = Math.Max(p, (int)q.GetAttribute(k.Prog)); }
            }
            return found ? p : (int)o.GetAttribute(k.Prog);
        }
        /// <summary>
        /// Casting through ushort stops a negative short from sign-extending: low -1 and high 2
        /// give 0x0002FFFF.
        /// </summary>
        public static uint Maker(VMEntity o) { return (uint)(ushort)o.GetAttribute(MAKER_LO) | ((uint)(ushort)o.GetAttribute(MAKER_HI) << 16); }
        public static bool Veg(VMEntity o) { foreach (var p in Parts(o)) if (p.GetAttribute(VEG) > 0) return true; return false; }
        public static void SetVeg(VMEntity o, bool on) { SetVeg(o, on ? 1 : 0); }
        /// <summary>
        /// The mark is clamped to 0..VegCount, so 7 stores 4 and -2 stores 0.
        /// </summary>
        public static void SetVeg(VMEntity o, int mark) { foreach (var p in Parts(o)) p.SetAttribute(VEG, (short)Math.Max(0, Math.Min(VegCount, mark))); }
        /// <summary>
        /// Highest mark on any tile; Veg is true when this is above zero.
        /// </summary>
        public static int VegMark(VMEntity o) { int m = 0; foreach (var p in Parts(o)) m = Math.Max(m, (int)p.GetAttribute(VEG)); return m; }
        public static void SetMaker(VMEntity o, uint id) { foreach (var p in Parts(o)) { p.SetAttribute(MAKER_LO, (short)(id & 0xFFFF)); p.SetAttribute(MAKER_HI, (short)(id >> 16)); } }
        private static void SetMove(VMEntity o, short move, short frame) { foreach (var p in Parts(o)) { p.SetAttribute(MOVE, move); p.SetAttribute(FRAME, frame); } }
        private static bool IsMake(Kind k, VMQueuedAction a) { return a != null && a.ActionRoutine != null && Array.IndexOf(k.Make, a.ActionRoutine.ID) >= 0; }
        private static bool IsSell(Kind k, VMQueuedAction a) { return a != null && a.ActionRoutine != null && Array.IndexOf(k.Sell, a.ActionRoutine.ID) >= 0; }
        /// <summary>
        /// Decides whether the caller may run the action; anything that is not a tracked make or
        /// sell, and any exception, is allowed.
        /// </summary>
        public static bool Allowed(VM vm, VMAvatar caller, VMQueuedAction action, VMTSOAvatarPermissions perm, bool objectOwner)
        {
            try
            {
                if (!On(vm) || caller == null || caller.IsPet || action == null) { return true; }
                VMEntity o = action.Callee; Kind k = Of(o); if (k == null) { return true; }
                int p = Progress(o, k); uint m = Maker(o); uint me = caller.PersistID;
                // Underway means started but below Fin, for example 5 of Fin 10; owner means a
                // permission level of 1 or more, or ownership of the object.
                bool underway = p > 0 && p < k.Fin; bool owner = (byte)perm >= 1 || objectOwner;
                // A make is refused only while someone else's piece is underway.
                if (IsMake(k, action)) { return !underway || m == 0 || m == me; }
                if (IsSell(k, action))
                {
                    // Nothing made yet, so nothing to sell.
                    if (p <= 0) { return false; }
                    // A finished piece can be sold by its maker, by anyone if no maker is
                    // recorded, or by an owner.
                    if (!underway) { return (m == 0 || m == me) || owner; }
                    // A half-done piece can be sold only for kinds that allow it, by an owner who
                    // is not the maker, and only when the maker is unrecorded or not present in
                    // this VM.
                    return k.Unfinished && owner && m != me && (m == 0 || vm.GetAvatarByPersist(m) == null);
                }
            }
            catch (Exception) { }
            return true;
        }
        /// <summary>
        /// Records the avatar as maker when a make starts on fresh work or on work with no maker;
        /// pets, avatars with persist ID 0 and non-make actions are ignored.
        /// </summary>
        public static void Started(VMEntity who, VMQueuedAction action, VM vm)
        {
            try
            {
                var av = who as VMAvatar; if (!On(vm) || av == null || av.IsPet || av.PersistID == 0 || action == null) { return; }
                Kind k = Of(action.Callee); if (k == null || !IsMake(k, action)) { return; }
                VMEntity o = action.Callee;
                // The previous maker is read before it is overwritten, so the easel handler
                // receives both the old and the new maker.
                if (Progress(o, k) <= 0 || Maker(o) == 0) { uint f = Maker(o); SetMaker(o, av.PersistID); if (k.Name == "easel") { PellenorArt.Started(vm, o, av, f); } }
                // Fresh work drops any saved move, so Resume cannot restart an old animation.
                if (Progress(o, k) <= 0) { SetMove(o, 0, 0); }
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Adjusts a sell payout in place: adds the preserve bonus, scales by progress, and
        /// redirects the money to the maker.
        /// </summary>
        public static void Payee(VMStackFrame context, ref uint target, ref int amount)
        {
            try
            {
                if (!On(context.VM) || !context.ActionTree || context.Thread == null || context.Thread.IsCheck) { return; }
                VMQueuedAction act = context.Thread.ActiveAction; VMEntity o = act != null ? act.Callee : null;
                Kind k = Of(o); if (k == null || !IsSell(k, act)) { return; }
                int p = Progress(o, k);
                // The bonus is added before scaling, so a partial piece gets only part of it; the
                // mark is cleared so the bonus pays once.
                if (Veg(o)) { amount += PellenorFarm.PreserveBonus(context.VM, VegBonus, VegMark(o)); SetVeg(o, false); }
                // Partial work pays its share: 100 at progress 3 of Fin 10 pays 30, and the long
                // product keeps large amounts from overflowing int.
                if (p > 0 && p < k.Fin) { amount = (int)((long)amount * p / k.Fin); }
                uint m = Maker(o);
                // Payment goes to the recorded maker when someone else sells; otherwise the target
                // is left unchanged.
                if (m != 0 && m != context.Caller.PersistID) { target = m; }
            }
            catch (Exception) { }
        }
        private static short Hash(CYVEFEN.Vitaboy.Animation anim) //animation identity is its name
        {
            string n = ((anim != null ? anim.Name : null) ?? "").ToLowerInvariant();
            if (n.EndsWith(".anim")) { n = n.Substring(0, n.Length - 5); }
            // Folds the lowercased name, without .anim, into 15 bits; + binds tighter than &, so
            // each step is (h*31+c) masked with 0x7FFF.
            int h = 17; foreach (char c in n) { h = h * 31 + c & 0x7FFF; }
            // Zero is mapped to 1 because a MOVE of 0 means nothing is saved.
            return (short)(h == 0 ? 1 : h);
        }
        /// <summary>
        /// A plant is any non-avatar whose resource name starts with one of Plants, ignoring case.
        /// </summary>
        public static bool IsPlant(VMEntity o)
        {
            if (o == null || o.Object == null || o.Object.Resource == null || o is VMAvatar) { return false; }
            string n = (o.Object.Resource.Name ?? "").ToLowerInvariant();
            foreach (var p in Plants) { if (n.StartsWith(p)) { return true; } }
            return false;
        }
        /// <summary>
        /// Called when an animation is cut short. A forward make animation of a Resume kind saves
        /// its hash and frame, and a plant watering animation credits partial watering.
        /// </summary>
        public static void OnCut(VMAvatar avatar, VMAnimationState st, VMQueuedAction act)
        {
            try
            {
                if (!On(avatar.Thread?.Context?.VM) || act == null || st == null || st.PlayingBackwards || st.Anim == null) { return; }
                VMEntity o = act.Callee;
                Kind k = Of(o);
                if (k != null && IsMake(k, act) && k.Resume)
                {
                    // Negative frames are stored as 0.
                    SetMove(o, Hash(st.Anim), (short)Math.Max(0, (int)st.CurrentFrame));
                    act.PellenorNoticed = true;
                    return;
                }
                if (IsPlant(o))
                {
                    string a = (st.Anim.Name ?? "").ToLowerInvariant();
                    if (a.Contains("water"))
                    {
                        int d = o.GetAttribute(1);
                        // Fraction of the animation played, clamped to 0..1, dividing by at least
                        // one frame.
                        float e = Math.Max(0f, Math.Min(1f, st.CurrentFrame / Math.Max(1f, st.Anim.NumFrames)));
                        // Attribute 1 rises toward 100 by that fraction: at 40 with half the
                        // frames played it becomes 40 + 60*0.5 = 70.
                        if (d < 100) { o.SetAttribute(1, (short)Math.Min(100, d + (int)((100 - d) * e))); }
                        // WATER_CUT marks the cut so PlantWaterCut can notice it once.
                        o.SetAttribute(MOVE, WATER_CUT);
                        act.PellenorNoticed = true;
                    }
                }
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Returns the frame to restart a make animation from, or -1; a match needs the same
        /// animation hash that OnCut saved, on the avatar's own active thread.
        /// </summary>
        public static float Resume(VMStackFrame context, VMAvatar avatar, VMAnimationState st)
        {
            try
            {
                VMThread t = context.Thread;
                if (!On(context.VM) || !context.ActionTree || t == null || t.IsCheck || t != avatar.Thread || st.PlayingBackwards) { return -1; }
                VMQueuedAction act = t.ActiveAction; VMEntity o = act != null ? act.Callee : null;
                Kind k = Of(o);
                // An action that is being told to go idle never resumes.
                if (k == null || !IsMake(k, act) || act.NotifyIdle) { return -1; }
                short move = o.GetAttribute(MOVE);
                if (move == 0 || move != Hash(st.Anim)) { return -1; }
                float f = o.GetAttribute(FRAME);
                // The saved move is cleared so it is used only once.
                SetMove(o, 0, 0);
                return f;
            }
            catch (Exception) { return -1; }
        }
        /// <summary>
        /// True when an idle-notified action was stopped on a tracked object that still holds a
        /// saved move; marks the action as noticed.
        /// </summary>
        public static bool StoppedInMove(VMStackFrame context)
        {
            var act = (context.ActionTree && context.Thread != null && !context.Thread.IsCheck) ? context.Thread.ActiveAction : null;
            if (act == null || !act.NotifyIdle) { return false; }
            VMEntity o = act.Callee;
            if (o == null || Of(o) == null || o.GetAttribute(MOVE) == 0) { return false; }
            act.PellenorNoticed = true;
            return true;
        }
        /// <summary>
        /// Consumes the watering-cut mark on the stack object for an idle-notified action, clearing
        /// MOVE so it reports only once.
        /// </summary>
        public static bool PlantWaterCut(VMStackFrame context)
        {
            var act = (context.ActionTree && context.Thread != null && !context.Thread.IsCheck) ? context.Thread.ActiveAction : null;
            if (act == null || !act.NotifyIdle) { return false; }
            VMEntity o = context.StackObject;
            if (o == null || !IsPlant(o) || o.GetAttribute(MOVE) != WATER_CUT) { return false; }
            o.SetAttribute(MOVE, 0);
            act.PellenorNoticed = true;
            return true;
        }
    }
}
