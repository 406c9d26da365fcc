using System.IO;
using CYVEFEN.LotView.Model;
using CYVEFEN.SimAntics.Engine;
using CYVEFEN.SimAntics.Model;
using CYVEFEN.SimAntics.Model.TSOPlatform;

namespace CYVEFEN.SimAntics.NetPlay.Model.Commands
{
    /// <summary>
    /// Moves or turns a placed object to a position in 1/16 tiles. A free placement skips the
    /// test against other objects and may ask for a lift. What stands on the object's surfaces
    /// goes with it. A player may only move things on a lot they may build on, and not while
    /// the lot is locked by the Repo Man.
    /// </summary>
    public class VMNetMoveObjectCmd : VMNetCommandBodyAbstract
    {
        public short ObjectID;
        public short x, y;
        public sbyte level;
        public Direction dir;
        public bool Free;
        public short Lift = short.MinValue;
        /// <summary>A planter box of a plant row, moved by the row placer.</summary>
        public bool PellenorRow;

        public override bool Execute(VM vm, VMAvatar caller)
        {
            var obj = vm.GetObjectById(ObjectID);
            if (obj == null || obj is VMAvatar || obj.Dead) return false;
            var group = obj.MultitileGroup;
            var lead = group?.BaseObject ?? obj;
            var from = lead.Position;
            var riders = PellenorDecor.Riders(vm, group);
            var flags = VMPlaceRequestFlags.UserBuildableLimit | (Free ? VMPlaceRequestFlags.PellenorFree : VMPlaceRequestFlags.Default);
            VMContext.PellenorAsk(group, Free ? Lift : short.MinValue);
            var res = lead.SetPosition(new LotTilePos(x, y, level), dir, vm.Context, flags);
            if (res.Status == VMPlacementError.Success && group != null && from != LotTilePos.OUT_OF_WORLD)
            {
                // The other tiles keep their place relative to the lead.
                foreach (var part in group.Objects)
                {
                    if (part == lead || part.Position == LotTilePos.OUT_OF_WORLD) continue;
                    var p = part.Position;
                    part.SetPosition(new LotTilePos((short)(p.x + x - from.x), (short)(p.y + y - from.y), level), dir, vm.Context, flags | VMPlaceRequestFlags.PellenorFree);
                }
            }
            VMContext.PellenorAsk(group, short.MinValue);
            if (res.Status != VMPlacementError.Success) return false;
            PellenorDecor.Carry(vm, riders);
            return true;
        }

        public override bool Verify(VM vm, VMAvatar caller)
        {
            var obj = vm.GetObjectById(ObjectID);
            return caller != null && obj != null && !(obj is VMAvatar) && !PellenorBills.Locked(vm)
                && caller.AvatarState.Permissions >= VMTSOAvatarPermissions.BuildBuyRoommate;
        }

        public override void SerializeInto(BinaryWriter writer)
        {
            base.SerializeInto(writer);
            writer.Write(ObjectID);
            writer.Write(x);
            writer.Write(y);
            writer.Write(level);
            writer.Write((byte)dir);
            writer.Write(Free);
            writer.Write(Lift);
            writer.Write(PellenorRow);
        }

        public override void Deserialize(BinaryReader reader)
        {
            base.Deserialize(reader);
            ObjectID = reader.ReadInt16();
            x = reader.ReadInt16();
            y = reader.ReadInt16();
            level = reader.ReadSByte();
            dir = (Direction)reader.ReadByte();
            Free = reader.ReadBoolean();
            Lift = reader.ReadInt16();
            PellenorRow = reader.ReadBoolean();
        }
    }
}
