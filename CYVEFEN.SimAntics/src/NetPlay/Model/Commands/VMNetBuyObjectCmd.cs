using System.IO;
using CYVEFEN.LotView.Model;
using CYVEFEN.SimAntics.Engine;
using CYVEFEN.SimAntics.Model;
using CYVEFEN.SimAntics.Model.Platform;
using CYVEFEN.SimAntics.Model.TSOPlatform;

namespace CYVEFEN.SimAntics.NetPlay.Model.Commands
{
    /// <summary>
    /// Buys an object from the catalogue and places it (position in 1/16 tiles; a free placement
    /// skips the test against other objects and may ask for a lift). It costs the catalogue price
    /// (the price of TargetUpgradeLevel when above 0) less the lot's discount, and belongs to the
    /// buyer, or with DonateMoney to the lot's owner. A player may buy only on a lot they live on,
    /// with the money for it, and not while the Repo Man locks the lot. On the server the price
    /// goes to the city and the city gives the object its persist id.
    /// </summary>
    public class VMNetBuyObjectCmd : VMNetCommandBodyAbstract
    {
        public uint GUID;
        public short x, y;
        public sbyte level;
        public Direction dir;
        public bool Free;
        public short Lift = short.MinValue;
        public byte TargetUpgradeLevel;
        public PurchaseMode Mode;
        /// <summary>The object id of what was bought, set when it runs (0 if nothing was).</summary>
        public short PellenorCreatedID;

        /// <summary>What this purchase costs on the lot, or -1 when it can't be bought.</summary>
        public int Price(VM vm)
        {
            var item = Content.Content.Get().WorldCatalog.GetItemByGUID(GUID);
            if (item == null) return -1;
            int price = (int)item.Value.Price;
            if (TargetUpgradeLevel > 0)
            {
                var up = Content.Content.Get().Upgrades.GetUpgradePrice(PellenorCraft.UpgradeFile(GUID), GUID, TargetUpgradeLevel, 0, 0);
                if (up == null) return -1;
                price = up.Value;
            }
            return price * (100 - VMBuildableAreaInfo.GetDiscountFor(item.Value, vm)) / 100;
        }

        public override bool Execute(VM vm, VMAvatar caller)
        {
            int price = Price(vm);
            if (price < 0) return false;
            var group = Place(vm, GUID, x, y, level, dir, Free, Lift);
            if (group == null) return false;
            uint owner = Mode == PurchaseMode.DonateMoney ? vm.TSOState.OwnerID : ActorUID;
            foreach (var o in group.Objects)
            {
                var state = o.PlatformState as VMTSOObjectState;
                if (state != null)
                {
                    state.OwnerID = owner;
                    state.UpgradeLevel = TargetUpgradeLevel;
                }
                o.UpdateTuning(vm);
            }
            group.Price = group.InitialPrice = price;
            var obj = group.BaseObject;
            PellenorCreatedID = obj.ObjectID;
            if (vm.IsServer && vm.GlobalLink != null)
            {
                if (price > 0) vm.GlobalLink.PerformTransaction(vm, false, ActorUID, uint.MaxValue, price, (success, amount, uid1, budget1, uid2, budget2) => { });
                vm.GlobalLink.RegisterNewObject(vm, obj, (id, pid) => vm.ForwardCommand(new VMNetUpdatePersistStateCmd { ObjectID = id, PersistID = pid }));
            }
            return true;
        }

        /// <summary>
        /// Makes an object and places it as a move would; null (and nothing made) when the place
        /// is refused.
        /// </summary>
        public static VMMultitileGroup Place(VM vm, uint guid, short x, short y, sbyte level, Direction dir, bool free, short lift)
        {
            var group = vm.Context.CreateObjectInstance(guid, LotTilePos.OUT_OF_WORLD, dir);
            if (group == null) return null;
            var flags = VMPlaceRequestFlags.UserBuildableLimit | (free ? VMPlaceRequestFlags.PellenorFree : VMPlaceRequestFlags.Default);
            VMContext.PellenorAsk(group, free ? lift : short.MinValue);
            var res = group.BaseObject.SetPosition(new LotTilePos(x, y, level), dir, vm.Context, flags);
            VMContext.PellenorAsk(group, short.MinValue);
            if (res.Status == VMPlacementError.Success) return group;
            group.Delete(vm.Context);
            return null;
        }

        public override bool Verify(VM vm, VMAvatar caller)
        {
            if (caller == null || PellenorBills.Locked(vm) || caller.AvatarState.Permissions < VMTSOAvatarPermissions.Roommate) return false;
            int price = Price(vm);
            return price >= 0 && price <= caller.TSOState.Budget.Value;
        }

        public override void SerializeInto(BinaryWriter writer)
        {
            base.SerializeInto(writer);
            writer.Write(GUID);
            writer.Write(x);
            writer.Write(y);
            writer.Write(level);
            writer.Write((byte)dir);
            writer.Write(Free);
            writer.Write(Lift);
            writer.Write(TargetUpgradeLevel);
            writer.Write((byte)Mode);
        }

        public override void Deserialize(BinaryReader reader)
        {
            base.Deserialize(reader);
            GUID = reader.ReadUInt32();
            x = reader.ReadInt16();
            y = reader.ReadInt16();
            level = reader.ReadSByte();
            dir = (Direction)reader.ReadByte();
            Free = reader.ReadBoolean();
            Lift = reader.ReadInt16();
            TargetUpgradeLevel = reader.ReadByte();
            Mode = (PurchaseMode)reader.ReadByte();
        }
    }
}
