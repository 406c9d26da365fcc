using System.IO;
using System.Linq;
using CYVEFEN.SimAntics.Model;
using CYVEFEN.SimAntics.Model.TSOPlatform;

namespace CYVEFEN.SimAntics.NetPlay.Model.Commands
{
    /// <summary>
    /// The object with ObjectPID has gone to ActorUID's inventory: every VM removes it from the
    /// lot and the owner's client lists it in its inventory. The server sends it verified, once
    /// the city has moved the object.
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
            return Verified;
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
