using System.IO;
using CYVEFEN.LotView.Model;
using CYVEFEN.SimAntics.Model.Platform;
using CYVEFEN.SimAntics.Model.TSOPlatform;

namespace CYVEFEN.SimAntics.NetPlay.Model.Commands
{
    /// <summary>
    /// Places an object from the sender's inventory back on the lot (position as a buy gives it).
    /// The server reads the object from the city (its GUID, upgrade level and value) and forwards
    /// the command with them; every VM makes the object with its persist id, owned by the sender
    /// (with DonateMoney by the lot's owner), and the city takes it out of the inventory. The
    /// pair of VMNetSendToInventoryCmd. A player may place only on a lot they live on, and not
    /// while the Repo Man locks the lot.
    /// </summary>
    public class VMNetPlaceInventoryCmd : VMNetCommandBodyAbstract
    {
        public uint ObjectPID;
        public short x, y;
        public sbyte level;
        public Direction dir;
        public bool Free;
        public short Lift = short.MinValue;
        public PurchaseMode Mode;
        /// <summary>What the city keeps of the object, filled in by the server.</summary>
        public uint GUID;
        public byte UpgradeLevel;
        public uint Value;
        /// <summary>The object id of the placed object, set when it runs (0 if nothing was placed).</summary>
        public short CreatedBaseID;

        public override bool Execute(VM vm, VMAvatar caller)
        {
            if (GUID == 0 || vm.GetObjectByPersist(ObjectPID) != null) return false;
            var group = VMNetBuyObjectCmd.Place(vm, GUID, x, y, level, dir, Free, Lift);
            if (group == null) return false;
            uint owner = Mode == PurchaseMode.DonateMoney ? vm.TSOState.OwnerID : ActorUID;
            foreach (var o in group.Objects)
            {
                o.PersistID = ObjectPID;
                var state = o.PlatformState as VMTSOObjectState;
                if (state != null)
                {
                    state.OwnerID = owner;
                    state.UpgradeLevel = UpgradeLevel;
                }
                o.UpdateTuning(vm);
            }
            group.InitialPrice = (int)System.Math.Min(int.MaxValue, Value);
            CreatedBaseID = group.BaseObject.ObjectID;
            if (ActorUID == vm.MyUID) vm.MyInventory.RemoveAll(i => i.ObjectPID == ObjectPID);
            if (vm.IsServer && vm.GlobalLink != null) vm.GlobalLink.RemoveFromInventory(vm, ActorUID, ObjectPID, null);
            return true;
        }

        public override bool Verify(VM vm, VMAvatar caller)
        {
            if (caller == null || vm.GlobalLink == null || PellenorBills.Locked(vm)
                || caller.AvatarState.Permissions < VMTSOAvatarPermissions.Roommate
                || vm.GetObjectByPersist(ObjectPID) != null) return false;
            vm.GlobalLink.GetInventoryItem(vm, caller.PersistID, ObjectPID, item =>
            {
                if (item == null) return;
                GUID = item.GUID;
                UpgradeLevel = item.UpgradeLevel;
                Value = item.Value;
                vm.ForwardCommand(this);
            });
            return false;
        }

        public override void SerializeInto(BinaryWriter writer)
        {
            base.SerializeInto(writer);
            writer.Write(ObjectPID);
            writer.Write(x);
            writer.Write(y);
            writer.Write(level);
            writer.Write((byte)dir);
            writer.Write(Free);
            writer.Write(Lift);
            writer.Write((byte)Mode);
            writer.Write(GUID);
            writer.Write(UpgradeLevel);
            writer.Write(Value);
        }

        public override void Deserialize(BinaryReader reader)
        {
            base.Deserialize(reader);
            ObjectPID = reader.ReadUInt32();
            x = reader.ReadInt16();
            y = reader.ReadInt16();
            level = reader.ReadSByte();
            dir = (Direction)reader.ReadByte();
            Free = reader.ReadBoolean();
            Lift = reader.ReadInt16();
            Mode = (PurchaseMode)reader.ReadByte();
            GUID = reader.ReadUInt32();
            UpgradeLevel = reader.ReadByte();
            Value = reader.ReadUInt32();
        }
    }
}
