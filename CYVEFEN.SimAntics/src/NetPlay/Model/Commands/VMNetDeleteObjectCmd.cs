using System.IO;
using CYVEFEN.SimAntics.Model.TSOPlatform;

namespace CYVEFEN.SimAntics.NetPlay.Model.Commands
{
    /// <summary>
    /// Deletes an object (and with CleanupAll, its whole group). A player may only delete
    /// objects of a lot they may build on, and not while the Repo Man locks it; the server's own
    /// deletes are forwarded. Mode is Demolish (by ObjectID); Success tells whether it was
    /// deleted. A sale pays the owner (else the lot's owner) back the object's price, read before
    /// the delete, for persisted objects only.
    /// </summary>
    public class VMNetDeleteObjectCmd : VMNetCommandBodyAbstract
    {
        public short ObjectID;
        public uint ObjectPID;
        public DeleteMode Mode;
        public bool CleanupAll;
        /// <summary>A planter box of a plant row, deleted by the row placer.</summary>
        public bool PellenorRow;
        /// <summary>Set when it runs: the object was deleted.</summary>
        public bool Success;

        public override bool Execute(VM vm, VMAvatar caller)
        {
            var obj = vm.GetObjectById(ObjectID);
            if (obj == null || obj is VMAvatar) return false;
            int price = (obj.PersistID != 0u) ? obj.MultitileGroup.Price : 0;
            uint owner = (obj.PlatformState as VMTSOObjectState)?.OwnerID ?? 0u;
            if (owner == 0u) owner = vm.TSOState?.OwnerID ?? 0u;
            obj.Delete(CleanupAll, vm.Context);
            Success = true;
            if (vm.IsServer && vm.GlobalLink != null && price > 0 && owner != 0u)
                vm.GlobalLink.PerformTransaction(vm, false, uint.MaxValue, owner, price, (success, amount, uid1, budget1, uid2, budget2) => { });
            return true;
        }

        public override bool Verify(VM vm, VMAvatar caller)
        {
            var obj = vm.GetObjectById(ObjectID);
            return caller != null && obj != null && !(obj is VMAvatar) && !PellenorBills.Locked(vm)
                && caller.AvatarState.Permissions >= CYVEFEN.SimAntics.Model.TSOPlatform.VMTSOAvatarPermissions.BuildBuyRoommate;
        }

        public override void SerializeInto(BinaryWriter writer)
        {
            base.SerializeInto(writer);
            writer.Write(ObjectID);
            writer.Write(ObjectPID);
            writer.Write((byte)Mode);
            writer.Write(CleanupAll);
            writer.Write(PellenorRow);
        }

        public override void Deserialize(BinaryReader reader)
        {
            base.Deserialize(reader);
            ObjectID = reader.ReadInt16();
            ObjectPID = reader.ReadUInt32();
            Mode = (DeleteMode)reader.ReadByte();
            CleanupAll = reader.ReadBoolean();
            PellenorRow = reader.ReadBoolean();
        }
    }
}
