using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using CYVEFEN.LotView.Model;
using CYVEFEN.SimAntics.Engine.Primitives;
using CYVEFEN.SimAntics.Entities;
using CYVEFEN.SimAntics.Model;
using CYVEFEN.SimAntics.Model.TSOPlatform;

namespace CYVEFEN.SimAntics.Engine
{
    public static class PellenorEat
    {
        public const int TuneOff = 25;
        public const int EatingSurfaceFunction = 7;

        /// <summary>Eating changes apply unless the tuning switches them off.</summary>
        public static bool On(VM vm) => !vm.TS1 && (vm.Tuning?.GetTuning("pellenor", 0, TuneOff)).GetValueOrDefault() >= 0f;

        /// <summary>
        /// Any missing link gives 0, which matches no plate.
        /// </summary>
        static uint Guid(VMEntity e) => e?.Object?.OBJ?.GUID ?? 0;

        public static bool IsEatingSurface(VMEntity t)
        {
            var e = t?.EntryPoints;
            // Function 7 is mapped to its entry point; the length test keeps the index in range.
            var f = VMFindBestObjectForFunction.FunctionToEntryPoint[7];
            return t is VMGameObject && e != null && e.Length > f && e[f].ActionFunction != 0;
        }

        /// <summary>Plates and food taken into the hand.</summary>
        public static readonly HashSet<uint> Plates = new HashSet<uint> { 0xBF62F653, 0x500DC12B, 0x8816C7C2, 0xD4EAB5F6, 0xD6905815 };

        /// <summary>Eating a plate from a counter on her level: the plate goes straight into her hand and remembers where it came from.</summary>
        public static bool SkipWalkToPlate(VMStackFrame context)
        {
            try
            {
                var vm = context.VM;
                var av = context.Caller as VMAvatar;
                var obj = context.StackObject;
                // Check threads never move anything, and only the thread the avatar is running may
                // act.
                if (!On(vm) || av == null || obj == null || context.Thread.IsCheck || av.Thread != context.Thread) return false;
                var act = context.Thread.ActiveAction;
                // The active action must target this very plate, and its name must start with
                // "Eat".
                if (act == null || act.Callee != obj || context.Callee != obj || !(act.Name ?? "").StartsWith("Eat", StringComparison.OrdinalIgnoreCase)) return false;
                // Her hand slot 0 must be free.
                if (!Plates.Contains(Guid(obj)) || av.GetSlot(0) != null) return false;
                var from = obj.Container;
                // The plate must sit in an eating surface on the floor, not a raised one, on her
                // level.
                if (!IsEatingSurface(from) || from.Container != null || PellenorDecor.IsRaisedSurface(vm, from) || from.Position.Level != av.Position.Level) return false;
                // Slot and drawn position are read before the plate leaves its host.
                var slot = obj.ContainerSlot;
                var ui = obj.WorldUI;
                Vector3? at = ui == null ? (Vector3?)null : ui.Position;
                if (!av.PlaceInSlot(obj, 0, true, vm.Context)) return false;
                // A nonzero PellenorEatFrom marks the plate as taken from a counter. It is set only
                // after the move succeeded.
                obj.PellenorEatFrom = from.ObjectID;
                obj.PellenorEatSlot = slot;
                if (ui != null && at != null) Pin(ui, at.Value, av.WorldUI);
                return true;
            }
            catch (Exception) { }
            return false;
        }

        static System.Reflection.MethodInfo PinMethod;
        static bool PinLooked;

        static void Pin(CYVEFEN.LotView.Components.EntityComponent c, Vector3 at, CYVEFEN.LotView.Components.EntityComponent holder)
        {
            try
            {
                // The reflection lookup runs once. If the method is absent, pinning silently does
                // nothing.
                if (!PinLooked) { PinLooked = true; PinMethod = typeof(CYVEFEN.LotView.Components.EntityComponent).GetMethod("PellenorPin"); }
                PinMethod?.Invoke(c, new object[] { at, holder });
            }
            catch (Exception) { }
        }

        /// <summary>Her plate, if she took it from a counter: in her hand and stamped.</summary>
        static VMEntity HeldPlate(VMEntity sim)
        {
            var p = (sim as VMAvatar)?.GetSlot(0);
            // The plate must carry the stamp and still be in her hand.
            return p != null && p.PellenorEatFrom != 0 && p.Container == sim ? p : null;
        }

        /// <summary>While she holds such a plate, the eating surface search is steered to the group it came from.</summary>
        public static VMMultitileGroup Steer(VMStackFrame context, int function)
        {
            // Null means the search is not steered.
            if (function != EatingSurfaceFunction || !On(context.VM)) return null;
            var plate = HeldPlate(context.Caller);
            var table = plate == null ? null : context.VM.GetObjectById(plate.PellenorEatFrom);
            // A table that died or left the world steers nothing.
            return table == null || table.Dead || table.Position == LotTilePos.OUT_OF_WORLD ? null : table.MultitileGroup;
        }

        /// <summary>Seated at a table with a held plate: the plate goes to the free slot facing her seat.</summary>
        public static bool SeatedPut(VMStackFrame context, int function)
        {
            try
            {
                if (function != EatingSurfaceFunction || !On(context.VM) || context.Thread.IsCheck) return false;
                var av = context.Caller as VMAvatar;
                var table = context.StackObject;
                if (av == null || table == null || av.Thread != context.Thread) return false;
                var plate = av.GetSlot(0);
                // Only a stamped plate from the list is put down here.
                if (plate == null || !Plates.Contains(Guid(plate)) || HeldPlate(av) == null) return false;
                var chair = av.Container;
                // She must be seated in a game object.
                if (!(chair is VMGameObject)) return false;
                // Parts are tried in group order; the first that accepts the plate wins.
                foreach (var part in table.MultitileGroup.Objects)
                {
                    var slot = FacingSlot(part, chair, context.VM);
                    if (slot >= 0 && part.PlaceInSlot(plate, slot, true, context.VM.Context))
                    {
                        // The stamp is cleared so that PutBack leaves the placed plate alone.
                        plate.PellenorEatFrom = 0;
                        return true;
                    }
                }
                return false;
            }
            catch (Exception) { return false; }
        }

        /// <summary>Return a held plate to the slot it was taken from, if that slot is still free.</summary>
        public static bool PutBack(VMEntity obj, VMContext ctx)
        {
            try
            {
                if (obj.PellenorEatFrom == 0 || !(obj.Container is VMAvatar)) return false;
                var host = ctx.VM.GetObjectById(obj.PellenorEatFrom);
                var slot = obj.PellenorEatSlot;
                // The stamp is cleared before the checks, so a failed return leaves the plate in
                // her hand, unstamped, and it is not tried again.
                obj.PellenorEatFrom = 0;
                if (host == null || host.Dead || host.Position == LotTilePos.OUT_OF_WORLD || slot < 0 || slot >= host.TotalSlots() || host.GetSlot(slot) != null) return false;
                return host.PlaceInSlot(obj, slot, true, ctx);
            }
            catch (Exception) { }
            return false;
        }

        /// <summary>The free, uncovered slot of a part that best lines up with a nearby chair facing the part; -1 if none.</summary>
        public static int FacingSlot(VMEntity part, VMEntity chair, VM vm = null)
        {
            if (part.Position.Level != chair.Position.Level || part.Slots == null) return -1;
            var dx = chair.Position.x - part.Position.x;
            var dy = chair.Position.y - part.Position.y;
            // The squared limit 576 is 24 units: a chair at offset (10,20) gives 500 and passes. A
            // chair on the part's own spot is refused.
            if (dx * dx + dy * dy > Radius || (dx == 0 && dy == 0)) return -1;
            // Direction is a bit flag: its log2 is the eighth-turn index.
            var heading = Math.Log((double)chair.Direction, 2) * Math.PI / 4;
            // Index 0 gives the heading (0,-1); index 2, a quarter turn, gives (1,0).
            var hx = Math.Sin(heading); var hy = -Math.Cos(heading);
            // The chair must face toward the part: the heading has to point along the
            // chair-to-part vector.
            if (-dx * hx + -dy * hy <= 0) return -1;
            if (!part.Slots.Slots.TryGetValue(0, out var slots)) return -1;
            var a = part.RadianDirection;
            var cos = Math.Cos(a); var sin = Math.Sin(a);
            var list = Math.Sqrt(dx * dx + dy * dy);
            var best = -1;
            // The cosine must exceed 0.5, so the slot lies within 60 degrees of the line to the
            // chair.
            var need = 0.5;
            // Bounded by both the slot table and the part's slot count.
            for (var i = 0; i < slots.Count && i < part.TotalSlots(); i++)
                if (part.GetSlot(i) == null && !PellenorDecor.Covered(vm, part, i))
                {
                    var o = slots[i].Offset;
                    var ox = o.X * cos - o.Y * sin;
                    var oy = o.X * sin + o.Y * cos;
                    var len = Math.Sqrt(ox * ox + oy * oy);
                    // Slots within 1 unit of the centre point nowhere and are skipped.
                    if (len < 1) continue;
                    var from = (ox * dx + oy * dy) / (len * list);
                    // The best alignment wins; ties keep the lower index.
                    if (from > need) { need = from; best = i; }
                }
            return best;
        }

        /// <summary>The squared distance within which a chair is considered.</summary>
        const int Radius = 24 * 24;
    }
}
