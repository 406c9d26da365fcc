using System.IO;
using CYVEFEN.SimAntics.Model.TSOPlatform;

namespace CYVEFEN.SimAntics.NetPlay.Model.Commands
{
    /// <summary>
    /// Sets the lot's roof style and pitch. A player may only do so on a lot they may build on,
    /// and not while the Repo Man locks it.
    /// </summary>
    public class VMNetSetRoofCmd : VMNetCommandBodyAbstract
    {
        public uint Style;
        public float Pitch;

        public override bool Execute(VM vm, VMAvatar caller)
        {
            var arch = vm.Context.Architecture;
            if (arch == null) return false;
            arch.RoofStyle = Style;
            arch.RoofPitch = Pitch;
            return true;
        }

        public override bool Verify(VM vm, VMAvatar caller)
        {
            return caller != null && !PellenorBills.Locked(vm)
                && caller.AvatarState.Permissions >= VMTSOAvatarPermissions.BuildBuyRoommate;
        }

        public override void SerializeInto(BinaryWriter writer)
        {
            base.SerializeInto(writer);
            writer.Write(Style);
            writer.Write(Pitch);
        }

        public override void Deserialize(BinaryReader reader)
        {
            base.Deserialize(reader);
            Style = reader.ReadUInt32();
            Pitch = reader.ReadSingle();
        }
    }
}
