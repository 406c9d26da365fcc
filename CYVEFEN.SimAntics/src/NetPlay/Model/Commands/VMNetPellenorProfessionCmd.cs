using System.IO;
using CYVEFEN.SimAntics.Engine;

namespace CYVEFEN.SimAntics.NetPlay.Model.Commands
{
    /// <summary>
    /// A player puts a profession in one of their two slots (0 clears it). Keeping the old
    /// profession's progress costs PellenorProfession.Price, charged by the server before the
    /// change goes out to every VM; starting over is free.
    /// </summary>
    public class VMNetPellenorProfessionCmd : VMNetCommandBodyAbstract
    {
        public byte Slot;
        public byte Profession;
        public bool Keep;

        public override bool Execute(VM vm, VMAvatar caller)
        {
            if (caller == null) return false;
            PellenorProfession.SetProfession(caller, Slot, Profession, Keep);
            return true;
        }

        public override bool Verify(VM vm, VMAvatar caller)
        {
            if (caller == null || vm.TS1 || !caller.PellenorHasProf || caller.PersistID == 0 || Slot > 1 || Profession > 9) return false;
            int leaving = PellenorProfession.Get(caller, Slot);
            // The same profession twice would count twice.
            if (leaving == Profession || (Profession != 0 && PellenorProfession.Get(caller, 1 - Slot) == Profession)) return false;
            if (!Keep || leaving == 0 || PellenorProfession.Customers(caller, leaving) <= 0) { Keep = false; return true; }
            int price = PellenorProfession.Price(vm);
            if (price <= 0) return true;
            if (vm.GlobalLink == null) return false;
            vm.GlobalLink.PerformTransaction(vm, false, caller.PersistID, uint.MaxValue, price, (ok, amt, a, ba, b, bb) =>
            {
                if (ok) vm.ForwardCommand(this);
            });
            return false;
        }

        public override void SerializeInto(BinaryWriter writer)
        {
            base.SerializeInto(writer);
            writer.Write(Slot);
            writer.Write(Profession);
            writer.Write(Keep);
        }

        public override void Deserialize(BinaryReader reader)
        {
            base.Deserialize(reader);
            Slot = reader.ReadByte();
            Profession = reader.ReadByte();
            Keep = reader.ReadBoolean();
        }
    }
}
