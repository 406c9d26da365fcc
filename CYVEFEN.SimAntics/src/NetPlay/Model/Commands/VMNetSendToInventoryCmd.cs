using System.IO;
using System.Linq;
using CYVEFEN.SimAntics.Model;
using CYVEFEN.SimAntics.Model.TSOPlatform;

namespace CYVEFEN.SimAntics.NetPlay.Model.Commands
{
    /// <summary>
    /// The object with ObjectPID has gone to ActorUID's inventory: every VM removes it from the
    /// lot and the owner's client lists it in its inventory. The server sends it verified, once
    /// the city has moved the object. A player asks for it with the ObjectPID of an object of
    /// theirs on a lot they live on, not while the Repo Man locks the lot: the server has the city
    /// move it and forwards the command, with Success false when the city refused.
    /// </summary>
    public class VMNetSendToInventoryCmd : VMNetCommandBodyAbstract
    {
        public uint ObjectPID;
        public bool Verified;
        public bool Success;

        public override bool Execute(VM vm, VMAvatar caller)
        {
            if (!Success) return false;
            var obj = vm.Entities.FirstOrDefault(e => e.PersistID == ObjectPID && !(e is VMAvatar));
            if (ActorUID == vm.MyUID && !vm.MyInventory.Any(i => i.ObjectPID == ObjectPID))
            {
                vm.MyInventory.Add(new VMInventoryItem
                {
                    ObjectPID = ObjectPID,
                    GUID = obj?.Object?.OBJ?.GUID ?? 0,
                    Name = obj?.Name ?? "",
                    Value = (uint)System.Math.Max(0, obj?.MultitileGroup?.InitialPrice ?? 0),
                    UpgradeLevel = (obj?.PlatformState as VMTSOObjectState)?.UpgradeLevel ?? 0
                });
            }
            if (obj != null) obj.Delete(true, vm.Context);
            return true;
        }

        public override bool Verify(VM vm, VMAvatar caller)
        {
            if (Verified) return true;
            var obj = vm.GetObjectByPersist(ObjectPID);
            if (caller == null || obj == null || obj is VMAvatar || vm.GlobalLink == null || PellenorBills.Locked(vm)
                || caller.AvatarState.Permissions < VMTSOAvatarPermissions.Roommate
                || (obj.PlatformState as VMTSOObjectState)?.OwnerID != caller.PersistID) return false;
            uint uid = ActorUID;
            vm.GlobalLink.MoveToInventory(vm, obj.MultitileGroup, (success, pid) =>
                vm.ForwardCommand(new VMNetSendToInventoryCmd { ActorUID = uid, ObjectPID = success ? pid : ObjectPID, Success = success, Verified = true }));
            return false;
        }

        public override void SerializeInto(BinaryWriter writer)
        {
            base.SerializeInto(writer);
            writer.Write(ObjectPID);
            writer.Write(Success);
        }

        public override void Deserialize(BinaryReader reader)
        {
            base.Deserialize(reader);
            ObjectPID = reader.ReadUInt32();
            Success = reader.ReadBoolean();
        }
    }
}
