using System;
using System.IO;
using System.Linq;
using CYVEFEN.SimAntics.Engine;

namespace CYVEFEN.SimAntics.NetPlay.Model.Commands
{
    /// <summary>
    /// A player has a crafter on the lot repair (mode 0), upgrade (1) or raise to a crafter level
    /// (2) an object from their inventory. The server quotes the job again (PellenorCraft.Quote),
    /// charges the total, pays the crafter the fee and writes the object back; then every VM
    /// hears of it, the owner's client updates its inventory and the crafter is credited with a
    /// customer. Refusals go back to the sender: 1 money, 2 no such job, 3 the price or level
    /// moved past what was agreed, 4 no crafter, 5 nothing to repair.
    /// </summary>
    public class VMNetPellenorCraftCmd : VMNetCommandBodyAbstract
    {
        public static Action<int> PellenorRefused;
        /// <summary>On the owner's client: mode, amount paid, the crafter's name.</summary>
        public static Action<int, int, string> PellenorDone;
        /// <summary>On the crafter's client: mode, fee earned, the payer's name.</summary>
        public static Action<int, int, string> PellenorEarned;

        public byte Mode;
        public uint ObjectPID;
        public uint CrafterPID;
        public byte Target;
        public int MaxPay;
        public int Paid, Fee;
        public uint Value;
        /// <summary>-1 for a finished job; otherwise the reason it was refused.</summary>
        public sbyte Refused = -1;

        private void Refuse(VM vm, sbyte why)
        {
            vm.SendDirectCommand(ActorUID, new VMNetPellenorCraftCmd { ActorUID = ActorUID, Mode = Mode, Refused = why });
        }

        private static string NameOf(VM vm, uint pid)
        {
            return vm.GetAvatarByPersist(pid)?.Name ?? vm.TSOState?.Names.GetNameForID(vm, pid) ?? "Someone";
        }

        public override bool Execute(VM vm, VMAvatar caller)
        {
            if (Refused >= 0)
            {
                if (ActorUID == vm.MyUID && PellenorRefused != null) { try { PellenorRefused(Refused); } catch (Exception) { } }
                return true;
            }
            if (caller != null) PellenorProfession.CreditCustomer(vm, CrafterPID, caller, PellenorCraft.CrafterProf);
            if (ActorUID == vm.MyUID)
            {
                var item = vm.MyInventory.FirstOrDefault(i => i.ObjectPID == ObjectPID);
                if (item != null) { item.UpgradeLevel = Target; item.Value = Value; }
                if (PellenorDone != null) { try { PellenorDone(Mode, Paid, NameOf(vm, CrafterPID)); } catch (Exception) { } }
            }
            if (CrafterPID == vm.MyUID && PellenorEarned != null) { try { PellenorEarned(Mode, Fee, NameOf(vm, ActorUID)); } catch (Exception) { } }
            return true;
        }

        public override bool Verify(VM vm, VMAvatar caller)
        {
            if (caller == null || Refused >= 0 || vm.GlobalLink == null) return false;
            var crafter = vm.GetAvatarByPersist(CrafterPID);
            if (!PellenorCraft.On(vm) || crafter == null || crafter == caller || !PellenorCraft.CrafterOk(vm, crafter)) { Refuse(vm, 4); return false; }
            var link = vm.GlobalLink;
            uint me = caller.PersistID;
            link.GetInventoryItem(vm, me, ObjectPID, item =>
            {
                if (item == null || item.AttributeMode != 0) { Refuse(vm, 2); return; }
                int value = (int)Math.Min(int.MaxValue, item.Value);
                int initial = Math.Max(value, PellenorArt.CataloguePrice(item.GUID));
                bool star = PellenorProfession.UsableStars(vm, crafter, PellenorCraft.CrafterProf) >= 1;
                var q = PellenorCraft.Quote(Mode, item.GUID, item.UpgradeLevel, value, initial, PellenorCraft.FeePercent(vm), star);
                if (Mode == PellenorCraft.ModeRepair && value >= initial) { Refuse(vm, 5); return; }
                if (!q.Ok) { Refuse(vm, 2); return; }
                if (q.Target != Target || q.Total > MaxPay) { Refuse(vm, 3); return; }
                // The whole price goes to the city first; the crafter's fee is then paid out of it.
                link.PerformTransaction(vm, false, me, uint.MaxValue, q.Total, (ok, amt, a, ba, b, bb) =>
                {
                    if (!ok) { Refuse(vm, 1); return; }
                    item.UpgradeLevel = q.Target;
                    item.Value = (uint)(value + q.Menu);
                    link.SetInventoryItem(vm, me, item, done =>
                    {
                        if (!done) { link.PerformTransaction(vm, false, uint.MaxValue, me, q.Total, null); Refuse(vm, 2); return; }
                        if (q.Fee > 0) link.PerformTransaction(vm, false, uint.MaxValue, CrafterPID, q.Fee, null);
                        Paid = q.Total;
                        Fee = q.Fee;
                        Value = item.Value;
                        vm.ForwardCommand(this);
                    });
                });
            });
            return false;
        }

        public override void SerializeInto(BinaryWriter writer)
        {
            base.SerializeInto(writer);
            writer.Write(Mode);
            writer.Write(ObjectPID);
            writer.Write(CrafterPID);
            writer.Write(Target);
            writer.Write(MaxPay);
            writer.Write(Paid);
            writer.Write(Fee);
            writer.Write(Value);
            writer.Write(Refused);
        }

        public override void Deserialize(BinaryReader reader)
        {
            base.Deserialize(reader);
            Mode = reader.ReadByte();
            ObjectPID = reader.ReadUInt32();
            CrafterPID = reader.ReadUInt32();
            Target = reader.ReadByte();
            MaxPay = reader.ReadInt32();
            Paid = reader.ReadInt32();
            Fee = reader.ReadInt32();
            Value = reader.ReadUInt32();
            Refused = reader.ReadSByte();
        }
    }
}
