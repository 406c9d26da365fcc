/*
 * Keeps an undo and redo history of the local player's own build and buy actions on the current
 * lot and replays them as new network commands. The static Before and After hooks on
 * VMNetCommandBodyAbstract record object positions, architecture snapshots and roof settings
 * around each command, then turn successful ones into Step records on the Done stack. Undo and
 * Redo pop a step, send its inverse command and park it in Pending, Held, HeldGroup or Running
 * until After sees a command with the same signature or Tick's time limit runs out. A step moves
 * to the opposite stack on success and goes back to its own stack on failure. Tick must run for
 * the hooks to be attached and for timeouts and held steps to be handled.
 */
using CYVEFEN.Client.Utils;
using CYVEFEN.LotView;
using CYVEFEN.LotView.Model;
using CYVEFEN.SimAntics;
using CYVEFEN.SimAntics.Model;
using CYVEFEN.SimAntics.Model.Platform;
using CYVEFEN.SimAntics.Model.TSOPlatform;
using CYVEFEN.SimAntics.NetPlay.Model;
using CYVEFEN.SimAntics.NetPlay.Model.Commands;
using System;
using System.Collections.Generic;

namespace CYVEFEN.Client.UI.Panels.LotControls {
    public static class PellenorUndo {
        /// <summary>
        /// Steps that can be undone, newest last; Undone holds steps that can be redone, and any
        /// new recorded action clears it.
        /// </summary>
        private static List<Step> Done = new List<Step>();
        private static List<Step> Undone = new List<Step>();
        /// <summary>
        /// Keyed by ObjectID so steps that touch the same object share one Thing, whose Id and Pid
        /// are updated when a replay recreates the object.
        /// </summary>
        private static Dictionary<short, Thing> Things = new Dictionary<short, Thing>();
        /// <summary>
        /// State captured in Before for one command instance and taken out again in After; cleared
        /// in full once it holds more than 64 entries.
        /// </summary>
        private static Dictionary<VMNetCommandBodyAbstract, Seen> Noted = new Dictionary<VMNetCommandBodyAbstract, Seen>();
        /// <summary>
        /// Architecture snapshots taken before non-layer architecture commands; After diffs them
        /// against the result. Cleared once it holds more than 8.
        /// </summary>
        private static Dictionary<VMNetCommandBodyAbstract, PellenorArchUndo.Snap> Built = new Dictionary<VMNetCommandBodyAbstract, PellenorArchUndo.Snap>();

        /// <summary>
        /// Sale is a plain demolish and is never replayed; RowSale is a sale recorded inside a
        /// group, which carries its old spot so a group undo can buy it back.
        /// </summary>
        private enum Kind { Move, Buy, FromInventory, ToInventory, Sale, Arch, Roof, Group, RowSale }

        /// <summary>
        /// Gone marks an object known to have left the lot; a Pid of 0 means no persist ID is known
        /// yet.
        /// </summary>
        private class Thing { public short Id; public uint Guid; public uint Pid; public bool Gone; }
        /// <summary>
        /// From is where an undo puts the object back and To is where a redo puts it; Arch steps
        /// use A, Roof steps the roof fields, and Group steps keep their parts in Subs in the order
        /// they were recorded.
        /// </summary>
        private class Step {
            public Kind K;
            public Thing T;
            public Spot From;
            public Spot To;
            public byte Upgrade;
            public PurchaseMode Mode = PurchaseMode.NormalBuy;
            public PellenorArchUndo.Step A;
            public uint RoofFrom;
            public uint RoofTo;
            public float PitchFrom;
            public float PitchTo;
            public long At;
            public List<Step> Subs;
        }
        /// <summary>
        /// Position in the same units as the entity position; Held means it sat in a container;
        /// Free marks an off-centre or lifted placement, and AskLift is the lift to request, or
        /// short.MinValue for none.
        /// </summary>
        private struct Spot { public short X; public short Y; public sbyte Level; public Direction Dir; public short Lift; public bool Held; public bool Free; public short AskLift; }

        /// <summary>
        /// A batch announced by OpenGroup: Sigs lists the commands still expected, and G is created
        /// on the first one that yields a step.
        /// </summary>
        private class Open { public HashSet<string> Sigs; public Step G; public long At; }
        /// <summary>
        /// Replay of a Group step: Wait maps each sent command's signature to its sub-step, and the
        /// run ends when Wait empties or times out.
        /// </summary>
        private class Run {
            public Step G;
            public bool Redo;
            public Dictionary<string, Step> Wait = new Dictionary<string, Step>();
            public long At;
            public int Failed;
        }
        /// <summary>
        /// A single sent step awaiting its After call; Second marks the retry of a failed move as a
        /// free placement.
        /// </summary>
        private class Wait { public Step S; public bool Redo; public string Sig; public long At; public bool Second; }
        private class Seen { public Spot Was; public uint Guid; public uint Pid; public short Id; }

        private static Open Opened;
        private static Run Running;
        private static Step HeldGroup;
        private static bool HeldGroupRedo;
        private static long HeldGroupSince;
        private static uint RoofWas;
        private static float PitchWas;
        private static Wait Pending;
        /// <summary>
        /// Milliseconds, since DateTime ticks are 100 ns and 10000 of them make one ms.
        /// </summary>
        private static long Now { get { return DateTime.UtcNow.Ticks / 10000L; } }

        private static Step Held;
        private static bool HeldRedo;
        private static long HeldSince;
        private static VM Home;
        private static bool Hooked;

        /// <summary>
        /// Reads the undo.on setting with 1 as the default; any value of 0 or below turns recording
        /// and replay off.
        /// </summary>
        private static bool On { get { return PellenorLive.F("undo.on", 1f) > 0f; } }

        /// <summary>
        /// Attaches the hooks on the first call and wipes the history whenever a different VM is
        /// passed in, then resolves timeouts and held steps.
        /// </summary>
        public static void Tick(VM vm) {
            if (!Hooked) {
                Hooked = true;
                VMNetCommandBodyAbstract.PellenorBefore += Before;
                VMNetCommandBodyAbstract.PellenorAfter += After;
            }
            if (vm != Home) { Home = vm; Forget(); }
            // If no After matched within undo.wait ms (5000 by default), the step goes back to the
            // stack it was taken from so it can be tried again.
            if (Pending != null && Now - Pending.At > (long)PellenorLive.F("undo.wait", 5000f)) {
                var w = Pending; Pending = null;
                (w.Redo ? Undone : Done).Add(w.S);
                PellenorUI.Toast(PellenorLive.S(w.Redo ? "undo.note.noredo" : "undo.note.noundo", w.Redo ? "That could not be done again" : "That could not be undone"), true);
            }
            if (Opened != null && Now - Opened.At > 10000) Opened = null;
            // Group runs get twice the single-step wait; every command still unanswered counts as
            // failed before the run is closed.
            if (Running != null && Now - Running.At > 2 * (long)PellenorLive.F("undo.wait", 5000f)) {
                Running.Failed += Running.Wait.Count; Running.Wait.Clear(); EndRun();
            }
            // A group undo can only delete bought objects once they have a persist ID, so the run
            // is deferred until none of them has PersistID 0, for at most 4000 ms.
            if (HeldGroup != null) {
                bool ready = true;
                foreach (var sub in HeldGroup.Subs) if (sub.K == Kind.Buy) {
                    var o = Find(vm, sub.T);
                    if (o != null && o.PersistID == 0) ready = false;
                }
                if (ready) {
                    var g = HeldGroup; HeldGroup = null;
                    StartRun(vm, g, HeldGroupRedo);
                } else if (Now - HeldGroupSince > 4000) {
                    (HeldGroupRedo ? Undone : Done).Add(HeldGroup); HeldGroup = null;
                    PellenorUI.Toast(PellenorLive.S("undo.note.noundo", "That could not be undone"), true);
                }
            }
            // Handles a single Buy undo held back by Go for the same reason, but only once no
            // other command is pending. If the object has vanished, the step is dropped and the
            // rest of Tick is skipped.
            if (Held != null && Pending == null) {
                var o = Find(vm, Held.T);
                if (o == null) { Held = null; return; }
                if (o.PersistID != 0) { var s = Held; Held = null; Send(vm, s, HeldRedo); }
                else if (Now - HeldSince > 4000) {
                    (HeldRedo ? Undone : Done).Add(Held); Held = null;
                    PellenorUI.Toast(PellenorLive.S("undo.note.noundo", "That could not be undone"), true);
                }
            }
        }
        /// <summary>
        /// Drops all history and in-flight state; the hooks stay attached.
        /// </summary>
        public static void Forget() {
            Done.Clear(); Undone.Clear(); Things.Clear(); Noted.Clear(); Built.Clear(); Pending = null; Held = null;
            Opened = null; Running = null; HeldGroup = null;
        }
        /// <summary>
        /// True while any replay is in flight or held, which blocks Undo, Redo, CanUndo and
        /// CanRedo.
        /// </summary>
        public static bool Busy { get { return Pending != null || Held != null || Running != null || HeldGroup != null; } }
        /// <summary>
        /// Call before sending a batch so its recorded steps fold into one Group step. Commands
        /// without a signature are ignored, and this replaces any group already open.
        /// </summary>
        public static void OpenGroup(List<VMNetCommandBodyAbstract> cmds) {
            if (!On || cmds == null || cmds.Count == 0) return;
            var sigs = new HashSet<string>();
            foreach (var c in cmds) { var s = Sig(c); if (s != null) sigs.Add(s); }
            Opened = new Open { Sigs = sigs, At = Now };
        }
        public static bool CanUndo { get { return On && !Busy && Done.Count > 0; } }
        public static bool CanRedo { get { return On && !Busy && Undone.Count > 0; } }

        /// <summary>
        /// Prefers the multitile group's base object, so every tile of a multitile object yields
        /// the same GUID.
        /// </summary>
        private static uint GuidOf(VMEntity obj) { return obj.MultitileGroup?.BaseObject?.MasterDefinition?.GUID ?? obj.MasterDefinition?.GUID ?? obj.Object.OBJ.GUID; }
        private static Spot SpotOf(VMEntity obj) {
            var p = obj.Position;
            var s = new Spot { X = p.x, Y = p.y, Level = p.Level, Dir = obj.Direction, Lift = obj.PellenorLift, Held = obj.Container != null };
            // Positions run 16 units per tile with the centre at +8. For example, x 40 on tile 2
            // gives 40-32-8 = 0 (centred), while x 45 gives 5 (nudged).
            bool nudged = p.x - p.TileX * 16 - 8 != 0 || p.y - p.TileY * 16 - 8 != 0;
            s.Free = !s.Held && (nudged || s.Lift != 0);
            // A lift is only requested when the placement is free and PellenorMayLift allows it
            // for this object.
            s.AskLift = s.Free && VMContext.PellenorMayLift(obj) ? s.Lift : (short)short.MinValue;
            return s;
        }

        /// <summary>
        /// Returns the recorded Thing when it is still present and has the same GUID, taking any
        /// new persist ID. Otherwise it starts a new record that replaces the old entry for that
        /// ObjectID.
        /// </summary>
        private static Thing ThingFor(VMEntity obj) {
            Thing t;
            uint guid = GuidOf(obj);
            if (Things.TryGetValue(obj.ObjectID, out t) && !t.Gone && t.Guid == guid) {
                if (obj.PersistID != 0) t.Pid = obj.PersistID;
                return t;
            }
            t = new Thing { Id = obj.ObjectID, Guid = guid, Pid = obj.PersistID };
            Things[obj.ObjectID] = t;
            return t;
        }

        /// <summary>
        /// Returns the live entity only if it is not dead, not an avatar, has the same GUID and has
        /// no conflicting persist ID; a newly assigned persist ID is adopted.
        /// </summary>
        private static VMEntity Find(VM vm, Thing t) {
            if (t == null || t.Gone) return null;
            var o = vm.GetObjectById(t.Id);
            if (o == null || o.Dead || o is VMAvatar || GuidOf(o) != t.Guid) return null;
            if (t.Pid != 0 && o.PersistID != 0 && o.PersistID != t.Pid) return null;
            if (o.PersistID != 0) t.Pid = o.PersistID;
            return o;
        }

        /// <summary>
        /// Builds a text key that matches a command sent here to the command seen later in After,
        /// so every field that tells two commands apart is included; null means the command type is
        /// not tracked.
        /// </summary>
        private static string Sig(VMNetCommandBodyAbstract cmd) {
            var m = cmd as VMNetMoveObjectCmd;
            if (m != null) return "M:" + m.ObjectID + ":" + m.x + ":" + m.y + ":" + m.level + ":" + (int)m.dir + ":" + m.Free + ":" + m.Lift;
            var b = cmd as VMNetBuyObjectCmd;
            if (b != null) return "B:" + b.GUID + ":" + b.x + ":" + b.y + ":" + b.level + ":" + (int)b.dir;
            var d = cmd as VMNetDeleteObjectCmd;
            if (d != null) return "D:" + d.ObjectID;
            var p = cmd as VMNetPlaceInventoryCmd;
            if (p != null) return "P:" + p.ObjectPID;
            var s = cmd as VMNetSendToInventoryCmd;
            if (s != null) return "S:" + s.ObjectPID;
            var a = cmd as VMNetArchitectureCmd;
            // Layer commands are the replay form of architecture steps and are keyed by their x
            // and y; every other architecture command shares the key "a".
            if (a != null && a.Commands != null && a.Commands.Count > 0 && a.Commands[0].Type == VMArchitectureCommandType.Layer) return "A:" + a.Commands[0].x + ":" + a.Commands[0].y;
            if (a != null) return "a";
            var r = cmd as VMNetSetRoofCmd;
            // The "R" round-trip format keeps the float pitch exact, so a sent and a received roof
            // command give equal strings.
            if (r != null) return "R:" + r.Style + ":" + r.Pitch.ToString("R");
            return null;
        }

        /// <summary>
        /// Only the local player's commands in the current home VM are recorded; an ActorUID of 0
        /// is excluded.
        /// </summary>
        private static void Before(VM vm, VMNetCommandBodyAbstract cmd) {
            if (vm != Home || !On || cmd.ActorUID != vm.MyUID || cmd.ActorUID == 0) return;
            var a = cmd as VMNetArchitectureCmd;
            if (a != null) {
                // Layer commands are undo or redo replays themselves, so they get no snapshot.
                if (a.Commands == null || a.Commands.Count == 0 || a.Commands[0].Type == VMArchitectureCommandType.Layer) return;
                if (Built.Count > 8) Built.Clear();
                Built[cmd] = PellenorArchUndo.Take(vm.Context.Architecture);
                return;
            }
            if (cmd is VMNetSetRoofCmd) {
                RoofWas = vm.Context.Architecture.RoofStyle;
                PitchWas = vm.Context.Architecture.RoofPitch;
                return;
            }
            VMEntity obj = null;
            var m = cmd as VMNetMoveObjectCmd;
            var d = cmd as VMNetDeleteObjectCmd;
            var s = cmd as VMNetSendToInventoryCmd;
            if (m != null) obj = vm.GetObjectById(m.ObjectID);
            else if (d != null) obj = d.Mode == DeleteMode.Demolish ? vm.GetObjectById(d.ObjectID) : vm.GetObjectByPersist(d.ObjectPID);
            else if (s != null) obj = vm.GetObjectByPersist(s.ObjectPID);
            else return;
            if (obj == null || obj is VMAvatar) return;
            // Bounds the map if After never removes an entry; the whole map is cleared rather than
            // trimmed.
            if (Noted.Count > 64) Noted.Clear();
            Noted[cmd] = new Seen { Was = SpotOf(obj), Guid = GuidOf(obj), Pid = obj.PersistID, Id = obj.ObjectID };
        }

        /// <summary>
        /// Settles replies to replays first (group runs, then single pending steps), then layer
        /// commands from elsewhere, and only then records new actions, optionally into the open
        /// group.
        /// </summary>
        private static void After(VM vm, VMNetCommandBodyAbstract cmd, bool ok) {
            if (vm != Home || !On || cmd.ActorUID != vm.MyUID || cmd.ActorUID == 0) return;
            var sig = Sig(cmd);
            if (sig == null) return;
            Seen seen;
            Noted.TryGetValue(cmd, out seen);
            Noted.Remove(cmd);
            var m = cmd as VMNetMoveObjectCmd;
            var b = cmd as VMNetBuyObjectCmd;
            var d = cmd as VMNetDeleteObjectCmd;
            var p = cmd as VMNetPlaceInventoryCmd;
            var s = cmd as VMNetSendToInventoryCmd;
            // Inventory sends and non-demolish deletes count as done only when the command reports
            // Success and Before saw the object.
            if (s != null) ok = s.Success && seen != null;
            if (d != null && d.Mode != DeleteMode.Demolish) ok = d.Success && seen != null;
            var a = cmd as VMNetArchitectureCmd;
            var r = cmd as VMNetSetRoofCmd;
            // For layer replays, success is judged by the architecture's refused flag instead of
            // the passed ok.
            if (a != null && sig != "a") ok = !vm.Context.Architecture.PellenorRefused;
            // Replies to a group run are matched by signature alone; when the last awaited one
            // arrives, the run ends.
            if (Running != null && Running.Wait.TryGetValue(sig, out var hit)) {
                Running.Wait.Remove(sig);
                if (!ok) Running.Failed++; else Landed(vm, hit, Running.Redo, b, p);
                if (Running.Wait.Count == 0) EndRun();
                return;
            }
            if (Pending != null && Pending.Sig == sig) {
                var w = Pending; Pending = null;
                var step = w.S;
                if (!ok) {
                    // A failed non-free move is retried once as a free placement, unless the
                    // target spot was inside a container.
                    if (step.K == Kind.Move && !w.Second && m != null && !m.Free) {
                        var first = w.Redo ? step.To : step.From;
                        if (!first.Held) {
                            Send(vm, step, w.Redo, true);
                            return;
                        }
                    }
                    (w.Redo ? Undone : Done).Add(step);
                    PellenorUI.Toast(PellenorLive.S(w.Redo ? "undo.note.noredo" : "undo.note.noundo", w.Redo ? "That could not be done again" : "That could not be undone"), true);
                    return;
                }
                // Architecture and roof replays have no Thing to update, so they only change
                // stacks.
                if (step.K == Kind.Arch || step.K == Kind.Roof) {
                    (w.Redo ? Done : Undone).Add(step);
                    return;
                }
                Landed(vm, step, w.Redo, b, p);
                (w.Redo ? Done : Undone).Add(step);
                return;
            }
            // A layer command not matched as a pending replay still moves the Arch step with that
            // diff signature: y non-zero moves it from Undone to Done, and y 0 moves it back.
            if (a != null && sig != "a") {
                if (!ok) return;
                bool fwd = a.Commands[0].y != 0;
                int layer = a.Commands[0].x;
                var from = fwd ? Undone : Done;
                var to = fwd ? Done : Undone;
                for (int i = from.Count - 1; i >= 0; i--) if (from[i].K == Kind.Arch && from[i].A.Sig == layer) {
                    var st = from[i];
                    from.RemoveAt(i);
                    to.Add(st);
                    return;
                }
                return;
            }
            // Removing the signature both tests membership and marks that command as arrived.
            bool group = Opened != null && Opened.Sigs.Remove(sig);
            if (!ok) {
                if (a != null) Built.Remove(cmd);
                if (group && Opened.Sigs.Count == 0) Opened = null;
                return;
            }

            Step st2 = null;
            if (a != null) {
                PellenorArchUndo.Snap before;
                if (!Built.TryGetValue(cmd, out before)) return;
                Built.Remove(cmd);
                var diff = PellenorArchUndo.Diff(before, vm.Context.Architecture);
                if (diff.Changes.Count == 0) return;
                // Diffs over 6000 changes are not recorded, and redo is cleared because the lot
                // has diverged from the redo steps.
                if (diff.Changes.Count > 6000) { Undone.Clear(); return; }
                st2 = new Step { K = Kind.Arch, A = diff };
            } else if (r != null) {
                var arch2 = vm.Context.Architecture;
                if (arch2.RoofStyle == RoofWas && arch2.RoofPitch == PitchWas) return;
                var top2 = Done.Count > 0 ? Done[Done.Count - 1] : null;
                // Roof changes within 1500 ms of the previous roof step are merged into it while
                // nothing is redoable, so one undo reverts the whole run of edits.
                if (top2 != null && top2.K == Kind.Roof && Now - top2.At < 1500 && Undone.Count == 0) {
                    top2.RoofTo = arch2.RoofStyle; top2.PitchTo = arch2.RoofPitch; top2.At = Now; return;
                }
                st2 = new Step { K = Kind.Roof, RoofFrom = RoofWas, PitchFrom = PitchWas, RoofTo = arch2.RoofStyle, PitchTo = arch2.RoofPitch, At = Now };
            } else if (m != null && seen != null) {
                var obj = vm.GetObjectById(m.ObjectID);
                if (obj == null) return;
                var now = SpotOf(obj);
                // A move that left the position, level, direction, lift and container state
                // unchanged records nothing.
                if (now.X == seen.Was.X && now.Y == seen.Was.Y && now.Level == seen.Was.Level && now.Dir == seen.Was.Dir && now.Lift == seen.Was.Lift && now.Held == seen.Was.Held) return;
                st2 = new Step { K = Kind.Move, T = ThingFor(obj), From = seen.Was, To = new Spot { X = m.x, Y = m.y, Level = m.level, Dir = m.dir, Free = m.Free, AskLift = m.Lift } };
            } else if (b != null) {
                var made = vm.GetObjectById(b.PellenorCreatedID);
                if (made == null) return;
                st2 = new Step { K = Kind.Buy, T = ThingFor(made), To = new Spot { X = b.x, Y = b.y, Level = b.level, Dir = b.dir, Free = b.Free, AskLift = b.Lift }, Upgrade = b.TargetUpgradeLevel, Mode = b.Mode };
            } else if (p != null) {
                var made = vm.GetObjectById(p.CreatedBaseID);
                if (made == null) return;
                var t = ThingFor(made);
                t.Pid = p.ObjectPID;
                st2 = new Step { K = Kind.FromInventory, T = t, To = new Spot { X = p.x, Y = p.y, Level = p.level, Dir = p.dir, Free = p.Free, AskLift = p.Lift }, Mode = p.Mode };
            } else if (s != null || (d != null && d.Mode != DeleteMode.Demolish)) {
                if (seen != null) {
                    Thing t;
                    if (!Things.TryGetValue(seen.Id, out t) || t.Gone || t.Guid != seen.Guid) t = new Thing { Id = seen.Id, Guid = seen.Guid };
                    t.Pid = seen.Pid;
                    t.Gone = true;
                    Things.Remove(seen.Id);
                    st2 = new Step { K = Kind.ToInventory, T = t, From = seen.Was };
                }
            } else if (d != null && seen != null) {
                Thing dead;
                if (Things.TryGetValue(seen.Id, out dead) && dead.Guid == seen.Guid) { dead.Gone = true; Things.Remove(seen.Id); } else dead = null;
                st2 = new Step { K = Kind.Sale, T = dead ?? new Thing { Id = seen.Id, Guid = seen.Guid, Gone = true } };
            }
            if (group) {
                // Inside a group a sale keeps its old spot as a RowSale so the group replay can
                // buy it back.
                if (st2 != null && st2.K == Kind.Sale) st2 = new Step { K = Kind.RowSale, T = st2.T, From = seen.Was };
                var op = Opened;
                if (op.Sigs.Count == 0) Opened = null;
                if (st2 == null) return;
                // The Group step is pushed on its first recorded part, which clears redo and trims
                // the history just like a single step.
                if (op.G == null) { op.G = new Step { K = Kind.Group, Subs = new List<Step>() }; Done.Add(op.G); Undone.Clear();
                    int keeps = Math.Max(1, (int)PellenorLive.F("undo.steps", 30f));
                    while (Done.Count > keeps) Done.RemoveAt(0);
                }
                op.G.Subs.Add(st2);
                return;
            }
            if (st2 == null) return;
            Done.Add(st2); Undone.Clear();
            // History length comes from undo.steps (30 by default, at least 1); the oldest steps
            // are dropped first.
            int keep = Math.Max(1, (int)PellenorLive.F("undo.steps", 30f));
            while (Done.Count > keep) Done.RemoveAt(0);
        }

        public static void Undo(VM vm) { Go(vm, false); }
        public static void Redo(VM vm) { Go(vm, true); }

        /// <summary>
        /// Pops steps from the chosen stack until one can be replayed, discarding steps whose
        /// object is gone and collecting notes for the toast.
        /// </summary>
        private static void Go(VM vm, bool redo) {
            if (vm == null || vm != Home || !On) return;
            if (Busy) return;
            var tso = vm.TSOState;
            // Replays are refused while the TSO bills state shows the repossession is active.
            if (tso != null && tso.Bills?.RepoActive == true) { PellenorUI.Toast(PellenorLive.S("undo.note.repo", "Not while the Repo Man is here"), true); return; }
            var from = redo ? Undone : Done;
            bool sold = false, moved = false;
            while (from.Count > 0) {
                var st = from[from.Count - 1];
                from.RemoveAt(from.Count - 1);
                // Sales cannot be replayed, so they are dropped and only reported.
                if (st.K == Kind.Sale) { sold = true; continue; }
                if (st.K == Kind.Group) {
                    if (sold) PellenorUI.Toast(PellenorLive.S("undo.note.sale", "A sale cannot be undone"), true);
                    bool wait = false;
                    // Only undo has to wait, since undoing a Buy deletes by ID after the object
                    // has a persist ID.
                    if (!redo) foreach (var sub in st.Subs) if (sub.K == Kind.Buy) { var o = Find(vm, sub.T); if (o != null && o.PersistID == 0) wait = true; }
                    if (wait) { HeldGroup = st; HeldGroupRedo = redo; HeldGroupSince = Now; return; }
                    StartRun(vm, st, redo);
                    return;
                }
                if (st.K == Kind.Arch) {
                    var cur = vm.Context.Architecture;
                    // An Arch step that no longer matches the current walls and floors is
                    // discarded as changed; one that matches but cannot be applied is put back.
                    if (!PellenorArchUndo.Matches(cur, st.A, !redo)) { moved = true; continue; }
                    if (!PellenorArchUndo.Valid(cur, st.A, !redo)) {
                        from.Add(st);
                        PellenorUI.Toast(PellenorLive.S("undo.note.blocked", "Something is in the way"), true);
                        return;
                    }
                    if (moved) PellenorUI.Toast(PellenorLive.S("undo.note.changed", "Changed by someone since: skipped"), true);
                    else if (sold) PellenorUI.Toast(PellenorLive.S("undo.note.sale", "A sale cannot be undone"), true);
                    Send(vm, st, redo);
                    return;
                }
                if (st.K == Kind.Roof) {
                    if (sold) PellenorUI.Toast(PellenorLive.S("undo.note.sale", "A sale cannot be undone"), true);
                    Send(vm, st, redo);
                    return;
                }
                // Says whether the object must be on the lot for this direction: moves always,
                // undoing a buy or placement, and redoing a send to inventory. Otherwise a persist
                // ID is needed, except for a Buy redo, which buys by GUID.
                bool here = st.K == Kind.Move || (redo ? st.K == Kind.ToInventory : (st.K == Kind.Buy || st.K == Kind.FromInventory));
                if (here ? Find(vm, st.T) == null : st.T.Pid == 0 && st.K != Kind.Buy) continue;
                if (sold) PellenorUI.Toast(PellenorLive.S("undo.note.sale", "A sale cannot be undone"), true);
                // Undoing a buy whose object has no persist ID yet is held for Tick to send later.
                if (!redo && st.K == Kind.Buy && Find(vm, st.T).PersistID == 0) { Held = st; HeldRedo = false; HeldSince = Now; return; }
                Send(vm, st, redo);
                return;
            }
            // Runs only when the stack emptied without finding a step; the sale note wins over the
            // changed note.
            if (moved && !sold) PellenorUI.Toast(PellenorLive.S("undo.note.changed", "Changed by someone since: skipped"), true);
            else PellenorUI.Toast(sold ? PellenorLive.S("undo.note.sale", "A sale cannot be undone") : PellenorLive.S(redo ? "undo.note.noneredo" : "undo.note.none", redo ? "Nothing to do again" : "Nothing to undo"), true);
        }

        /// <summary>
        /// After a replayed step succeeds, its Thing is marked gone if the replay removed the
        /// object. If the replay created one, the Thing takes the new ID, and Buy and RowSale reset
        /// Pid since the new object has none yet.
        /// </summary>
        private static void Landed(VM vm, Step st, bool redo, VMNetBuyObjectCmd b, VMNetPlaceInventoryCmd p) {
            bool gone = st.K == Kind.Buy || st.K == Kind.FromInventory ? !redo
                : st.K == Kind.ToInventory || st.K == Kind.RowSale ? redo
                : false;
            // Moves keep the same object, so nothing changes.
            if (st.K == Kind.Move) return;
            if (gone) {
                Things.Remove(st.T.Id);
                st.T.Gone = true;
            } else {
                // The new ID comes from whichever buy or place command carried the reply; 0 means
                // none, and the Thing is left as it was.
                short id = b != null ? b.PellenorCreatedID : p != null ? p.CreatedBaseID : (short)0;
                if (id != 0 && vm.GetObjectById(id) != null) {
                    st.T.Id = id;
                    st.T.Gone = false;
                    if (st.K == Kind.Buy || st.K == Kind.RowSale) st.T.Pid = 0;
                    Things[id] = st.T;
                }
            }
        }

        /// <summary>
        /// Sends every sub-step of a group at once: newest first for undo, oldest first for redo.
        /// For example, with 3 subs, undo sends indices 2, 1, 0.
        /// </summary>
        private static void StartRun(VM vm, Step g, bool redo) {
            var r = new Run { G = g, Redo = redo, At = Now };
            var cmds = new List<VMNetCommandBodyAbstract>();
            int n = g.Subs.Count;
            for (int i = 0; i < n; i++) {
                var sub = g.Subs[redo ? i : n - 1 - i];
                VMNetCommandBodyAbstract c = null;
                if (sub.K == Kind.RowSale) {
                    // Undoing a row sale buys the same GUID at the recorded spot; redo deletes the
                    // rebought object, if it still exists.
                    if (!redo) c = new VMNetBuyObjectCmd { GUID = sub.T.Guid, x = sub.From.X, y = sub.From.Y, level = sub.From.Level, dir = sub.From.Dir, Free = sub.From.Free, Lift = sub.From.Free ? sub.From.AskLift : (short)short.MinValue };
                    else {
                        var o = Find(vm, sub.T);
                        if (o == null) continue;
                        c = new VMNetDeleteObjectCmd { ObjectID = sub.T.Id, CleanupAll = true, PellenorRow = PellenorPlantFence.IsBox(o) };
                    }
                } else {
                    bool topmost = sub.K == Kind.Move || (redo ? sub.K == Kind.ToInventory : (sub.K == Kind.Buy || sub.K == Kind.FromInventory));
                    // Same presence rule as in Go; subs that fail it are skipped without counting
                    // as failures.
                    if (topmost ? Find(vm, sub.T) == null : (sub.K != Kind.Buy && sub.T.Pid == 0)) continue;
                    c = MakeCmd(vm, sub, redo, false);
                }
                var s = Sig(c);
                // Two subs with the same signature could not be told apart in After, so only the
                // first one is sent.
                if (c != null && s != null && !r.Wait.ContainsKey(s)) { r.Wait[s] = sub; cmds.Add(c); }
            }
            // When nothing could be sent, the group still moves to the opposite stack so the
            // history keeps its order.
            if (cmds.Count == 0) {
                (redo ? Done : Undone).Add(g);
                PellenorUI.Toast(PellenorLive.S(redo ? "undo.note.noredo" : "undo.note.noundo", redo ? "That could not be done again" : "That could not be undone"), true);
                return;
            }
            // Running is set before any command is sent so every reply can be matched.
            Running = r;
            foreach (var c in cmds) vm.SendCommand(c);
        }

        /// <summary>
        /// The group moves to the opposite stack even when some parts failed; only a toast reports
        /// them.
        /// </summary>
        private static void EndRun() {
            var r = Running;
            Running = null;
            if (r == null) return;
            (r.Redo ? Done : Undone).Add(r.G);
            if (r.Failed > 0) PellenorUI.Toast(PellenorLive.S("undo.note.part", "Some of it could not be undone"), true);
        }

        /// <summary>
        /// Builds the inverse or repeat command for a single step; the same choices appear inline
        /// in Send.
        /// </summary>
        private static VMNetCommandBodyAbstract MakeCmd(VM vm, Step st, bool redo, bool second) {
            var to = redo ? st.To : st.From;
            bool free = to.Free || second;
            // The first try requests the recorded AskLift. A second try of a non-free spot uses
            // the recorded Lift if the object may lift, otherwise none; non-free placements never
            // get a lift.
            var lift = to.Free || !second ? to.AskLift : VMContext.PellenorMayLift(Find(vm, st.T) ?? vm.GetObjectById(st.T.Id)) ? to.Lift : (short)short.MinValue;
            if (!free) lift = (short)short.MinValue;
            if (st.K == Kind.Move) return new VMNetMoveObjectCmd { ObjectID = st.T.Id, x = to.X, y = to.Y, level = to.Level, dir = to.Dir, Free = free, Lift = lift, PellenorRow = PellenorPlantFence.IsBox(Find(vm, st.T)) };
            if (st.K == Kind.Buy && !redo) return new VMNetDeleteObjectCmd { ObjectID = st.T.Id, CleanupAll = true, PellenorRow = PellenorPlantFence.IsBox(Find(vm, st.T)) };
            if (st.K == Kind.Buy) return new VMNetBuyObjectCmd { GUID = st.T.Guid, x = st.To.X, y = st.To.Y, level = st.To.Level, dir = st.To.Dir, Free = st.To.Free, Lift = st.To.Free ? st.To.AskLift : (short)short.MinValue, TargetUpgradeLevel = st.Upgrade, Mode = st.Mode };
            if ((st.K == Kind.FromInventory && !redo) || (st.K == Kind.ToInventory && redo)) return new VMNetSendToInventoryCmd { ObjectPID = st.T.Pid };
            return new VMNetPlaceInventoryCmd { ObjectPID = st.T.Pid, x = to.X, y = to.Y, level = to.Level, dir = to.Dir, Free = free, Lift = lift, Mode = st.Mode };
        }

        /// <summary>
        /// Sends one step's command and parks the step in Pending until After or Tick resolves it;
        /// second is the free-placement retry.
        /// </summary>
        private static void Send(VM vm, Step st, bool redo, bool second = false) {
            VMNetCommandBodyAbstract cmd = null;
            if (st.K == Kind.Arch || st.K == Kind.Roof) {
                // Architecture steps are replayed as one layer command: x carries the diff
                // signature and y is 1 for redo and 0 for undo, the pair After reads back.
                if (st.K == Kind.Arch) cmd = new VMNetArchitectureCmd { Commands = new List<VMArchitectureCommand> { new VMArchitectureCommand { Type = VMArchitectureCommandType.Layer, x = st.A.Sig, y = redo ? 1 : 0, level = 1 } } };
                else cmd = new VMNetSetRoofCmd { Style = redo ? st.RoofTo : st.RoofFrom, Pitch = redo ? st.PitchTo : st.PitchFrom };
                Pending = new Wait { S = st, Redo = redo, Sig = Sig(cmd), At = Now };
                vm.SendCommand(cmd);
                return;
            }
            var to = redo ? st.To : st.From;
            bool free = to.Free || second;
            // Same lift rule as MakeCmd: AskLift first, then the recorded Lift on a free retry, if
            // allowed.
            var lift = to.Free || !second ? to.AskLift : VMContext.PellenorMayLift(Find(vm, st.T) ?? vm.GetObjectById(st.T.Id)) ? to.Lift : (short)short.MinValue;
            if (!free) lift = (short)short.MinValue;
            if (st.K == Kind.Move) {
                cmd = new VMNetMoveObjectCmd { ObjectID = st.T.Id, x = to.X, y = to.Y, level = to.Level, dir = to.Dir, Free = free, Lift = lift, PellenorRow = PellenorPlantFence.IsBox(Find(vm, st.T)) };
            } else if (st.K == Kind.Buy && !redo) {
                // Undoing a purchase deletes the object by ID with full cleanup.
                cmd = new VMNetDeleteObjectCmd { ObjectID = st.T.Id, CleanupAll = true, PellenorRow = PellenorPlantFence.IsBox(Find(vm, st.T)) };
            } else if (st.K == Kind.Buy) {
                // Redoing a purchase buys the GUID again at its To spot with its upgrade level and
                // purchase mode.
                cmd = new VMNetBuyObjectCmd { GUID = st.T.Guid, x = st.To.X, y = st.To.Y, level = st.To.Level, dir = st.To.Dir, Free = st.To.Free, Lift = st.To.Free ? st.To.AskLift : (short)short.MinValue, TargetUpgradeLevel = st.Upgrade, Mode = st.Mode };
            } else if ((st.K == Kind.FromInventory && !redo) || (st.K == Kind.ToInventory && redo)) {
                // Undoing a placement and redoing a send to inventory both return the object to
                // inventory by persist ID.
                cmd = new VMNetSendToInventoryCmd { ObjectPID = st.T.Pid };
            } else {
                cmd = new VMNetPlaceInventoryCmd { ObjectPID = st.T.Pid, x = to.X, y = to.Y, level = to.Level, dir = to.Dir, Free = free, Lift = lift, Mode = st.Mode };
            }
            // The signature is stored before sending so a reply raised during SendCommand can
            // already be matched.
            Pending = new Wait { S = st, Redo = redo, Sig = Sig(cmd), At = Now, Second = second };
            vm.SendCommand(cmd);
        }
    }
}
