using System.IO;

namespace CYVEFEN.SimAntics.NetPlay.Model.Commands
{
    /// <summary>
    /// Deletes an object (and with CleanupAll, its whole group). A player may only delete
    /// objects of a lot they may build on; the server's own deletes are forwarded.
    /// </summary>
    public class VMNetDeleteObjectCmd : VMNetCommandBodyAbstract
    {
        public short ObjectID;
        public bool CleanupAll;

        public override bool Execute(VM vm, VMAvatar caller)
        {
            var obj = vm.GetObjectById(ObjectID);
            if (obj == null || obj is VMAvatar) return false;
            obj.Delete(CleanupAll, vm.Context);
            return true;
        }

        public override bool Verify(VM vm, VMAvatar caller)
        {
            var obj = vm.GetObjectById(ObjectID);
            return caller != null && obj != null && !(obj is VMAvatar)
                && caller.AvatarState.Permissions >= CYVEFEN.SimAntics.Model.TSOPlatform.VMTSOAvatarPermissions.BuildBuyRoommate;
        }

        public override void SerializeInto(BinaryWriter writer)
        {
            base.SerializeInto(writer);
            writer.Write(ObjectID);
            writer.Write(CleanupAll);
        }

        public override void Deserialize(BinaryReader reader)
        {
            base.Deserialize(reader);
            ObjectID = reader.ReadInt16();
            CleanupAll = reader.ReadBoolean();
        }
    }
}
