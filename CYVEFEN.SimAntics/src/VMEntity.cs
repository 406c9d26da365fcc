/*
 * Holds one lot entity, an object or a sim, with its content links, attributes, object values and
 * slot contents. The constructor pulls the tree table, its strings, slots and entry points from
 * the object's resource and seeds the Flags and WallPlacementFlags values. Once Attach has given
 * it a context, the Position setter keeps the context's tile index in step and carries contained
 * entities along; before Attach, moves are not indexed. SetPosition checks bounds, walls and
 * overlap before assigning, Delete takes apart group, slot and VM links, and GetAction builds
 * queued actions from the tree table and routines found by GetRoutineWithOwner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CYVEFEN.Content;
using CYVEFEN.Files.Formats.IFF.Chunks;
using CYVEFEN.HIT;
using CYVEFEN.LotView.Components;
using CYVEFEN.LotView.Model;
using CYVEFEN.SimAntics.Engine;
using CYVEFEN.SimAntics.Entities;
using CYVEFEN.SimAntics.Model;
using CYVEFEN.SimAntics.Model.Routing;
using CYVEFEN.SimAntics.Model.TSOPlatform;

namespace CYVEFEN.SimAntics
{
    /// <summary>
    /// Anything on the lot: an object or a sim. Holds its content, place, attributes, object
    /// values, slots and thread.
    /// </summary>
    public abstract class VMEntity
    {
        public GameObject Object;
        public OBJD MasterDefinition;
        public short ObjectID;
        public uint PersistID;
        public VMMultitileGroup MultitileGroup;
        public VMEntity Container;
        public short ContainerSlot = -1;
        public bool Dead;
        public bool GhostImage;
        public Direction Direction = Direction.NORTH;
        public OBJfFunctionEntry[] EntryPoints = new OBJfFunctionEntry[0];
        public SLOT Slots;
        public TTAB TreeTable;
        public TTAs TreeTableStrings;
        public VMPlatformState PlatformState;
        public VMThread Thread;
        public EntityComponent WorldUI;
        public string Name = "";
        /// <summary>Height above the floor an item stands at (0 on the floor).</summary>
        public short PellenorLift;
        /// <summary>The counter a plate was taken from, and its slot there.</summary>
        public short PellenorEatFrom;
        public int PellenorEatSlot;
        /// <summary>The upgrade level whose tuning the object runs with.</summary>
        public int TuningLevel;

        /// <summary>
        /// Static, so shared by all entities: how many entries of the sound player's Played list
        /// PellenorSoundTake has already reported.
        /// </summary>
        private static int PellenorSoundsTaken;

        /// <summary>
        /// Starts empty and grows only through SetAttribute; reads past the end give 0.
        /// </summary>
        protected short[] Attributes = new short[0];
        /// <summary>
        /// Indexed by the enum value; GetValue and SetValue do no bounds check, so a value outside
        /// 0..Count-1 throws IndexOutOfRangeException.
        /// </summary>
        protected short[] ObjectData = new short[(int)VMStackObjectVariable.Count];
        /// <summary>
        /// Indexed by slot number; it can hold null gaps left by ClearSlot or by the padding in
        /// PlaceInSlot.
        /// </summary>
        protected List<VMEntity> Contained = new List<VMEntity>();
        private LotTilePos _Position = LotTilePos.OUT_OF_WORLD;
        /// <summary>
        /// Null until Attach; while null, Position changes never reach the tile index.
        /// </summary>
        private VMContext Ctx;

        protected VMEntity(GameObject obj)
        {
            Object = obj;
            // A null object leaves every field at its default, with an empty Name.
            if (obj == null) return;
            Name = obj.OBJ?.ChunkLabel ?? "";
            var res = obj.Resource;
            // Without a resource or OBJD there is no tree table, slots or entry points, and Flags
            // and WallPlacementFlags stay 0.
            if (res == null || obj.OBJ == null) return;
            TreeTable = res.Get<TTAB>(obj.OBJ.TreeTableID);
            TreeTableStrings = res.Get<TTAs>(obj.OBJ.TreeTableID);
            Slots = res.Get<SLOT>(obj.OBJ.SlotID);
            EntryPoints = obj.OBJ.EntryPoints ?? new OBJfFunctionEntry[0];
            // SetPosition reads these two through GetValue for its wall check.
            ObjectData[(int)VMStackObjectVariable.Flags] = (short)obj.OBJ.Flags;
            ObjectData[(int)VMStackObjectVariable.WallPlacementFlags] = (short)obj.OBJ.WallPlacementFlags;
        }

        public VMPlatformState TSOState
        {
            get { return PlatformState; }
        }

        public float RadianDirection
        {
            // Each direction is one bit, so log2 of its value gives a step of 0..7 eighths of a
            // turn; a direction of value 4 gives 2 × π/4 = π/2.
            get { return (float)(Math.Log((int)Direction, 2) * Math.PI / 4); }
            set
            {
                // Rounds to the nearest eighth of a turn and wraps into 0..7, the second modulo
                // handling negatives: -π/4 rounds to -1, giving (-1 % 8 + 8) % 8 = 7 and the
                // direction 1 << 7 = 128.
                int step = ((int)Math.Round(value / (Math.PI / 4)) % 8 + 8) % 8;
                Direction = (Direction)(1 << step);
            }
        }

        /// <summary>Setting the position moves the entity (and what it holds) at once.</summary>
        public LotTilePos Position
        {
            get { return _Position; }
            set
            {
                // The index is updated before _Position is overwritten, as Move needs the old
                // position to take the entity off its old tile.
                if (Ctx != null) Ctx.ObjectQueries.Move(this, _Position, value);
                _Position = value;
                // Each contained item goes through its own setter, so its index entry and its own
                // contents follow too; empty slots are skipped.
                foreach (var c in Contained) if (c != null) c.Position = value;
            }
        }

        public void Attach(VMContext context)
        {
            Ctx = context;
            // Puts the current position into the index; coming from OUT_OF_WORLD nothing is
            // removed, and Move's Contains check keeps a second Attach from listing it twice.
            context.ObjectQueries.Move(this, LotTilePos.OUT_OF_WORLD, _Position);
        }

        public short GetAttribute(int index)
        {
            return index >= 0 && index < Attributes.Length ? Attributes[index] : (short)0;
        }

        public void SetAttribute(int index, short value)
        {
            if (index < 0) return;
            // Grows the array to index+1, new entries reading 0; negative indices are ignored.
            if (index >= Attributes.Length) Array.Resize(ref Attributes, index + 1);
            Attributes[index] = value;
        }

        public short GetValue(VMStackObjectVariable v)
        {
            return ObjectData[(int)v];
        }

        public void SetValue(VMStackObjectVariable v, short value)
        {
            ObjectData[(int)v] = value;
        }

        public void UpdateTuning(VM vm)
        {
            // Takes UpgradeLevel only when PlatformState is a VMTSOObjectState, otherwise 0.
            TuningLevel = (PlatformState as VMTSOObjectState)?.UpgradeLevel ?? 0;
        }

        /// <summary>The content GUID an object stands in for.</summary>
        public static uint PellenorActsAs(OBJD def)
        {
            // The definition's own GUID, or 0 for a null definition.
            return def == null ? 0 : def.GUID;
        }

        /// <summary>The sound events played since the last take, for the perf log.</summary>
        public static string PellenorSoundTake()
        {
            // Reports only entries past the stored count, then stores the new count: with 5 played
            // and 3 taken, 2 are listed and 5 is kept. If Played has shrunk, Skip yields nothing.
            var played = HITVM.Get().Played;
            var since = played.Skip(PellenorSoundsTaken).ToList();
            PellenorSoundsTaken = played.Count;
            return "sounds=" + since.Count + (since.Count > 0 ? " " + string.Join(",", since) : "");
        }

        public int TotalSlots()
        {
            List<SLOTItem> list = null;
            // The SLOT list stored under key 0 gives the defined slots; the larger of that and
            // Contained.Count is returned, so 3 defined slots with 5 contained items gives 5.
            int slots = (Slots != null && Slots.Slots != null && Slots.Slots.TryGetValue(0, out list)) ? list.Count : 0;
            return Math.Max(slots, Contained.Count);
        }

        public VMEntity GetSlot(int slot)
        {
            // Null both for an empty slot and for an index out of range.
            return slot >= 0 && slot < Contained.Count ? Contained[slot] : null;
        }

        public bool PlaceInSlot(VMEntity obj, int slot, bool cleanOld, VMContext context)
        {
            // Rejects a null object, a negative slot and placing an entity in itself.
            if (obj == null || slot < 0 || obj == this) return false;
            var old = GetSlot(slot);
            if (old != null && old != obj)
            {
                // An occupied slot without cleanOld fails with nothing changed.
                if (!cleanOld) return false;
                // The old occupant is deleted together with its group and contents.
                old.Delete(true, context);
            }
            // Detaching from any previous container first keeps the object listed in one slot
            // only.
            if (obj.Container != null) obj.Container.ClearSlot(obj);
            while (Contained.Count <= slot) Contained.Add(null);
            Contained[slot] = obj;
            obj.Container = this;
            obj.ContainerSlot = (short)slot;
            // Goes through the Position setter, so the index and the object's own contents follow.
            obj.Position = Position;
            return true;
        }

        public void ClearSlot(VMEntity obj)
        {
            // Only the first match is cleared, and to null rather than removed, so other items
            // keep their slot numbers.
            int i = Contained.IndexOf(obj);
            if (i >= 0) Contained[i] = null;
            obj.Container = null;
            obj.ContainerSlot = -1;
        }

        /// <summary>The box the entity takes up at a position (1/16-tile units).</summary>
        public virtual VMObstacle GetObstacle(LotTilePos pos, Direction dir, bool temp)
        {
            // A tile-sized box, 16 units wide, centred on the position: pos.x of 40 gives 32..48.
            if (pos == LotTilePos.OUT_OF_WORLD) return null;
            return new VMObstacle(pos.x - 8, pos.y - 8, pos.x + 8, pos.y + 8);
        }

        public VMPlacementResult SetPosition(LotTilePos pos, Direction dir, VMContext context)
        {
            return SetPosition(pos, dir, context, VMPlaceRequestFlags.Default);
        }

        /// <summary>
        /// Places the entity on the lot: inside the lot, a wall thing with a wall on the tile edge
        /// behind its facing, and (unless PellenorFree) on a tile where no other object of another
        /// group stands. Out of world always succeeds.
        /// </summary>
        public VMPlacementResult SetPosition(LotTilePos pos, Direction dir, VMContext context, VMPlaceRequestFlags flags)
        {
            if (pos != LotTilePos.OUT_OF_WORLD)
            {
                var arch = context.Architecture;
                // Negative checks use the fine coordinates, the upper checks the tile ones; the
                // level must lie in 1..Stories.
                if (pos.x < 0 || pos.y < 0 || pos.TileX >= arch.Width || pos.TileY >= arch.Height
                    || pos.Level < 1 || pos.Level > arch.Stories)
                    return new VMPlacementResult(VMPlacementError.LocationOutOfBounds);
                // The wall check runs only when the Flags value has bit 4 set and
                // WallPlacementFlags has any of its low four bits set.
                if ((GetValue(VMStackObjectVariable.Flags) & 4) != 0 && (GetValue(VMStackObjectVariable.WallPlacementFlags) & 15) != 0)
                {
                    short wx, wy;
                    WallSegments side;
                    WallBehind(pos, dir, out wx, out wy, out side);
                    if ((arch.GetWall(wx, wy, pos.Level).Segments & side) == 0)
                        return new VMPlacementResult(VMPlacementError.MustBeAgainstWall);
                }
                // Unless PellenorFree is set, only a live, uncontained game object of another
                // group blocks; sims, held items and members of the own group do not.
                if ((flags & VMPlaceRequestFlags.PellenorFree) == 0)
                {
                    var here = context.ObjectQueries.GetObjectsAt(pos);
                    if (here != null && here.Any(o => o != this && !o.Dead && o.Container == null
                        && o is VMGameObject && o.MultitileGroup != MultitileGroup))
                        return new VMPlacementResult(VMPlacementError.CantIntersectOtherObjects);
                }
            }
            // Any placement, even to OUT_OF_WORLD, frees the slot the entity held.
            if (Container != null) Container.ClearSlot(this);
            Position = pos;
            Direction = dir;
            short lift;
            // A lift asked through PellenorAsk for the group applies here; short.MinValue means no
            // request. The entry is left in place, so later placements of the group get the same
            // lift.
            if (MultitileGroup != null && VMContext.PellenorAsked.TryGetValue(MultitileGroup, out lift) && lift != short.MinValue)
                PellenorLift = lift;
            return new VMPlacementResult(VMPlacementError.Success);
        }

        /// <summary>
        /// The tile edge a wall thing at this spot hangs on, the one behind its facing (a diagonal takes its
        /// north-south part): facing south, the tile's north edge (its TopRight wall); north, the next tile
        /// south's; east, the tile's west edge (TopLeft); west, the next tile east's.
        /// </summary>
        public static void WallBehind(LotTilePos pos, Direction dir, out short x, out short y, out WallSegments side)
        {
            // True when neither the EAST nor the WEST bit is set, so diagonals count as
            // north-south here.
            bool ns = (dir & (Direction.EAST | Direction.WEST)) == 0;
            bool own = (dir & (Direction.SOUTH | Direction.SOUTHEAST | Direction.SOUTHWEST | Direction.EAST)) != 0;
            // Facing NORTH at tile (4,6) gives (4,7) with TopRight; facing WEST at (4,6) gives
            // (5,6) with TopLeft.
            x = (short)(pos.TileX + (ns || own ? 0 : 1));
            y = (short)(pos.TileY + (ns && !own ? 1 : 0));
            side = ns ? WallSegments.TopRight : WallSegments.TopLeft;
        }

        public void Delete(bool cleanupAll, VMContext context)
        {
            // A second call does nothing, which also ends nested calls coming back through the
            // group or contents.
            if (Dead) return;
            if (cleanupAll && MultitileGroup != null && MultitileGroup.Objects.Count > 1)
            {
                // Iterates a copy because each Delete removes itself from Objects; the others pass
                // false so they don't walk the group again.
                foreach (var o in MultitileGroup.Objects.ToArray()) if (o != this) o.Delete(false, context);
            }
            Dead = true;
            if (Container != null) Container.ClearSlot(this);
            // Contents are deleted with their groups; a copy is iterated since each clears its own
            // slot.
            foreach (var c in Contained.ToArray()) if (c != null) c.Delete(true, context);
            // The setter takes the entity off its tile in the index.
            Position = LotTilePos.OUT_OF_WORLD;
            MultitileGroup?.Objects.Remove(this);
            context.VM.RemoveEntity(this);
        }

        /// <summary>A sim's queue holds (or runs) an interaction with this object, or its group.</summary>
        public bool IsInUse(VMContext context, bool multitile)
        {
            // Scans every avatar's queue each call, so the cost grows with entities times queue
            // length.
            foreach (var e in context.VM.Entities)
            {
                if (!(e is VMAvatar) || e.Thread == null) continue;
                foreach (var a in e.Thread.Queue)
                {
                    if (a.Callee == this) return true;
                    // With multitile set, a queued action on any member of the same group counts.
                    if (multitile && a.Callee != null && a.Callee.MultitileGroup == MultitileGroup) return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A routine this object runs, with its owner: its own code (0x1000..0x1FFF) or its
        /// semi-global's (0x2000 and up). There are no global routines to run.
        /// </summary>
        public VMBHAVOwnerPair GetRoutineWithOwner(ushort id, VMContext context)
        {
            var res = Object?.Resource;
            // Ids from 0x2000 up come from the semi-global resource, 0x1000..0x1FFF from the
            // object's own, lower ids give null; the owner is Object in both cases.
            BHAV bhav = id >= 0x2000 ? res?.SemiGlobal?.Resource?.Get<BHAV>(id) : id >= 0x1000 ? res?.Get<BHAV>(id) : null;
            if (bhav == null) return null;
            return new VMBHAVOwnerPair(new VMRoutine(id, bhav), Object);
        }

        /// <summary>The queued action for one of this object's interactions (by its TTA index).</summary>
        public VMQueuedAction GetAction(int interaction, VMEntity caller, VMContext context, bool global, short[] args = null)
        {
            TTABInteraction ia;
            // A missing tree table or unknown index gives null, and nothing is queued.
            if (TreeTable == null || !TreeTable.InteractionByIndex.TryGetValue((uint)interaction, out ia)) return null;
            return new VMQueuedAction
            {
                Callee = this,
                StackObject = this,
                CodeOwner = Object,
                Caller = caller,
                Name = TreeTableStrings?.GetString((int)ia.TTAIndex) ?? "",
                InteractionNumber = interaction,
                Flags = ia.Flags,
                Args = args ?? new short[4],
                ActionRoutine = GetRoutineWithOwner(ia.ActionFunction, context)?.routine,
                CheckRoutine = ia.TestFunction == 0 ? null : GetRoutineWithOwner(ia.TestFunction, context)?.routine,
                Priority = VMQueuedAction.UserPriority
            };
        }

        public void PushUserInteraction(int interaction, VMEntity caller, VMContext context, bool global, short[] args)
        {
            var action = GetAction(interaction, caller, context, global, args);
            // Without a caller thread the action is dropped.
            if (action != null && caller?.Thread != null) caller.Thread.EnqueueAction(action);
        }

        public override string ToString()
        {
            // An object named Sim with id 12 shows as "Sim (12)".
            return Name + " (" + ObjectID + ")";
        }
    }
}
