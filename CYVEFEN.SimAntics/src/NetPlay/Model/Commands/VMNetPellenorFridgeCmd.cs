using System;
using System.Collections.Generic;
using System.IO;
using CYVEFEN.SimAntics.Engine;
using CYVEFEN.SimAntics.Engine.TSOTransaction;

namespace CYVEFEN.SimAntics.NetPlay.Model.Commands
{
    /// <summary>
    /// A resident restocks a fridge with money (one simoleon a food unit) and with crops and
    /// fish from their inventory (Veg: units by kind * 4 + star), each worth its market floor
    /// price in food. The server takes the produce and the money, then every VM adds the food:
    /// the total (attribute 5) and the units in the star buckets (crops 70..73, fish 74..77). Refusals go back
    /// to the sender: 0 money, 1 produce short, 3 not living here, 4 full. Open asks the
    /// sender's client to show the restock window.
    /// </summary>
    public class VMNetPellenorFridgeCmd : VMNetCommandBodyAbstract
    {
        public static Action<VM, VMEntity> PellenorOpen;
        public static Action<VM, VMNetPellenorFridgeCmd> PellenorDone;
        public static Action<int> PellenorRefused;

        public short ObjectID;
        public int Money;
        public int[] Veg = new int[28];
        public bool Open;
        /// <summary>-1 for a restock; otherwise the reason it was refused.</summary>
        public sbyte Refused = -1;

        public static int CropFood
        {
            get { return Math.Max(1, VMNetPellenorStandCmd.CropFloor); }
        }

        public static int FoodOf(int kind)
        {
            return Math.Max(1, VMNetPellenorStandCmd.CropFloorOf(kind));
        }

        public static int Max(VMEntity fridge)
        {
            return PellenorChef.FullFridge;
        }

        public static int Stock(VMEntity fridge)
        {
            var f = fridge?.MultitileGroup?.BaseObject ?? fridge;
            return f == null ? 0 : Math.Max(0, (int)f.GetAttribute(PellenorFarm.CropAttr));
        }

        private int VegFood()
        {
            int n = 0;
            for (int i = 0; i < Veg.Length; i++) n += Math.Max(0, Veg[i]) * FoodOf(i / 4);
            return n;
        }

        private void Refuse(VM vm, sbyte why)
        {
            vm.SendDirectCommand(ActorUID, new VMNetPellenorFridgeCmd { ActorUID = ActorUID, ObjectID = ObjectID, Refused = why });
        }

        public override bool Execute(VM vm, VMAvatar caller)
        {
            var fridge = vm.GetObjectById(ObjectID);
            bool mine = ActorUID == vm.MyUID;
            if (Refused >= 0)
            {
                if (mine && PellenorRefused != null) { try { PellenorRefused(Refused); } catch (Exception) { } }
                return true;
            }
            if (Open)
            {
                if (mine && fridge != null && PellenorOpen != null) PellenorOpen(vm, fridge);
                return true;
            }
            var f = fridge?.MultitileGroup?.BaseObject ?? fridge;
            if (f == null) return false;
            int add = Math.Min(Math.Max(0, Max(f) - Stock(f)), Money + VegFood());
            f.SetAttribute(PellenorFarm.CropAttr, (short)(Stock(f) + add));
            for (int i = 0; i < Veg.Length; i++)
            {
                if (Veg[i] <= 0) continue;
                int bucket = (VMNetPellenorStandCmd.IsFish(i / 4) ? PellenorFarm.FishStar : PellenorFarm.FoodStar) + i % 4;
                f.SetAttribute(bucket, (short)(f.GetAttribute(bucket) + Veg[i]));
                // The sender's client mirrors the produce the city took.
                var held = mine ? vm.MyInventory.Find(x => x.GUID == VMNetPellenorStandCmd.Crops[i / 4]) : null;
                if (held != null)
                {
                    var counts = new[] { -1, -1, -1, -1 };
                    counts[i % 4] = Math.Max(0, PellenorFarm.At(held.Attributes, i % 4) - Veg[i]);
                    PellenorFarm.SetLocal(vm, held.GUID, counts);
                }
            }
            PellenorFarm.Clamp(f);
            if (PellenorDone != null) { try { PellenorDone(vm, this); } catch (Exception) { } }
            return true;
        }

        public override bool Verify(VM vm, VMAvatar caller)
        {
            if (caller == null || Open || Refused >= 0 || Veg == null || Veg.Length != 28 || Money < 0) return false;
            var fridge = vm.GetObjectById(ObjectID);
            if (fridge == null || !PellenorChefMeal.IsFridge(fridge)) return false;
            uint me = caller.PersistID;
            if (!VMNetPellenorStandCmd.Lives(vm, me)) { Refuse(vm, 3); return false; }
            if (Stock(fridge) >= Max(fridge)) { Refuse(vm, 4); return false; }
            foreach (var v in Veg) if (v < 0) return false;
            var link = vm.GlobalLink;
            if (link == null) return false;
            var taken = new List<int>();
            // The produce is taken one kind and star at a time; a shortfall gives back what was
            // taken. The money is charged last, and a failed charge gives the produce back.
            Action giveBack = () =>
            {
                foreach (int i in taken)
                    link.TokenRequest(vm, me, VMNetPellenorStandCmd.Crops[i / 4], VMTokenRequestMode.ModifyAttribute, new List<int> { i % 4, Veg[i] }, (a, b) => { });
            };
            Action<int> next = null;
            next = i =>
            {
                while (i < Veg.Length && Veg[i] == 0) i++;
                if (i >= Veg.Length)
                {
                    if (Money == 0) { vm.ForwardCommand(this); return; }
                    link.PerformTransaction(vm, false, me, uint.MaxValue, Money, (ok, amt, a, ba, b, bb) =>
                    {
                        if (!ok) { giveBack(); Refuse(vm, 0); return; }
                        vm.ForwardCommand(this);
                    });
                    return;
                }
                int at = i;
                link.TokenRequest(vm, me, VMNetPellenorStandCmd.Crops[at / 4], VMTokenRequestMode.TransactionAttribute, new List<int> { at % 4, Veg[at] }, (ok, res) =>
                {
                    if (!ok) { giveBack(); Refuse(vm, 1); return; }
                    taken.Add(at);
                    next(at + 1);
                });
            };
            next(0);
            return false;
        }

        public override void SerializeInto(BinaryWriter writer)
        {
            base.SerializeInto(writer);
            writer.Write(ObjectID);
            writer.Write(Money);
            writer.Write(Veg.Length);
            foreach (var v in Veg) writer.Write(v);
            writer.Write(Open);
            writer.Write(Refused);
        }

        public override void Deserialize(BinaryReader reader)
        {
            base.Deserialize(reader);
            ObjectID = reader.ReadInt16();
            Money = reader.ReadInt32();
            Veg = new int[Math.Min(28, reader.ReadInt32())];
            for (int i = 0; i < Veg.Length; i++) Veg[i] = reader.ReadInt32();
            Open = reader.ReadBoolean();
            Refused = reader.ReadSByte();
        }
    }
}
