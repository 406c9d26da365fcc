using System;
using System.IO;

namespace CYVEFEN.SimAntics.NetPlay.Model.Commands
{
    /// <summary>
    /// The server's bills state for everyone, with an optional log line and notice for one
    /// person (0 = all) and a sound (0 none, 1 arrived, 2 paid).
    /// </summary>
    public class VMNetPellenorBillCmd : VMNetCommandBodyAbstract
    {
        public static string PaidSound = "";
        public static string ArrivedSound = "";
        /// <summary>Raised on the client a notice is for: the VM and the command.</summary>
        public static Action<VM, VMNetPellenorBillCmd> PellenorNotice;

        public string Log = "";
        public string Notice = "";
        public uint Target;
        public byte Sound;
        public byte[] State = new byte[0];

        public override bool Execute(VM vm, VMAvatar caller)
        {
            // The server's state is the one sent; clients take it whole.
            if (!vm.IsServer && State.Length > 0)
            {
                using (var r = new BinaryReader(new MemoryStream(State))) vm.TSOState.Bills.Deserialize(r);
            }
            if ((Target == 0 || Target == vm.MyUID) && (Log.Length > 0 || Notice.Length > 0))
            {
                var shown = PellenorNotice;
                if (shown != null) { try { shown(vm, this); } catch (Exception) { } }
            }
            return true;
        }

        /// <summary>Only the server's bills code sends these.</summary>
        public override bool Verify(VM vm, VMAvatar caller)
        {
            return ActorUID == 0 && caller == null;
        }

        public override void SerializeInto(BinaryWriter writer)
        {
            base.SerializeInto(writer);
            writer.Write(Log ?? "");
            writer.Write(Notice ?? "");
            writer.Write(Target);
            writer.Write(Sound);
            writer.Write(State.Length);
            writer.Write(State);
        }

        public override void Deserialize(BinaryReader reader)
        {
            base.Deserialize(reader);
            Log = reader.ReadString();
            Notice = reader.ReadString();
            Target = reader.ReadUInt32();
            Sound = reader.ReadByte();
            State = reader.ReadBytes(reader.ReadInt32());
        }
    }
}
