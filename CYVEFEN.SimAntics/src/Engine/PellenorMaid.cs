using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using CYVEFEN.Content;
using CYVEFEN.Files.Formats.IFF;
using CYVEFEN.Files.Formats.IFF.Chunks;
using CYVEFEN.LotView.Model;
using CYVEFEN.SimAntics.Engine.Primitives;
using CYVEFEN.SimAntics.Entities;
using CYVEFEN.SimAntics.Model;
using CYVEFEN.SimAntics.NetPlay.Model.Commands;

namespace CYVEFEN.SimAntics.Engine
{
    //Services with Object parameter
    public static class PellenorMaid
    {
        public const ushort MaidServiceTest = 441;   //"service: a move object" of a service maid
        public const ushort GardenerServiceTest = 436;
        public const string MaidJobs = "Have Maid";
        public const string GardenerJobs = "Have Gardener";
        [ThreadStatic]
        public static bool Checking;
        public const int WanderTiles = 3;
        //Ticks before a fed object is fed again
        public const int FeedEvery = 1200;
        public const TTABFlags FeedFlag = (TTABFlags)(1 << 27);
        [ThreadStatic]
        private static int Now;
        public const TTABFlags InPlaceFlag = (TTABFlags)(1 << 26);
        private const TTABFlags ExternalRequestFlag = (TTABFlags)(1 << 28);
        //The object a walk is sent to
        private const uint GotoSpot = 0x000007C4;

        //Their own things: don't decide in the pie menu or ask their way
        public static bool IsServiceTest(ushort op) { return op == MaidServiceTest || op == GardenerServiceTest; }
        //The plants that want gardening: by file name, or by a "Have Gardener" interaction
        public static bool IsFlower(VMEntity e)
        {
            try
            {
                // A bin is never a plant, even when "flower" appears in its file name.
                if (!(e is VMGameObject) || IsBin(e)) return false;
                //Trash flowers are trash, not plants.
                string who = (e.Object?.Resource?.MainIff?.Filename ?? "").ToLowerInvariant();
                // Only the file name is matched, not its folders.
                int slash = who.LastIndexOfAny(new char[] { '/', '\\' });
                if (slash >= 0) who = who.Substring(slash + 1);
                if (who.Contains("flower") && !who.Contains("trashflower")) return true;
                TTAs strings = e.TreeTableStrings;
                TTAB table = e.TreeTable;
                if (strings == null || table == null) return false;
                foreach (TTABInteraction i in table.Interactions)
                {
                    string name = (strings.GetString((int)i.TTAIndex) ?? "").Trim();
                    if (name.StartsWith(GardenerJobs, StringComparison.OrdinalIgnoreCase)) return true;
                }
                return false;
            }
            catch (Exception) { return false; }
        }
        //What any staffing asks leaders of: a bin, a plant, a stove
        public static bool IsHelperPost(VMEntity e) { return IsBin(e) || IsFlower(e) || PellenorChef.IsStove(e); }
        //Which routine set a post's Job Staffing is found in
        public static string JobsOf(VMEntity post)
        {
            if (IsBin(post)) return MaidJobs;
            if (PellenorChef.IsStove(post)) return "Chef";
            // Anything that is neither a bin nor a stove is treated as a garden post.
            return GardenerJobs;
        }
        public static bool IsBin(VMEntity e)
        {
            try
            {
                if (!(e is VMGameObject)) return false;
                //Trash bins name themselves "trash" in their file name; trash
                //piles and trash flowers are the mess, not the bin.
                string who = (e.Object?.Resource?.MainIff?.Filename ?? "").ToLowerInvariant();
                int slash = who.LastIndexOfAny(new char[] { '/', '\\' });
                if (slash >= 0) who = who.Substring(slash + 1);
                // A trash pile or trash flower contains "trash" but is the mess, so it is rejected
                // before the general match.
                if (who.StartsWith("trashpile") || who.StartsWith("trashflower")) return false;
                if (who.Contains("trash")) return true;
                TTAs strings = e.TreeTableStrings;
                TTAB table = e.TreeTable;
                if (strings == null || table == null) return false;
                foreach (TTABInteraction i in table.Interactions)
                {
                    string name = (strings.GetString((int)i.TTAIndex) ?? "").Trim();
                    if (name.Equals("Empty Trash", StringComparison.OrdinalIgnoreCase)) return true;
                }
                return false;
            }
            catch (Exception) { return false; }
        }

        //Feeding: an interaction whose action tree is one of the feed trees.
        public static bool IsFeed(VMEntity obj, int interaction, VMContext ctx)
        {
            try
            {
                if (obj == null || obj.Object?.OBJ == null || obj.TreeTable == null) return false;
                foreach (JobKind k in KindsOf(obj, ctx, MaidJobs))
                    if (k.Feed && k.Push == interaction) return true;
            }
            catch (Exception) { }
            return false;
        }
        //Is this routine running under a feed a staff member was sent to do.
        public static bool Feeding(VMStackFrame context)
        {
            try
            {
                if (context.Thread == null || context.Thread.IsCheck) return false;
                VMQueuedAction a = context.Thread.ActiveAction;
                // Only the avatar that owns the thread, and only a staff member, counts. A player
                // running the same tree is not feeding.
                return a != null && (a.Flags & FeedFlag) != 0 && context.Caller is VMAvatar
                    && context.Caller.Thread == context.Thread && PellenorStaff.IsStaff(context.Caller);
            }
            catch (Exception) { return false; }
        }
        //When each fed object is due again, stamped when the maid is sent.
        private static ConditionalWeakTable<VM, Dictionary<short, int>> Fed = new ConditionalWeakTable<VM, Dictionary<short, int>>();
        private static void Given(VM vm, VMEntity obj, int interaction, int now)
        {
            // Example: a feed sent at tick 5000 is due again at tick 6200.
            if (IsFeed(obj, interaction, vm.Context)) Fed.GetOrCreateValue(vm)[obj.ObjectID] = now + FeedEvery;
        }

        //The jobs a post offers: each interaction under Job Staffing and the
        //interaction its routine pushes, plus the feed interactions found by
        //the label of their action tree.
        public static readonly string[] FeedTrees = new string[] { "Interaction - Feed", "Interaction - Feed Fish", "Interaction - Fill Food", "Interaction - Fill Bowl" };
        private struct JobKind { public uint Have; public int Push; public bool Feed; }
        private static Dictionary<string, JobKind[]> Kinds = new Dictionary<string, JobKind[]>();
        /// <summary>
        /// Results are cached per object GUID and job set, so every object of one type shares one
        /// list. An empty list is cached too, so types with no jobs are not searched again. The
        /// lock is dropped while computing, so two threads may both compute the same key; each
        /// writes its own result and the last write stays.
        /// </summary>
        private static JobKind[] KindsOf(VMEntity obj, VMContext ctx, string jobs)
        {
            uint guid = obj.Object.OBJ.GUID;
            // Example key: GUID 0x1A2B in 8 hex digits gives "00001A2B|Have Maid".
            string key = guid.ToString("X8") + "|" + jobs;
            lock (Kinds)
            {
                JobKind[] hit;
                if (Kinds.TryGetValue(key, out hit)) return hit;
            }
            List<JobKind> found = new List<JobKind>();
            try
            {
                TTAB table = obj.TreeTable;
                TTAs strings = obj.TreeTableStrings;
                if (table != null && strings != null)
                    foreach (TTABInteraction i in table.Interactions)
                    {
                        string name = strings.GetString((int)i.TTAIndex) ?? "";
                        if (name.Trim().StartsWith(jobs, StringComparison.OrdinalIgnoreCase))
                        {
                            int push = Pushed(obj, i.ActionFunction, ctx, 0, new HashSet<ushort>());
                            // A push that names an interaction this object does not have is not a
                            // job.
                            if (push >= 0 && table.InteractionByIndex.ContainsKey((uint)push))
                                found.Add(new JobKind { Have = i.TTAIndex, Push = push });
                        }
                    }
                //Feeds are found by the action tree's label. Maids only, and
                //never on a plant.
                if (table != null && jobs == MaidJobs && !IsFlower(obj))
                    foreach (TTABInteraction i in table.Interactions)
                    {
                        string tree = (obj.GetRoutineWithOwner(i.ActionFunction, ctx)?.routine?.Chunk as IffChunk)?.ChunkLabel ?? "";
                        // Chunk labels may carry trailing NUL characters that would stop the exact
                        // match against FeedTrees.
                        tree = tree.TrimEnd('\0').Trim();
                        if (Array.IndexOf(FeedTrees, tree) >= 0)
                            found.Add(new JobKind { Have = i.TTAIndex, Push = (int)i.TTAIndex, Feed = true });
                    }
            }
            catch (Exception) { }
            JobKind[] arr = found.ToArray();
            lock (Kinds) Kinds[key] = arr;
            return arr;
        }

        //The interaction a routine pushes, looking through the routines it
        //calls up to a few levels deep.
        private static int Pushed(VMEntity obj, ushort id, VMContext ctx, int depth, HashSet<ushort> seen)
        {
            // Depth 0 to 3 is searched, four routine levels at most. The seen set stops recursion
            // through routines that call each other.
            if (depth > 3 || !seen.Add(id)) return -1;
            VMRoutine routine = obj.GetRoutineWithOwner(id, ctx)?.routine;
            if (routine == null || routine.Instructions == null) return -1;
            // A push in the routine itself wins before any routine it calls is searched.
            foreach (VMInstruction inst in routine.Instructions)
            {
                VMPushInteractionOperand push = inst.Operand as VMPushInteractionOperand;
                if (push != null) return push.Interaction;
            }
            foreach (VMInstruction inst in routine.Instructions)
            {
                //only calls into other routines, never the service tests
                if (inst.Opcode < 256 || IsServiceTest(inst.Opcode)) continue;
                int found = Pushed(obj, inst.Opcode, ctx, depth + 1, seen);
                if (found >= 0) return found;
            }
            return -1;
        }
        //Would the interaction's check tree pass for the maid. Her registers,
        //the random seed and her housemate status are restored afterwards.
        internal static bool Passes(VM vm, VMAvatar maid, VMQueuedAction a)
        {
            if (a == null) return false;
            if (a.CheckRoutine == null) return true;
            VMThread t = maid.Thread;
            // Copies are taken before evaluating because check trees may write temp registers and
            // locals that her current routine still relies on.
            short[] regs = (short[])t.TempRegisters.Clone();
            int[] locals = (int[])t.TempXL.Clone();
            ulong seed = vm.Context.RandomSeed;
            short was = maid.GetPersonData(VMPersonDataVariable.IsHousemate);
            if (was <= 0) maid.SetPersonData(VMPersonDataVariable.IsHousemate, 1);
            // Checking is per thread. It is true only while this evaluation runs, and the finally
            // block always clears it, even when the check throws.
            Checking = true;
            try
            {
                VMStackFrame frame = new VMStackFrame
                {
                    Caller = maid,
                    Callee = a.Callee,
                    CodeOwner = a.CodeOwner,
                    StackObject = a.StackObject,
                    Routine = a.CheckRoutine,
                    Args = new short[4]
                };
                return VMThread.EvaluateCheck(vm.Context, maid, frame, null, new List<VMPieMenuInteraction>()) == VMPrimitiveExitCode.RETURN_TRUE;
            }
            catch (Exception) { return false; }
            finally
            {
                Checking = false;
                if (maid.GetPersonData(VMPersonDataVariable.IsHousemate) != was)
                    maid.SetPersonData(VMPersonDataVariable.IsHousemate, was);
                Array.Copy(regs, t.TempRegisters, regs.Length);
                Array.Copy(locals, t.TempXL, locals.Length);
                // The seed goes back as it was, so a check that draws random numbers leaves every
                // later draw unchanged.
                vm.Context.RandomSeed = seed;
            }
        }
        //The interaction the staff member should bring to a post, or -1: the
        //first job kind whose checks pass.
        private static int Needed(VM vm, VMAvatar maid, VMEntity obj, string jobs)
        {
            if (jobs == MaidJobs)
            {
                if (!MayClean(vm, obj)) return -1;
            }
            foreach (JobKind k in KindsOf(obj, vm.Context, jobs))
            {
                if (k.Feed)
                {
                    //A fed object waits until its feed interval has passed
                    Dictionary<short, int> fed; int due;
                    if (Fed.TryGetValue(vm, out fed) && fed.TryGetValue(obj.ObjectID, out due))
                    { if (due > Now) continue; fed.Remove(obj.ObjectID); }
                    if (Passes(vm, maid, obj.GetAction(k.Push, maid, vm.Context, false))) return k.Push;
                    continue;
                }
                // A normal job needs both the Job Staffing interaction and the interaction it
                // pushes to pass for her.
                if (Passes(vm, maid, obj.GetAction((int)k.Have, maid, vm.Context, false))
                    && Passes(vm, maid, obj.GetAction(k.Push, maid, vm.Context, false))) return k.Push;
            }
            return -1;
        }

        //Is any maid or gardener staffed on this lot.
        public static bool MaidOnLot(VM vm)
        {
            bool maid, gardener;
            PellenorChef.Staffed(vm, out maid, out gardener);
            return maid || gardener;
        }

        private static bool Player(VMEntity e) { return e is VMAvatar && !PellenorStaff.IsStaff(e); }

        //Food "Clean Up" is not for players while staff is on the lot.
        public static bool NotForPlayers(VM vm, VMEntity sim, VMQueuedAction action)
        {
            try
            {
                if (!Player(sim) || action == null || !PellenorChef.IsFood(action.Callee)) return false;
                if (!string.Equals((action.Name ?? "").Trim(), "Clean Up", StringComparison.OrdinalIgnoreCase)) return false;
                return MaidOnLot(vm);
            }
            catch (Exception) { return false; }
        }
        //Same when a player finishes their plate: the "leave plate?" routine
        //is the staff's job while staff is on the lot.
        public static bool LeavePlate(VMStackFrame frame, ushort opcode)
        {
            try
            {
                // The opcode test runs before the label lookup, so only that one routine pays for
                // the resource lookup.
                if (opcode != 4194 || !Player(frame.Caller)) return false;
                GameObjectResource res = frame.CodeOwner?.Resource;
                if (res == null) return false;
                if (res.Get<BHAV>(opcode)?.ChunkLabel != "leave plate?") return false;
                return MaidOnLot(frame.VM);
            }
            catch (Exception) { return false; }
        }

        //Some objects only need cleaning in a certain state: dirty plates
        //with no chef on the lot, newspapers at dirt level 800 and up, and
        //buffets whose head object says so.
        public static bool MayClean(VM vm, VMEntity obj)
        {
            try
            {
                // A food item is cleanable only when it is a dirty plate, and only while no chef
                // is on the lot.
                if (PellenorChef.IsFood(obj)) return PellenorChef.DirtyPlate(obj) && !PellenorChef.ChefOnLot(vm);
                string who = (obj.Object?.Resource?.MainIff?.Filename ?? "").ToLowerInvariant();
                int slash = who.LastIndexOfAny(new char[] { '/', '\\' });
                if (slash >= 0) who = who.Substring(slash + 1);
                if (who.StartsWith("newspaper"))
                    return obj.GetValue(VMStackObjectVariable.DirtyLevel) >= 800;
                if (who.StartsWith("buffet"))
                {
                    short head = obj.GetAttribute(2);
                    VMEntity me = head > 0 ? vm.GetObjectById(head) : null;
                    // When attribute 2 names a head object, attribute 5 is read from the head;
                    // otherwise from the buffet itself.
                    return (me ?? obj).GetAttribute(5) == 1;
                }
            }
            catch (Exception) { }
            // Objects with no special rule, and any exception while checking, allow cleaning.
            return true;
        }

        /// <summary>
        /// This is squared distance in position units, with one floor level counted as 128 units.
        /// Example: same x and y, one level apart, gives 128 * 128 = 16384.
        /// </summary>
        private static int Dist2(VMEntity a, VMEntity b)
        {
            int dx = a.Position.x - b.Position.x, dy = a.Position.y - b.Position.y;
            int dl = (a.Position.Level - b.Position.Level) * 16 * 8;
            return dx * dx + dy * dy + dl * dl;
        }
        //Every post she can be sent to, leaders only, skipping decor that is not a plant.
        private static IEnumerable<VMEntity> Leaders(VM vm)
        {
            foreach (VMEntity obj in vm.Entities)
            {
                if (!(obj is VMGameObject) || obj.Dead || obj.Position == LotTilePos.OUT_OF_WORLD) continue;
                // Only the interaction group leader of a multitile object counts, and nothing
                // carried by an avatar.
                if ((obj.MultitileGroup?.GetInteractionGroupLeader(obj) ?? obj) != obj || obj.Container is VMAvatar) continue;
                if (PellenorDecor.IsDecor(vm, obj) && !IsFlower(obj)) continue;
                yield return obj;
            }
        }
        //The "Sit" interaction of an object, or -1
        private static int SitOf(VMEntity obj)
        {
            if (obj.TreeTable == null || obj.TreeTableStrings == null) return -1;
            foreach (TTABInteraction i in obj.TreeTable.Interactions)
            {
                string name = (obj.TreeTableStrings.GetString((int)i.TTAIndex) ?? "").Trim();
                if (name.Equals("Sit", StringComparison.OrdinalIgnoreCase)) return (int)i.TTAIndex;
            }
            return -1;
        }

        //Hand the maid one of her own interactions as though the player clicked
        //it through the pie menu.
        public static bool Do(VM vm, VMAvatar sim, VMEntity obj, int interaction, bool inPlace = false)
        {
            try
            {
                VMQueuedAction a = obj.GetAction(interaction, sim, vm.Context, false, null);
                if (a == null) return false;
                // The three custom flags are distinct bits. Other routines read them through
                // ActiveAction, in InPlace and Feeding.
                a.Flags |= ExternalRequestFlag;
                if (inPlace) a.Flags |= InPlaceFlag;
                if (IsFeed(obj, interaction, vm.Context)) a.Flags |= FeedFlag;
                a.Priority = 50;
                sim.Thread.EnqueueAction(a);
                return true;
            }
            catch (Exception) { return false; }
        }

        //An in-place job: turn the staff member to face the stack object
        //instead of routing to it.
        public static bool InPlace(VMStackFrame context)
        {
            try
            {
                if (context.Thread == null || context.Thread.IsCheck) return false;
                VMQueuedAction a = context.Thread.ActiveAction;
                if (a == null || (a.Flags & InPlaceFlag) == 0) return false;
                VMAvatar maid = context.Caller as VMAvatar;
                if (maid == null || maid.Thread != context.Thread || !PellenorStaff.IsStaff(maid)) return false;
                if (context.StackObject == null) return false;
                // Atan2(dx, -dy) gives 0 for an object straight north, that is with smaller y, and
                // half pi for one straight east.
                maid.RadianDirection = (float)Math.Atan2(
                    context.StackObject.Position.x - maid.Position.x,
                    -(context.StackObject.Position.y - maid.Position.y));
                return true;
            }
            catch (Exception) { return false; }
        }

        //Where a maid can stand up to this post: empty tiles within max of
        //it, closest first, then by tile x and y; at most ten.
        private static List<LotTilePos> Around(VM vm, VMEntity obj, int max)
        {
            List<KeyValuePair<int, LotTilePos>> tiles = new List<KeyValuePair<int, LotTilePos>>();
            int tx = obj.Position.TileX, ty = obj.Position.TileY;
            for (int dy = -max; dy <= max; dy++)
                for (int dx = -max; dx <= max; dx++)
                {
                    if (dx == 0 && dy == 0) continue;
                    LotTilePos p = LotTilePos.FromBigTile((short)(tx + dx), (short)(ty + dy), obj.Position.Level);
                    if (p.TileX < 1 || p.TileY < 1 || p.TileX >= vm.Context.Architecture.Width - 1
                        || p.TileY >= vm.Context.Architecture.Height - 1) continue;
                    List<VMEntity> taken = vm.Context.ObjectQueries.GetObjectsAt(p);
                    if (taken != null && taken.Count > 0) continue;
                    tiles.Add(new KeyValuePair<int, LotTilePos>(dx * dx + dy * dy, p));
                }
            return tiles.OrderBy(k => k.Key).ThenBy(k => k.Value.TileX).ThenBy(k => k.Value.TileY).Select(k => k.Value).Take(10).ToList();
        }

        //The maid stands up: cancel every queued "Sit" on another object.
        public static void GetUp(VMAvatar sim)
        {
            try
            {
                List<VMQueuedAction> queued = sim.Thread.Queue.ToList();
                foreach (VMQueuedAction a in queued)
                {
                    if (a.Callee == sim || a.Callee == null) continue;
                    // The top bit of InteractionNumber is masked off before comparing with the Sit
                    // index.
                    if (SitOf(a.Callee) != (a.InteractionNumber & 0x7FFFFFFF)) continue;
                    sim.Thread.CancelAction(a.UID);
                }
            }
            catch (Exception) { }
        }

        //Walk to a tile: place a goto object there and push its "Walk Here".
        public static void Walk(VM vm, VMAvatar sim, short x, short y, sbyte level)
        {
            try
            {
                // With a full queue the walk is dropped, so no goto object is left behind.
                if (sim.Thread.Queue.Count >= VMThread.MAX_USER_ACTIONS) return;
                VMEntity at = vm.Context.CreateObjectInstance(GotoSpot, LotTilePos.FromBigTile(x, y, level), Direction.NORTH)?.Objects?.FirstOrDefault();
                if (at == null) return;
                // A goto object that could not be placed on the lot is deleted again and no walk
                // is pushed.
                if (at.Position == LotTilePos.OUT_OF_WORLD) { at.Delete(true, vm.Context); return; }
                // Interaction 2 is used when the goto object has no "Walk Here" entry.
                int to = 2;
                if (at.TreeTable != null && at.TreeTableStrings != null)
                    foreach (TTABInteraction i in at.TreeTable.Interactions)
                        if ((at.TreeTableStrings.GetString((int)i.TTAIndex) ?? "").Trim().Equals("Walk Here", StringComparison.OrdinalIgnoreCase))
                        { to = (int)i.TTAIndex; break; }
                at.PushUserInteraction(to, sim, vm.Context, false, new short[4]);
            }
            catch (Exception) { }
        }

        private static bool Has(VMAvatar s, short obj)
        {
            return obj != 0 && s.Thread.Queue.Any(q => q.Callee != null && q.Callee.ObjectID == obj);
        }
        private static bool IsGoto(VMEntity e)
        {
            // This is the same GUID as GotoSpot.
            return e?.Object?.OBJ != null && e.Object.OBJ.GUID == 0x000007C4;
        }
        private static bool Walking(VMAvatar s)
        {
            return s.Thread.Queue.Any(q => IsGoto(q.Callee));
        }

        public static void Step(VM vm, VMAvatar s, VMEntity bin, int now, List<VMAvatar> maids)
        {
            string jobs = JobsOf(bin);
            Now = now;
            Dictionary<short, Job> all = Jobs.GetOrCreateValue(vm);
            Job job;
            if (!all.TryGetValue(s.ObjectID, out job)) { job = new Job(); all[s.ObjectID] = job; }
            // Skip entries whose tick has passed are dropped, so those posts can be chosen again.
            foreach (short dead in job.Skip.Where(p => p.Value <= now).Select(p => p.Key).ToList()) job.Skip.Remove(dead);

            //Mid-job: while the interaction is still queued, it is hers.
            if (job.Target != 0)
            {
                if (Has(s, job.Target))
                {
                    //The gardener queues her next plant while working on this one.
                    if (jobs == GardenerJobs) QueueNext(vm, s, job, all, maids, jobs, now);
                    return;
                }
                //Something else is still ahead of her in the queue.
                if (s.Thread.Queue.Any(q => q.Callee != null && q.Callee != s && !IsGoto(q.Callee) && (job.Next == 0 || q.Callee.ObjectID != job.Next)))
                    return;
                //The job is gone from her queue: does the target still need her?
                VMEntity screen = vm.GetObjectById(job.Target);
                int need = screen != null ? (jobs == "Chef" ? PellenorChef.Still(vm, s, bin, screen) : Needed(vm, s, screen, jobs)) : -1;
                // A gardener who already has her next plant queued comes back to this one
                // afterwards, instead of walking to it now.
                if (need >= 0 && jobs == GardenerJobs && !job.InPlaceDone && job.Next != 0 && Has(s, job.Next))
                {
                    //Come back to it once the next plant is done.
                    job.Later = job.Target;
                }
                else if (need >= 0 && jobs == GardenerJobs && !job.InPlaceDone)
                {
                    //Not reached: walk to a free tile beside it and work from there.
                    job.Reach = job.Target;
                    job.ReachPush = need;
                    job.ReachTiles = Around(vm, screen, 4);
                    job.ReachI = -1;
                    job.ReachSince = 0;
                    job.Target = 0;
                }
                else if (need >= 0)
                {
                    //Still not done: skip it for a while, longer after each failure.
                    int was; job.Fails.TryGetValue(job.Target, out was); was++; job.Fails[job.Target] = was;
                    // The backoff grows with each failure and is capped: 60 ticks after the first,
                    // 120 after the second, and 900 from the fifteenth on.
                    job.Skip[job.Target] = now + Math.Min(900, 60 * was);
                }
                else
                {
                    job.Fails.Remove(job.Target);
                }
                job.Target = 0;
                job.NextScan = 0;
                job.InPlaceDone = false;
                if (job.Next != 0)
                {
                    //The next job is already queued: it becomes the target.
                    short nx = job.Next;
                    job.Next = 0;
                    // The queued next job becomes the target only if it is still in her queue.
                    // Otherwise the scan below looks afresh.
                    if (Has(s, nx)) { job.Target = nx; job.Started = now; job.Seat = 0; return; }
                }
            }

            //A job put off for later: reach it now if it still needs her.
            if (job.Reach == 0 && job.Later != 0)
            {
                VMEntity later = vm.GetObjectById(job.Later);
                job.Later = 0;
                int lneed = later != null ? Needed(vm, s, later, jobs) : -1;
                if (lneed >= 0)
                {
                    job.Reach = later.ObjectID;
                    job.ReachPush = lneed;
                    job.ReachTiles = Around(vm, later, 4);
                    job.ReachI = -1;
                    job.ReachSince = 0;
                }
            }
            if (job.Reach != 0)
            {
                VMEntity far = vm.GetObjectById(job.Reach);
                if (far == null || Needed(vm, s, far, jobs) < 0) { job.Reach = 0; return; }
                //Let the current walk go on for a while before the next step.
                if (Walking(s) && now - job.ReachSince < 25) return;
                int d = Dist2(s, far);
                // Near means the same level and at most 64 position units away in a straight line.
                bool near = s.Position.Level == far.Position.Level && d <= 64 * 64;
                if (job.ReachI >= 0)
                {
                    // She stops when she is near or when no tiles are left. Running out of tiles
                    // counts as a failure for the backoff below.
                    if (near || job.ReachI + 1 >= job.ReachTiles.Count)
                    {
                        if (near)
                        {
                            job.Target = job.Reach;
                            job.Started = now;
                            job.InPlaceDone = true;
                            job.Reach = 0;
                            vm.SendCommand(new VMNetPellenorStaffCmd { Kind = 7, Target = s.ObjectID, Other = far.ObjectID, Interaction = (short)job.ReachPush });
                            return;
                        }
                        int was; job.Fails.TryGetValue(job.Reach, out was); was++; job.Fails[job.Reach] = was;
                        job.Skip[job.Reach] = now + Math.Min(900, 60 * was);
                        job.Reach = 0;
                        return;
                    }
                }
                if (job.ReachTiles == null || job.ReachTiles.Count == 0)
                { job.Skip[job.Reach] = now + 300; job.Reach = 0; return; }
                job.ReachI++;
                job.ReachSince = now;
                LotTilePos spot = job.ReachTiles[job.ReachI];
                // For this command Other and Interaction carry the tile x and y.
                vm.SendCommand(new VMNetPellenorStaffCmd { Kind = 6, Target = s.ObjectID, Other = spot.TileX, Interaction = spot.TileY, Level = spot.Level });
                return;
            }

            if (now >= job.NextScan)
            {
                // A full scan runs at most every 3 ticks.
                job.NextScan = now + 3;
                HashSet<short> others = new HashSet<short>();
                // Posts that other staff are working on or have queued next are excluded, so two
                // staff never go for one post.
                foreach (VMAvatar m in maids)
                    if (m != s && all.TryGetValue(m.ObjectID, out Job oj)) { if (oj.Target != 0) others.Add(oj.Target); if (oj.Next != 0) others.Add(oj.Next); }
                //The kitchen staff job has its own finder (cook, take, serve, wash)
                if (jobs == "Chef" && PellenorChef.Find(vm, s, bin, e => !others.Contains(e.ObjectID) && !job.Skip.ContainsKey(e.ObjectID), out VMEntity c, out int need, out byte ck))
                {
                    job.Target = c.ObjectID; job.Started = now; job.Seat = 0;
                    vm.SendCommand(new VMNetPellenorStaffCmd { Kind = ck == 1 ? (byte)8 : (byte)5, Target = s.ObjectID, Other = c.ObjectID, Interaction = (short)need });
                    return;
                }
                VMEntity pick = null;
                int pickPush = -1;
                List<VMEntity> cands = Leaders(vm).Where(e => !others.Contains(e.ObjectID) && !job.Skip.ContainsKey(e.ObjectID) && KindsOf(e, vm.Context, jobs).Length > 0)
                    .OrderBy(e => Dist2(s, e)).ThenBy(e => e.ObjectID).ToList();
                foreach (VMEntity cand in jobs == "Chef" ? new List<VMEntity>() : cands)
                {
                    if (cand.IsInUse(vm.Context, true)) continue;
                    int push = Needed(vm, s, cand, jobs);
                    if (push < 0) continue;
                    pick = cand; pickPush = push;
                    break;
                }
                if (pick != null)
                {
                    job.Target = pick.ObjectID;
                    job.Started = now;
                    job.Seat = 0;
                    // The feed time is stamped when she is sent, not when the feed finishes.
                    if (jobs == MaidJobs) Given(vm, pick, pickPush, now);
                    vm.SendCommand(new VMNetPellenorStaffCmd { Kind = 5, Target = s.ObjectID, Other = pick.ObjectID, Interaction = (short)pickPush });
                    return;
                }
            }

            //Nothing to do: take a seat, or wander
            if (job.Seat != 0)
            {
                if (s.Container != null || Has(s, job.Seat)) return;
                //The chair never seated her: skip it for a while
                if (now - job.SeatTried < 20) job.Skip[job.Seat] = now + 120;
                job.Seat = 0;
            }
            if (Walking(s)) return;
            if (s.Container != null) return;
            HashSet<short> taken = new HashSet<short>();
            foreach (VMAvatar m in maids)
                if (m != s && all.TryGetValue(m.ObjectID, out Job oj2)) { if (oj2.Seat != 0) taken.Add(oj2.Seat); }
            //...and the chair a laptop in use is on
            foreach (VMEntity lap in vm.Entities.Where(e => PellenorStaff.IsLaptop(e) && PellenorStaff.HasLook(e)).ToList())
            {
                VMEntity chair = PellenorStaff.Chair(vm, lap, out int unused);
                if (chair != null) taken.Add(chair.ObjectID);
            }
            VMEntity seat = null; int sitAt = -1; int sitDist = int.MaxValue;
            foreach (VMEntity leader in Leaders(vm))
            {
                if (taken.Contains(leader.ObjectID) || job.Skip.ContainsKey(leader.ObjectID)) continue;
                // Seats are ranked by distance to her post, not to her. The strict comparison
                // keeps the earlier seat on a tie.
                int d = Dist2(bin, leader);
                if (d >= sitDist) continue;
                int sit = SitOf(leader);
                if (sit < 0) continue;
                if (leader.IsInUse(vm.Context, true)) continue; //another sim's chair
                seat = leader; sitAt = sit; sitDist = d;
            }
            if (seat != null)
            {
                job.Seat = seat.ObjectID;
                job.SeatTried = now;
                vm.SendCommand(new VMNetPellenorStaffCmd { Kind = 1, Target = s.ObjectID, Other = seat.ObjectID, Interaction = (short)sitAt });
                return;
            }
            if (now < job.NextWander) return;
            // The seed depends only on the tick and her ObjectID, so the same tick gives the same
            // wander.
            Random rnd = new Random(now * 7919 + s.ObjectID);
            // The next wander comes 12 to 25 ticks later.
            job.NextWander = now + 12 + rnd.Next(14);
            //A wander must stay in the post's room
            short wx = 0, wy = 0;
            // Twelve random tiles within 3 of the post are tried. If none is in the post's room,
            // she does not wander this time.
            for (int k = 0; k < 12; k++)
            {
                wx = (short)(bin.Position.TileX + rnd.Next(-WanderTiles, WanderTiles + 1));
                wy = (short)(bin.Position.TileY + rnd.Next(-WanderTiles, WanderTiles + 1));
                if (PellenorStaff.SameRoom(vm, bin, wx, wy)) break;
                if (k == 11) return;
            }
            vm.SendCommand(new VMNetPellenorStaffCmd { Kind = 6, Target = s.ObjectID, Other = wx, Interaction = wy, Level = bin.Position.Level });
        }

        //Queue the next job while the current one is still running: the
        //nearest post to the current target that needs her.
        private static void QueueNext(VM vm, VMAvatar s, Job job, Dictionary<short, Job> all, List<VMAvatar> maids, string jobs, int now)
        {
            if (job.Later != 0) return;
            if (job.Next != 0)
            {
                if (Has(s, job.Next)) return;
                job.Next = 0; //left without it; look again
            }
            if (now < job.NextScan2 || s.Thread.Queue.Count >= VMThread.MAX_USER_ACTIONS - 1) return;
            job.NextScan2 = now + 3;
            VMEntity from = vm.GetObjectById(job.Target) ?? s;
            HashSet<short> others = new HashSet<short>() { job.Target };
            foreach (VMAvatar m in maids)
                if (m != s && all.TryGetValue(m.ObjectID, out Job oj)) { if (oj.Target != 0) others.Add(oj.Target); if (oj.Next != 0) others.Add(oj.Next); }
            // Candidates are ranked by distance to the current target, so she moves on from where
            // she will be standing.
            foreach (VMEntity cand in Leaders(vm).Where(e => !others.Contains(e.ObjectID) && !job.Skip.ContainsKey(e.ObjectID) && KindsOf(e, vm.Context, jobs).Length > 0)
                .OrderBy(e => Dist2(from, e)).ThenBy(e => e.ObjectID).ToList())
            {
                if (cand.IsInUse(vm.Context, true)) continue;
                int push = Needed(vm, s, cand, jobs);
                if (push < 0) continue;
                job.Next = cand.ObjectID;
                vm.SendCommand(new VMNetPellenorStaffCmd { Kind = 5, Target = s.ObjectID, Other = cand.ObjectID, Interaction = (short)push });
                return;
            }
        }

        /// <summary>
        /// Job records are keyed by ObjectID per VM and stay until this removes them.
        /// </summary>
        public static void Forget(VM vm, short maid)
        {
            Dictionary<short, Job> all;
            if (Jobs.TryGetValue(vm, out all)) all.Remove(maid);
        }

        /// <summary>
        /// Skip maps a post to the tick until which it is ignored. Fails counts consecutive
        /// failures per post, for the backoff.
        /// </summary>
        private class Job
        {
            public short Target;
            public short Seat;
            public int Started;
            public int NextScan;
            public int NextWander;
            public int SeatTried;
            public short Reach;
            public int ReachI;
            public int ReachSince;
            public int ReachPush;
            public List<LotTilePos> ReachTiles;
            public bool InPlaceDone;
            public short Next;
            public short Later;
            public int NextScan2;
            public Dictionary<short, int> Skip = new Dictionary<short, int>();
            public Dictionary<short, int> Fails = new Dictionary<short, int>();
        }

        private static ConditionalWeakTable<VM, Dictionary<short, Job>> Jobs = new ConditionalWeakTable<VM, Dictionary<short, Job>>();
    }
}
