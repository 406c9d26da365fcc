using System;
using System.IO;
using CYVEFEN.SimAntics.Engine;

namespace CYVEFEN.SimAntics.NetPlay.Model.Commands
{
    /// <summary>
    /// An artist picks the painting to make at an easel. The server charges the paints
    /// (PellenorArt.Materials) and then sends the pick, with what was paid, to every VM; a
    /// refusal goes back to the artist alone (1 = not enough money, 2 = not an artist, easel or
    /// painting).
    /// </summary>
    public class VMNetPellenorArtCmd : VMNetCommandBodyAbstract
    {
        public static Action<int> PellenorRefused;

        public short Easel;
        public uint GUID;
        public int Paid;
        /// <summary>0 for a pick; otherwise the reason it was refused.</summary>
        public byte Refused;

        private void Refuse(VM vm, byte why)
        {
            vm.SendDirectCommand(ActorUID, new VMNetPellenorArtCmd { ActorUID = ActorUID, Easel = Easel, Refused = why });
        }

        public override bool Execute(VM vm, VMAvatar caller)
        {
            if (Refused != 0)
            {
                var refused = PellenorRefused;
                if (refused != null && ActorUID == vm.MyUID) { try { refused(Refused); } catch (Exception) { } }
                return true;
            }
            var easel = vm.GetObjectById(Easel);
            if (!PellenorArt.IsEasel(easel)) return false;
            PellenorArt.SetPick(easel, GUID, Paid);
            return true;
        }

        public override bool Verify(VM vm, VMAvatar caller)
        {
            if (caller == null || Refused != 0) return false;
            var easel = vm.GetObjectById(Easel);
            if (!PellenorArt.IsArtist(vm, caller) || !PellenorArt.IsEasel(easel) || !PellenorArt.IsPainting(GUID)) { Refuse(vm, 2); return false; }
            int price = PellenorArt.Materials(vm, GUID);
            if (price <= 0) { Paid = 0; return true; }
            if (vm.GlobalLink == null) return false;
            vm.GlobalLink.PerformTransaction(vm, false, caller.PersistID, uint.MaxValue, price, (ok, amt, a, ba, b, bb) =>
            {
                if (!ok) { Refuse(vm, 1); return; }
                Paid = price;
                vm.ForwardCommand(this);
            });
            return false;
        }

        public override void SerializeInto(BinaryWriter writer)
        {
            base.SerializeInto(writer);
            writer.Write(Easel);
            writer.Write(GUID);
            writer.Write(Paid);
            writer.Write(Refused);
        }

        public override void Deserialize(BinaryReader reader)
        {
            base.Deserialize(reader);
            Easel = reader.ReadInt16();
            GUID = reader.ReadUInt32();
            Paid = reader.ReadInt32();
            Refused = reader.ReadByte();
        }
    }
}
