/*
 * Execute switches on Kind, and each step finds its sims and objects by object id on the VM that
 * runs it. The fields mean different things for different steps: Tiles holds coordinate triples
 * for Spawn and Walk but object ids for Claw, and Interaction is read as a sim's object id in Act.
 * Only Spawn creates an avatar, and only Remove deletes one. Verify accepts the command only when
 * it has no actor and no caller.
 */
using System;
using System.IO;
using System.Linq;
using CYVEFEN.LotView.Model;
using CYVEFEN.SimAntics.Engine;
using CYVEFEN.SimAntics.Model;

namespace CYVEFEN.SimAntics.NetPlay.Model.Commands
{
    /// <summary>
    /// The Repo Man's steps, sent by the server's bills code and run on every VM: Spawn him at
    /// the first free tile of Tiles (x, y, level triples) in his outfit, Walk him to the first
    /// free tile of Tiles, Act (queue the repossession of TargetID for the sim whose id is in
    /// Interaction), Claw (take away the objects whose ids are in Tiles) and Remove him.
    /// </summary>
    public class VMNetPellenorRepoCmd : VMNetCommandBodyAbstract
    {
        /// <summary>
        /// Sent as one byte, so the member order fixes the wire values: Spawn 0 through Remove 4. A
        /// byte above 4 still deserializes and reaches the final false in Execute.
        /// </summary>
        public enum RepoKind : byte
        {
            Spawn,
            Walk,
            Act,
            Claw,
            Remove
        }

        public static string TakeSound = "";

        public RepoKind Kind;
        public uint GUID;
        public string Name = "";
        public string Log = "";
        public ulong Body, Head;
        public short[] Tiles = new short[0];
        /// <summary>
        /// The sim for Walk and Remove, or the object to repossess for Act.
        /// </summary>
        public short TargetID;
        public ushort Tree, Interaction, FaceTree;

        /// <summary>Places the sim on the first tile of the triples that takes him.</summary>
        private bool PlaceOnTiles(VM vm, VMEntity sim)
        {
            // The i + 2 bound skips a trailing partial triple: with 7 entries, triples start at 0
            // and 3, and entry 6 is ignored.
            for (int i = 0; i + 2 < Tiles.Length; i += 3)
            {
                var pos = LotTilePos.FromBigTile(Tiles[i], Tiles[i + 1], (sbyte)Tiles[i + 2]);
                // Returns at the first tile that accepts the sim, and false if none does.
                if (sim.SetPosition(pos, sim.Direction, vm.Context).Status == VMPlacementError.Success) return true;
            }
            return false;
        }

        public override bool Execute(VM vm, VMAvatar caller)
        {
            switch (Kind)
            {
                case RepoKind.Spawn:
                {
                    // The avatar starts out of the world so that its name and outfits are set
                    // before it appears on a tile.
                    var sim = vm.Context.CreateObjectInstance(VMAvatar.TEMPLATE_PERSON, LotTilePos.OUT_OF_WORLD, Direction.NORTH)?.BaseObject as VMAvatar;
                    if (sim == null) return false;
                    sim.Name = Name;
                    sim.DefaultSuits.Daywear = new VMOutfitReference(Body);
                    sim.BodyOutfit = sim.DefaultSuits.Daywear;
                    sim.HeadOutfit = new VMOutfitReference(Head);
                    // If no tile takes him, the new avatar is deleted so that no off-lot sim is
                    // left behind.
                    if (!PlaceOnTiles(vm, sim)) { sim.Delete(true, vm.Context); return false; }
                    return true;
                }
                case RepoKind.Walk:
                {
                    // Walk moves him straight to the tile through SetPosition and plans no route.
                    var sim = vm.GetObjectById(TargetID) as VMAvatar;
                    return sim != null && PlaceOnTiles(vm, sim);
                }
                case RepoKind.Act:
                {
                    var sim = vm.GetObjectById((short)Interaction) as VMAvatar;
                    var target = vm.GetObjectById(TargetID);
                    if (sim == null || target == null) return false;
                    // The routine for Tree is looked up on the sim first, then on the target. If
                    // neither has it, the action is still queued with a null routine and the
                    // target's object as its code owner.
                    var npcCode = sim.GetRoutineWithOwner(Tree, vm.Context) ?? target.GetRoutineWithOwner(Tree, vm.Context);
                    sim.Thread.EnqueueAction(new VMQueuedAction
                    {
                        Callee = target,
                        Caller = sim,
                        StackObject = target,
                        CodeOwner = npcCode?.owner ?? target.Object,
                        Name = "Repossess",
                        ActionRoutine = npcCode?.routine,
                        Priority = VMQueuedAction.UserPriority,
                        Args = new short[4]
                    });
                    return true;
                }
                case RepoKind.Claw:
                {
                    foreach (var id in Tiles)
                    {
                        var o = vm.GetObjectById(id);
                        // Avatars are skipped and missing ids are ignored, so Claw never deletes a
                        // sim and returns true even if nothing was removed.
                        if (o != null && !(o is VMAvatar)) o.Delete(true, vm.Context);
                    }
                    return true;
                }
                case RepoKind.Remove:
                {
                    var sim = vm.GetObjectById(TargetID) as VMAvatar;
                    // Refuses any sim with a persist id, so a player's avatar is never deleted
                    // here, only a sim without one such as the avatar Spawn makes.
                    if (sim == null || sim.PersistID != 0) return false;
                    sim.Delete(true, vm.Context);
                    return true;
                }
            }
            return false;
        }

        /// <summary>Only the server's bills code sends these.</summary>
        public override bool Verify(VM vm, VMAvatar caller)
        {
            // Only commands with no actor and no caller pass.
            return ActorUID == 0 && caller == null;
        }

        public override void SerializeInto(BinaryWriter writer)
        {
            base.SerializeInto(writer);
            // The write order must match Deserialize field for field. Tiles is written with an
            // Int32 count prefix.
            writer.Write((byte)Kind);
            writer.Write(GUID);
            writer.Write(Name ?? "");
            writer.Write(Log ?? "");
            writer.Write(Body);
            writer.Write(Head);
            writer.Write(Tiles.Length);
            foreach (var t in Tiles) writer.Write(t);
            writer.Write(TargetID);
            writer.Write(Tree);
            writer.Write(Interaction);
            writer.Write(FaceTree);
        }

        public override void Deserialize(BinaryReader reader)
        {
            base.Deserialize(reader);
            Kind = (RepoKind)reader.ReadByte();
            GUID = reader.ReadUInt32();
            Name = reader.ReadString();
            Log = reader.ReadString();
            Body = reader.ReadUInt64();
            Head = reader.ReadUInt64();
            Tiles = new short[reader.ReadInt32()];
            for (int i = 0; i < Tiles.Length; i++) Tiles[i] = reader.ReadInt16();
            TargetID = reader.ReadInt16();
            Tree = reader.ReadUInt16();
            Interaction = reader.ReadUInt16();
            FaceTree = reader.ReadUInt16();
        }
    }
}
