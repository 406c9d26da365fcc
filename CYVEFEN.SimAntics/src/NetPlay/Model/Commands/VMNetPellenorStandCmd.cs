using System;
using System.IO;
using System.Threading;
using System.Collections.Generic;
using System.Linq;
using CYVEFEN.SimAntics.Engine;
using CYVEFEN.SimAntics.Primitives;
using CYVEFEN.SimAntics.NetPlay.Model;
using CYVEFEN.SimAntics.Engine.TSOTransaction;
using CYVEFEN.SimAntics.Model.TSOPlatform;
using CYVEFEN.Content;

namespace CYVEFEN.SimAntics.NetPlay.Model.Commands
{
    /// <summary>
    /// The growers stand. Players buy seeds and sell crops to the
    /// market here, stock the stand with their own crops and fish, and
    /// buy what other sellers have stocked. The server moves the money
    /// and the inventory tokens.
    /// </summary>
    public class VMNetPellenorStandCmd : VMNetCommandBodyAbstract
    {
        /// <summary>Buy seeds of a kind (see SeedNames).</summary>
        public const int BuySeeds = 0;
        /// <summary>Sell crop to the market. kind 0 carrot ... 6 pike (see Kinds).</summary>
        public const int SellToGame = 1;
        public const int Stock = 2;
        public const int Unstock = 3;
        public const int BuyCrops = 4;
        public const int SetShares = 5;
        // Stock handed back to a seller who no longer lives on the lot.
        public const int ReturnAll = 7;
        // Someone asked what the crops are worth today.
        public const int PriceQuery = 8;
        // Stock that sat too long: it leaves the stand and nobody is paid.
        public const int Spoil = 9;
        /// <summary>The server's answer to a PriceQuery, to the asker.</summary>
        public const int PriceAnswer = 254;
        /// <summary>
        /// The stand's sellers, as attributes on the stand's lead object:
        /// per slot the seller's id (two halves), their crop share and
        /// their plain stock of the garden kinds.
        /// </summary>
        public const int AttrSlots = 30;
        /// <summary>
        /// A slot is 7 attributes from 30 + slot*7: id low half, id high half, crop share, then
        /// plain stock of the four veggies. Eight slots fill 30..85, clear of the seed share (20),
        /// the crop share (21) and the old stock (22..25).
        /// </summary>
        public const int SlotSize = 7;
        public const int SlotCount = 8;
        /// <summary>
        /// Raised veggie stars per slot: 4 kinds times 3 stars is 12, so the 100..195 block holds
        /// eight slots.
        /// </summary>
        public const int AttrStar = 100;
        public const int StarSlotSize = 12;
        // Day a kind was last stocked, per seller per kind.
        public const int AttrDay = 200;
        // Fish: their stock and day tables, all their own.
        public const int AttrFish = 300;
        /// <summary>
        /// Fish day table: 3 per slot, 400..423. The veggie days take 4 per slot, 200..231.
        /// </summary>
        public const int AttrFishDay = 400;
        public const int AttrSeedShare = 20;
        public const int AttrCropShare = 21;
        public const int AttrStock = 22;
        // Crops the stand sells, in kind order; kinds past the garden's
        // four are the fish.
        public const int VegKinds = 4;
        public const int FishFirst = 4;
        public const int KindCount = 7;
        /// <summary>The highest crop share a seller may set.</summary>
        public static int CropCap
        {
            get
            {
                // The crop share cap stays between 0 and 500 whatever the rules hold.
                return Math.Max(0, Math.Min(500,
                    (int) CYVEFEN.SimAntics.Model.TSOPlatform.PellenorBillRules.F("garden.crop.cap", 50f)));
            }
        }
        public static readonly uint[] Seeds = { 307482551U, 326424352U, 333815594U, 316387469U };
        public static readonly uint[] Crops = {
            487838379U, 499489440U, 503171645U, 496350471U,
            1332850433U, 1332850434U, 1332850435U      // perch, trout, pike
        };
        public static readonly string[] SeedNames = { "Carrot Seeds", "Lettuce Seeds", "Tomato Seeds", "Green Bean Seeds" };
        public static readonly string[] Kinds = { "Carrots", "Lettuce", "Tomatoes", "Green Beans", "Perch", "Trout", "Pike" };
        public static int SeedPrice
        {
            get
            {
                return Math.Max(1, (int) CYVEFEN.SimAntics.Model.TSOPlatform.PellenorBillRules.F("garden.seed.price", 5f));
            }
        }
        public static int CropPrice
        {
            get
            {
                return Math.Max(1, (int) CYVEFEN.SimAntics.Model.TSOPlatform.PellenorBillRules.F("garden.crop.price", 2f));
            }
        }
        /// <summary>
        /// The last prices the server answered, per kind. 0 or less is
        /// no word yet (the kind's floor then).
        /// </summary>
        public static int[] MarketPrices = new int[7];
        /// <summary>
        /// What the market pays at least for a garden crop, when there is
        /// no market to ask.
        /// </summary>
        public static int CropFloor
        {
            get
            {
                return Math.Max(0, (int) CYVEFEN.SimAntics.Model.TSOPlatform.PellenorBillRules.F("garden.crop.floor", 2f));
            }
        }
        public static int CropFloorOf(int kind)
        {
            if (!IsFish(kind)) return CropFloor;
            // The fish index is clamped to 0..2 so the default table is never read out of range.
            return Math.Max(0, (int) CYVEFEN.SimAntics.Model.TSOPlatform.PellenorBillRules.F(
                "garden.fish.floor." + (kind - FishFirst),
                new[] { 3f, 5f, 10f }[Math.Max(0, Math.Min(2, kind - FishFirst))]));
        }
        public static int CropPriceOf(int kind)
        {
            if (!IsFish(kind)) return CropPrice;
            return Math.Max(1, (int) CYVEFEN.SimAntics.Model.TSOPlatform.PellenorBillRules.F(
                "garden.fish.price." + (kind - FishFirst),
                new[] { 3f, 5f, 10f }[Math.Max(0, Math.Min(2, kind - FishFirst))]));
        }
        /// <summary>
        /// The most one kind's stock at this stand can hold at once,
        /// across sellers and stars. Enforced server-side with the stock
        /// command.
        /// </summary>
        public static int StandMax
        {
            get
            {
                return Math.Max(1, Math.Min(30000,
                    (int) CYVEFEN.SimAntics.Model.TSOPlatform.PellenorBillRules.F("garden.stand.max", 2000f)));
            }
        }
        /// <summary>
        /// Units of stand stock promised to token or money requests still in flight, by Key. A take
        /// checks stock minus this, so two requests cannot both pass the check before either one's
        /// Execute lowers the attribute. An entry drops back when Execute runs on the server or a
        /// request fails. It is only touched under its own lock, because request callbacks, the
        /// sweep and Verify all change it.
        /// </summary>
        private static readonly Dictionary<string, int> Reserved = new Dictionary<string, int>();

        /// <summary>
        /// One seller at a stand: their share and their stock.
        /// </summary>
        public class SellerInfo
        {
            public uint Id;
            public int[] Stock = new int[7];       // total across stars, per kind
            public int[,] Stars = new int[7, 4];   // per kind and star
            public int Total
            {
                get { int n = 0; for (int k = 0; k < 7; k++) n += Stock[k]; return n; }
            }
            public int TotalOf(bool fish)
            {
                int n = 0;
                for (int k = 0; k < 7; k++) if (IsFish(k) == fish) n += Stock[k];
                return n;
            }
            public int Share;
            /// <summary>What the next crop costs them, at this stand.</summary>
            public int Cost(VM vm, int kind, int star)
            {
                // The share is a percent on top, rounded half to even. At a price of 2, a share of
                // 50 gives 2+1 = 3, but a share of 25 gives 2+round(0.5) = 2.
                int p = CYVEFEN.SimAntics.Engine.PellenorFarm.StarPrice(vm, CropPriceOf(kind), star);
                return p + (int)Math.Round(((double)p) * Share / 100.0);
            }
            public int Cost(VM vm, int star = 0) { return Cost(vm, 0, star); }
            public void Recount()
            {
                for (int k = 0; k < 7; k++)
                {
                    int n = 0;
                    for (int s = 0; s < 4; s++) n += Stars[k, s];
                    Stock[k] = n;
                }
            }
        }

        /// <summary>If this object is a growers stand.</summary>
        public static bool IsStand(VMEntity obj)
        {
            try
            {
                // Any failure reading the object's resource counts as not a stand.
                return obj != null && !(obj is VMAvatar)
                    && (((GameIffResource)obj.Object.Resource).MainIff.Filename ?? "").ToLowerInvariant() == "cartunleashed.iff";
            }
            catch (Exception) { return false; }
        }

        /// <summary>The object of the stand's multitile group that holds its attributes.</summary>
        public static VMEntity Lead(VMEntity obj)
        {
            // The parts of a multitile stand share one set of attributes, on the base object.
            return obj?.MultitileGroup?.BaseObject ?? obj;
        }

        public static uint OwnerOf(VMEntity stand)
        {
            return (Lead(stand)?.TSOState as VMTSOObjectState)?.OwnerID ?? 0u;
        }

        /// <summary>All stock of one kind at the stand, across sellers and stars.</summary>
        public static int StockOf(VMEntity stand, int kind)
        {
            // Old single-seller stock only ever held veggies, so fish get none of it.
            int n = kind < VegKinds ? Math.Max(0, (int)Lead(stand).GetAttribute(AttrStock + kind)) : 0;
            VMEntity lead = Lead(stand);
            for (int i = 0; i < SlotCount; i++)
            {
                if (SlotUid(lead, i) == 0) continue;
                for (int t = 0; t < 4; t++) n += Math.Max(0, (int)lead.GetAttribute(StockAttr(i, kind, t)));
            }
            return n;
        }

        /// <summary>
        /// The id is split over two short attributes, each read back as unsigned. An id of 0 marks
        /// an unused slot, so 0 can never be a seller.
        /// </summary>
        private static uint SlotUid(VMEntity lead, int slot)
        {
            int a = AttrSlots + slot * SlotSize;
            return (uint)(ushort)lead.GetAttribute(a) | ((uint)(ushort)lead.GetAttribute(a + 1) << 16);
        }

        private static int SlotOf(VMEntity lead, uint uid)
        {
            if (uid == 0) return -1;
            for (int i = 0; i < SlotCount; i++)
                if (SlotUid(lead, i) == uid) return i;
            return -1;
        }

        private static bool Empty(VMEntity lead, int slot)
        {
            for (int k = 0; k < KindCount; k++)
                for (int t = 0; t < 4; t++)
                    if (lead.GetAttribute(StockAttr(slot, k, t)) > 0) return false;
            return true;
        }

        /// <summary>
        /// The seller's slot, or a free one (unused, else one without
        /// stock) they would take; written to the stand if asked.
        /// </summary>
        private static int Take(VMEntity lead, uint uid, bool write)
        {
            // A seller already present keeps their slot. Otherwise a never-used slot is chosen
            // first, then one whose holder has no stock left at all; that holder's id and share
            // are lost when it is written.
            int slot = SlotOf(lead, uid);
            if (slot >= 0 || uid == 0) return slot;
            for (int i = 0; i < SlotCount && slot < 0; i++)
                if (SlotUid(lead, i) == 0) slot = i;
            for (int i = 0; i < SlotCount && slot < 0; i++)
                if (Empty(lead, i)) slot = i;
            if (slot >= 0 && write)
            {
                int a = AttrSlots + slot * SlotSize;
                lead.SetAttribute(a, (short)(ushort)(uid & 0xFFFF));
                lead.SetAttribute(a + 1, (short)(ushort)(uid >> 16));
                for (int i = 2; i < SlotSize; i++) lead.SetAttribute(a + i, 0);
                // Plain veggie stock was cleared with the slot fields above. Veggie stars
                // therefore start at 1 here, while fish start at 0 because they have no place in
                // the slot.
                for (int k = 0; k < KindCount; k++)
                    for (int t = IsFish(k) ? 0 : 1; t < 4; t++)
                        lead.SetAttribute(StockAttr(slot, k, t), 0);
                for (int k = 0; k < KindCount; k++) lead.SetAttribute(DayAttr(slot, k), 0);
            }
            return slot;
        }

        /// <summary>
        /// Moves the old single-seller stock and share into the owner's slot.
        /// </summary>
        private static void Migrate(VMEntity lead)
        {
            // Runs on every peer from Execute, so the stand's attributes change the same way
            // everywhere. With no owner, or no slot free, the old stock stays where it is and
            // Sellers still counts it as the owner's.
            int old = 0;
            for (int k = 0; k < VegKinds; k++) old += Math.Max(0, (int)lead.GetAttribute(AttrStock + k));
            int oldShare = lead.GetAttribute(AttrCropShare);
            if (old <= 0 && oldShare <= 0) return;
            uint owner = OwnerOf(lead);
            if (owner == 0) return;
            int slot = Take(lead, owner, true);
            if (slot < 0) return;
            int a = AttrSlots + slot * SlotSize;
            if (oldShare > 0 && lead.GetAttribute(a + 2) <= 0)
                lead.SetAttribute(a + 2, (short)Math.Min(CropCap, oldShare));
            for (int k = 0; k < VegKinds; k++)
            {
                // Attributes are shorts, so stock is held at 30000 or below.
                lead.SetAttribute(a + 3 + k, (short)Math.Min(30000,
                    Math.Max(0, (int)lead.GetAttribute(a + 3 + k)) + Math.Max(0, (int)lead.GetAttribute(AttrStock + k))));
                lead.SetAttribute(AttrStock + k, 0);
            }
            lead.SetAttribute(AttrCropShare, 0);
        }

        /// <summary>
        /// Everyone selling here, read off the stand's own attributes
        /// (its slots). Old stock (one seller, plain star) is counted
        /// as the owner's.
        /// </summary>
        public static List<SellerInfo> Sellers(VMEntity stand)
        {
            VMEntity lead = Lead(stand);
            var list = new List<SellerInfo>();
            if (lead == null) return list;
            for (int i = 0; i < SlotCount; i++)
            {
                uint id = SlotUid(lead, i);
                if (id == 0) continue;
                int a = AttrSlots + i * SlotSize;
                var s = new SellerInfo { Id = id, Share = Math.Max(0, Math.Min(CropCap, (int)lead.GetAttribute(a + 2))) };
                for (int k = 0; k < 7; k++)
                    for (int t = 0; t < 4; t++)
                        s.Stars[k, t] = Math.Max(0, (int)lead.GetAttribute(StockAttr(i, k, t)));
                s.Recount();
                list.Add(s);
            }
            int old = 0;
            for (int k = 0; k < 4; k++) old += Math.Max(0, (int)lead.GetAttribute(AttrStock + k));
            int oldShare = Math.Max(0, Math.Min(CropCap, (int)lead.GetAttribute(AttrCropShare)));
            uint owner = OwnerOf(lead);
            if (old > 0 || oldShare > 0)
            {
                if (owner != 0)
                {
                    var mine = list.FirstOrDefault(x => x.Id == owner);
                    if (mine == null)
                    {
                        mine = new SellerInfo { Id = owner };
                        list.Add(mine);
                    }
                    // A share set in the owner's slot wins over the old single-seller share.
                    if (mine.Share <= 0) mine.Share = oldShare;
                    for (int k = 0; k < 4; k++) mine.Stars[k, 0] += Math.Max(0, (int)lead.GetAttribute(AttrStock + k));
                    mine.Recount();
                }
            }
            return list;
        }

        public static SellerInfo SellerOf(VMEntity stand, uint uid)
        {
            var si = Sellers(stand).FirstOrDefault(x => x.Id == uid);
            if (si == null) si = new SellerInfo { Id = uid };
            return si;
        }

        /// <summary>
        /// Whether this avatar lives on this lot (owner or roommate).
        /// </summary>
        public static bool Lives(VM vm, uint uid)
        {
            try { return uid != 0 && (vm.TSOState.OwnerID == uid || vm.TSOState.Roommates.Contains(uid)); }
            catch (Exception) { return false; }
        }

        /// <summary>
        /// What a seed costs this caller at this stand: the owner pays
        /// no share, anyone else pays the owner's share on top.
        /// </summary>
        public static int SeedCost(VMEntity stand, bool owner, out int share)
        {
            // Example: a seed price of 5 with a 30 share gives round(1.5) = 2, so a non-owner pays
            // 7 and the owner pays 5.
            share = owner ? 0 : (int)Math.Round(((double)SeedPrice) * SeedShare(stand) / 100.0);
            return SeedPrice + share;
        }

        public static int SeedShare(VMEntity stand) { return Math.Max(0, Math.Min(100, (int)Lead(stand).GetAttribute(AttrSeedShare))); }
        public static int CropShare(VMEntity stand) { return Math.Max(0, Math.Min(CropCap, (int)Lead(stand).GetAttribute(AttrCropShare))); }

        /// <summary>
        /// What crop of this kind costs the buyer: the kind's price,
        /// plus the stand's share, a percentage (0..cap).
        /// </summary>
        public static int CropCost(VMEntity stand, int kind = 0)
        {
            int p = CropPriceOf(kind);
            return p + (int)Math.Round(((double) p) * CropShare(stand) / 100.0);
        }

        /// <summary>What the market pays for n of a kind: the market's answer, else the floor.</summary>
        public static int GamePrice(VM vm, int kind, int n)
        {
            var market = PellenorMarket;
            if (market != null) return market(kind, n);
            return CropFloorOf(kind) * n;
        }

        /// <summary>The last unit price heard for a kind, else its floor.</summary>
        public static int UnitPrice(int kind)
        {
            if (kind < 0 || kind >= KindCount) return CropFloor;
            if (MarketPrices[kind] <= 0) return CropFloorOf(kind);
            return MarketPrices[kind];
        }

        public byte Action;
        public byte Kind;
        public int Count;
        public int Value;           // for trades: the count the inventory holds afterwards
                                    // for set shares: the crop share, 0..cap
                                    // for price answer: prices
        /// <summary>
        /// Whose stock it is, when the seller is not the sender.
        /// </summary>
        public uint Seller;
        /// <summary>
        /// Which star of that crop (plain and the raised ones).
        /// </summary>
        public byte Star;
        /// <summary>What the trade cost or paid (0 when no money moved).</summary>
        public int Paid;
        /// <summary>The day a stock was put in (0 while unknown), for its age.</summary>
        public int Day;
        public short ObjectID;
        public bool Verified;
        /// <summary>If this kind is one of the garden's fish.</summary>
        public static bool IsFish(int kind) { return kind >= FishFirst; }
        /// <summary>Today in the ledger's day numbering (0 when unknown).</summary>
        private static int Today(VM vm)
        {
            try { return CYVEFEN.SimAntics.Engine.PellenorTired.Day(vm); }
            catch (Exception) { return 0; }
        }
        /// <summary>
        /// The attribute holding a seller slot's stock of a kind and star.
        /// </summary>
        public static int StockAttr(int slot, int kind, int star)
        {
            // Fish: 300 + slot*12 + (kind-4)*4 + star, with all four stars in their own table.
            // Raised veggie stars: 100 + slot*12 + kind*3 + (star-1). The plain veggie star sits
            // in the slot itself. Example: slot 2, lettuce (1), star 0 is 30+14+3+1 = 48; star 2
            // is 100+24+3+1 = 128; slot 1, trout (5), star 3 is 300+12+4+3 = 319.
            if (IsFish(kind)) return AttrFish + slot * StarSlotSize + (kind - FishFirst) * 4 + star;
            if (star > 0) return AttrStar + slot * StarSlotSize + kind * 3 + (star - 1);
            return AttrSlots + slot * SlotSize + 3 + kind;
        }
        /// <summary>
        /// The attribute holding the day a seller slot's stock of a kind
        /// was put in. A fish has a table of its own.
        /// </summary>
        public static int DayAttr(int slot, int kind)
        {
            if (IsFish(kind)) return AttrFishDay + slot * 3 + (kind - FishFirst);
            return AttrDay + slot * 4 + kind;
        }
        /// <summary>One kind's stock across stars at a slot, to keep the day only while something is left.</summary>
        private static int StockAll(VMEntity lead, int slot, int kind)
        {
            int n = 0;
            for (int s = 0; s < 4; s++) n += Math.Max(0, (int)lead.GetAttribute(StockAttr(slot, kind, s)));
            return n;
        }

        /// <summary>
        /// One reservation per lot, stand, kind, star and seller. Seller must be settled before the
        /// key is made (Unstock sets it to the caller first), or the reserve and the release would
        /// land on different entries.
        /// </summary>
        private string Key(VM vm) { return vm.GetHashCode() + ":" + (Lead(vm.GetObjectById(ObjectID))?.ObjectID ?? ObjectID) + ":" + Kind + ":" + Star + ":" + Seller; }
        private void Release(VM vm, int n)
        {
            lock (Reserved)
            {
                int r; Reserved.TryGetValue(Key(vm), out r); Reserved[Key(vm)] = Math.Max(0, r - n);
            }
        }
        private void Refuse(VM vm, int why)
        {
            // 0 funds, 1 supply or spoiled, 2 cap or inventory,
            // 3 not living here, 5 wrong profession.
            try { vm.SendDirectCommand(ActorUID, new VMNetPellenorStandCmd { ActorUID = ActorUID, ObjectID = -1, Action = 255, Count = why, Verified = true }); }
            catch (Exception) { }
        }

        /// <summary>
        /// Server only: hands stock back to sellers who no longer live
        /// on the lot, and takes stock that sat too long off the stand.
        /// </summary>
        public static void PellenorSweep(VM vm)
        {
            // Runs only on the server, and only for a lot with an owner and a global link.
            if (vm == null || !vm.IsServer || vm.GlobalLink == null || vm.TSOState == null
                || vm.TSOState.OwnerID == 0) return;
            var link = vm.GlobalLink;
            var standDone = new HashSet<short>();
            int today = Today(vm);
            int spoilDays = CYVEFEN.SimAntics.Engine.PellenorCropBatch.SpoilDays;
            foreach (var thing in vm.Entities.ToList())
            {
                if (!IsStand(thing)) continue;
                var lead = Lead(thing);
                // Every part of a multitile stand passes IsStand, so each lead is handled once.
                if (lead == null || !standDone.Add(lead.ObjectID)) continue;
                foreach (var s in Sellers(lead))
                {
                    bool live = Lives(vm, s.Id);
                    int slot = SlotOf(lead, s.Id);
                    for (int k = 0; k < 7; k++)
                    {
                        // An owner whose old stock is not yet in a slot has no day, and 0 is
                        // passed as unknown.
                        int stockedDay = slot < 0 ? 0 : lead.GetAttribute(DayAttr(slot, k));
                        bool spoiled = CYVEFEN.SimAntics.Engine.PellenorCropBatch.Spoiled(stockedDay, today, spoilDays);
                        if (live && !spoiled) continue;
                        for (int t = 0; t < 4; t++)
                        {
                            // The seller is the actor, so their own client mirrors the returned
                            // inventory count.
                            var cmd = new VMNetPellenorStandCmd
                            {
                                ActorUID = s.Id, ObjectID = lead.ObjectID,
                                Action = (byte)(spoiled ? Spoil : ReturnAll),
                                Kind = (byte)k, Star = (byte)t, Seller = s.Id, Verified = true,
                                Day = stockedDay
                            };
                            int star = t;
                            int n;
                            // Only the part not yet reserved is sent. Each later Verify runs the
                            // sweep again, and this keeps it from handing back or spoiling the
                            // same units twice while the first request is pending.
                            lock (Reserved)
                            {
                                int r; Reserved.TryGetValue(cmd.Key(vm), out r);
                                n = s.Stars[k, t] - r;
                                if (n > 0) Reserved[cmd.Key(vm)] = r + n;
                            }
                            if (n <= 0) continue;
                            cmd.Count = n;
                            // No token request is made: nobody receives the stock or is paid for
                            // it.
                            if (spoiled)
                            {
                                // Spoiled stock just leaves the stand.
                                vm.ForwardCommand(cmd);
                                continue;
                            }
                            var giveData = new List<int> { star, n };
                            if (stockedDay > 0) giveData.Add(stockedDay);
                            link.TokenRequest(vm, s.Id, Crops[k], VMTokenRequestMode.ModifyAttribute,
                                giveData,
                                (ok, res) =>
                                {
                                    if (!ok) { cmd.Release(vm, n); return; }
                                    cmd.Value = res != null && res.Count > 1 ? res[1] : n;
                                    vm.ForwardCommand(cmd);
                                });
                        }
                    }
                }
            }
        }
        private static readonly CYVEFEN.SimAntics.Engine.TSOTransaction.VMAsyncTransactionCallback Ignore =
            (a, b, c, d, e, f) => { };

        /// <summary>
        /// Checks a trade and runs its money and token requests; the
        /// command is forwarded, verified, once they went through.
        /// </summary>
        public override bool Verify(VM vm, VMAvatar caller)
        {
            // Commands the server built itself (sweep, answers, forwarded trades) arrive already
            // verified.
            if (Verified) return true;
            // 255 is a refusal, which only the server sends.
            if (Action == 255 || caller == null || vm.GlobalLink == null) return false;
            if (CYVEFEN.SimAntics.Model.TSOPlatform.PellenorBills.Locked(vm)) { Refuse(vm, 2); return false; }
            var lead = Lead(vm.GetObjectById(ObjectID));
            if (!IsStand(lead) || Kind >= KindCount || Star > 3) return false;
            uint me = caller.PersistID;
            uint owner = OwnerOf(lead);
            uint bank = uint.MaxValue;
            bool isOwner = me != 0 && me == owner;
            bool lives = Lives(vm, me);
            if (Action == ReturnAll) return false;   // server only
            // Any client request sweeps first, so stale stock leaves the stand before this trade
            // is checked against it.
            try { PellenorSweep(vm); } catch (Exception) { }   // return or spoil what has lain
            if (Action == Spoil || Action == PriceAnswer) return false;   // server only
            if (Action == PriceQuery)
            {
                // The market's prices per kind, answered back to the asker.
                uint who = ActorUID;
                var market = PellenorMarket;
                // Answered off the caller's thread. The seven prices travel in two commands:
                // Count, Value, Seller and Paid carry kinds 0..3, and Count, Value and Seller
                // carry kinds 4..6. Execute unpacks them in the same order.
                ThreadPool.QueueUserWorkItem(delegate
                {
                    try
                    {
                        int[] got = new int[7];
                        for (int k = 0; k < 7; k++) got[k] = market == null ? CropFloorOf(k) : market(k, -1);
                        vm.SendDirectCommand(who, new VMNetPellenorStandCmd
                        { ActorUID = who, ObjectID = -1, Action = PriceAnswer,
                          Kind = (byte)0, Count = got[0], Value = got[1], Seller = (uint)got[2],
                          Paid = got[3], Verified = true });
                        vm.SendDirectCommand(who, new VMNetPellenorStandCmd
                        { ActorUID = who, ObjectID = -1, Action = PriceAnswer,
                          Kind = (byte)1, Count = got[4], Value = got[5], Seller = (uint)got[6], Verified = true });
                    }
                    catch (Exception) { }
                });
                return false;
            }
            if (Action == SetShares)
            {
                // Sellers set their own crop share; only the owner sets
                // the seed share.
                if (!lives) return false;
                if (Take(lead, me, false) < 0 && !isOwner) { Refuse(vm, 2); return false; }
                // A non-owner cannot change the seed share: Count is replaced by the current one.
                // Execute also applies it only for the owner.
                Count = isOwner ? Math.Max(0, Math.Min(100, Count)) : SeedShare(lead);
                Value = Math.Max(0, Math.Min(CropCap, Value));
                Seller = me;
                return true;
            }
            // A trade moves 1..500 units.
            if (Count < 1 || Count > 500) return false;
            if (Action == BuySeeds && Kind >= Seeds.Length) { Refuse(vm, 2); return false; }
            if ((Action == SellToGame || Action == Stock) && lives && CYVEFEN.SimAntics.Engine.PellenorFarm.On(vm))
            {
                // A fish is the fisherman's to stock, a veggie the farmers'.
                if (!(IsFish(Kind) ? CYVEFEN.SimAntics.Engine.PellenorFarm.IsFisherman(vm, caller)
                      : CYVEFEN.SimAntics.Engine.PellenorFarm.IsFarmer(vm, caller)))
                { Refuse(vm, 5); return false; }
            }
            // Fish have no seeds; a seed purchase of a fish kind was refused above.
            uint seed = Kind < Seeds.Length ? Seeds[Kind] : 0;
            uint crop = Crops[Kind];
            int n = Count;
            var link = vm.GlobalLink;
            int star = Star;
            var forward = new System.Action<int>(delegate(int now)
            {
                // The count the inventory holds now.
                Value = now;
                Verified = true;
                vm.ForwardCommand(this);
            });
            switch (Action)
            {
                case BuySeeds:
                {
                    int share;
                    int each = SeedCost(lead, isOwner, out share);
                    // The buyer pays the full price first. The seeds are then granted, and only
                    // after that is the owner's share paid out, so a failed grant refunds the
                    // whole charge and pays no share.
                    link.PerformTransaction(vm, false, me, bank, each * n, (ok, s, a, b, sa, sb) =>
                    {
                        if (!ok) { Refuse(vm, 0); return; }
                        link.TokenRequest(vm, me, seed, VMTokenRequestMode.ModifyAttribute,
                            new List<int> { 0, n }, (tok, res) =>
                            {
                                // A failed grant gives the whole charge back.
                                if (!tok) { link.PerformTransaction(vm, false, bank, me, each * n, Ignore); Refuse(vm, 2); return; }
                                // The owner's share comes from the bank only after the seeds were
                                // granted.
                                if (share > 0 && owner != 0) link.PerformTransaction(vm, false, bank, owner, share * n, Ignore);
                                Paid = each * n;
                                forward(res != null && res.Count > 1 ? res[1] : n);
                            });
                    });
                    return false;
                }
                case SellToGame:
                {
                    if (!lives) { Refuse(vm, 3); return false; }
                    Seller = 0;
                    link.TokenRequest(vm, me, crop, VMTokenRequestMode.TransactionAttribute,
                        new List<int> { star, n }, (ok, res) =>
                        {
                            if (!ok) { Refuse(vm, 1); return; }
                            int price = GamePrice(vm, Kind, n);
                            Paid = price;
                            // A zero price moves no money, but the crop has already left the
                            // inventory.
                            if (price > 0) link.PerformTransaction(vm, false, bank, me, price, Ignore);
                            forward(res != null && res.Count > 1 ? res[1] : 0);
                        });
                    return false;
                }
                case Stock:
                {
                    if (!lives) return false;
                    Seller = me;
                    // Checked against stock already on the stand; pending stockings are not
                    // counted in it.
                    if (Take(lead, me, false) < 0 || StockOf(lead, Kind) + n > StandMax) { Refuse(vm, 2); return false; }
                    link.TokenRequest(vm, me, crop, VMTokenRequestMode.TransactionAttribute,
                        new List<int> { star, n }, (ok, res) =>
                        {
                            if (!ok) { Refuse(vm, 1); return; }
                            // The day the crop was cut, if the inventory
                            // knows it; else today.
                            Day = res != null && res.Count > 2 && res[2] > 0 ? res[2] : Today(vm);
                            forward(res != null && res.Count > 1 ? res[1] : 0);
                        });
                    return false;
                }
                case Unstock:
                case BuyCrops:
                {
                    // Taking one's own stock is always an unstock.
                    if (Action == Unstock || Seller == me || Seller == 0) { Action = Unstock; Seller = me; }
                    // SellerOf never returns null; an unknown seller comes back with empty stock.
                    var who = SellerOf(lead, Seller);
                    int slot = SlotOf(lead, Seller);
                    // Spoiled stock cannot be taken.
                    Day = slot < 0 ? 0 : lead.GetAttribute(DayAttr(slot, Kind));
                    if (CYVEFEN.SimAntics.Engine.PellenorCropBatch.Spoiled(Day, Today(vm), CYVEFEN.SimAntics.Engine.PellenorCropBatch.SpoilDays))
                    { Refuse(vm, 1); return false; }
                    int r2;
                    lock (Reserved)
                    {
                        Reserved.TryGetValue(Key(vm), out r2);
                        // who.Stars includes the owner's old stock at star 0. An unknown seller
                        // comes back empty, so this refuses them.
                        if (who.Stars[Kind, star] - r2 < n) { Refuse(vm, 1); return false; }
                        Reserved[Key(vm)] = r2 + n;
                    }
                    // Taking one's own stock is free; a purchase pays the seller's own price and
                    // share per unit.
                    int total = Action == Unstock ? 0 : who.Cost(vm, Kind, star) * n;
                    Paid = total;
                    var giveData = new List<int> { star, n };
                    if (Day > 0) giveData.Add(Day);
                    // give = the crop into the caller's inventory; on a
                    // failure the seller's takings go back.
                    System.Action give = () =>
                        link.TokenRequest(vm, me, crop, VMTokenRequestMode.ModifyAttribute, giveData, (ok2, res) =>
                    {
                        // On a failed grant the seller refunds the buyer directly and the
                        // reservation is dropped; no stand stock has moved, because Execute never
                        // ran.
                        if (!ok2) { if (total > 0) link.PerformTransaction(vm, false, who.Id, me, total, Ignore); Release(vm, n); Refuse(vm, 2); return; }
                        forward(res != null && res.Count > 1 ? res[1] : n);
                    });
                    // Pay first: a refusal moves no crop.
                    if (total == 0) give();
                    else link.PerformTransaction(vm, false, me, who.Id, total, (ok, sn, sa, sb, sc, sd) =>
                    {
                        if (!ok) { Release(vm, n); Refuse(vm, 0); return; }
                        give();
                    });
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Field order must match Deserialize exactly.
        /// </summary>
        public override void SerializeInto(BinaryWriter writer)
        {
            base.SerializeInto(writer);
            writer.Write(ObjectID);
            writer.Write(Action);
            writer.Write(Kind);
            writer.Write(Count);
            writer.Write(Value);
            writer.Write(Seller);
            writer.Write(Star);
            writer.Write(Paid);
            writer.Write(Day);
        }

        public override void Deserialize(BinaryReader reader)
        {
            base.Deserialize(reader);
            ObjectID = reader.ReadInt16();
            Action = reader.ReadByte();
            Kind = reader.ReadByte();
            Count = reader.ReadInt32();
            Value = reader.ReadInt32();
            Seller = reader.ReadUInt32();
            Star = reader.ReadByte();
            Paid = reader.ReadInt32();
            Day = reader.ReadInt32();
        }

        /// <summary>Raised after a stand command has run here.</summary>
        public static System.Action<VM, VMNetPellenorStandCmd> PellenorDone;
        /// <summary>Verification refused: why (0 funds, 1 supply, 2 cap, 3 not living here, 5 profession).</summary>
        public static System.Action<int> PellenorRefused;
        /// <summary>
        /// The market's pricing at the server, if there is one: (kind,
        /// count) -> the price for that many; a count of -1 asks the
        /// unit price.
        /// </summary>
        public static Func<int, int, int> PellenorMarket;

        public override bool Execute(VM vm)
        {
            if (Action == 255)
            {
                // A refusal, sent to the caller only.
                var refuse = PellenorRefused;
                if (refuse != null && ActorUID == vm.MyUID) { try { refuse(Count); } catch (Exception) { } }
                return true;
            }
            if (Action == PriceAnswer)
            {
                if (ActorUID == vm.MyUID)
                {
                    // The server's prices for today, per kind.
                    var got = (int[]) MarketPrices.Clone();
                    // Must mirror the packing in Verify's price query. Seller is unsigned on the
                    // wire and is cast back here.
                    if (Kind == 0) { got[0] = Count; got[1] = Value; got[2] = (int) Seller; got[3] = Paid; }
                    else { got[4] = Count; got[5] = Value; got[6] = (int) Seller; }
                    MarketPrices = got;
                    var done = PellenorDone;
                    if (done != null) { try { done(vm, this); } catch (Exception) { } }
                }
                return true;
            }
            var lead = Lead(vm.GetObjectById(ObjectID));
            if (lead != null && IsStand(lead) && Kind < KindCount && Star < 4)
            {
                Migrate(lead);
                if (Action == Stock)
                {
                    // The slot is written on every peer in the same order, so all peers pick the
                    // same slot.
                    int s = Take(lead, ActorUID, true);
                    if (s >= 0)
                    {
                        int at = StockAttr(s, Kind, Star);
                        int before = StockAll(lead, s, Kind);
                        // Held under 30000 for the short attribute. The day is blended using the
                        // count from before this stock was added.
                        lead.SetAttribute(at, (short)Math.Min(30000, Math.Max(0, (int)lead.GetAttribute(at)) + Count));
                        // The day to spoil by, blended with what was there.
                        if (Day > 0) lead.SetAttribute(DayAttr(s, Kind),
                                                       (short)CYVEFEN.SimAntics.Engine.PellenorCropBatch.StockDay(
                                                           before, lead.GetAttribute(DayAttr(s, Kind)), Count, Day));
                    }
                    else if (vm.IsServer && vm.GlobalLink != null)
                    {
                        // No slot was left when this stock arrived, so the crop goes back to the seller.
                        uint who = ActorUID; byte kind = Kind; byte star = Star;
                        var back = new List<int> { Star, Count };
                        if (Day > 0) back.Add(Day);
                        vm.GlobalLink.TokenRequest(vm, who, Crops[Kind], VMTokenRequestMode.ModifyAttribute, back, (ok, res) =>
                        {
                            if (!ok || res == null || res.Count < 2) return;
                            vm.ForwardCommand(new VMNetPellenorStandCmd { ActorUID = who, ObjectID = -1, Action = ReturnAll,
                                Kind = kind, Star = star, Seller = who, Count = 0, Value = res[1], Verified = true });
                        });
                    }
                }
                else if (Action == Unstock || Action == SellToGame || Action == BuyCrops || Action == ReturnAll
                         || Action == Spoil)
                {
                    int s = SlotOf(lead, (Action == Unstock && Seller == 0) ? ActorUID : Seller);
                    if (s >= 0)
                    {
                        int at = StockAttr(s, Kind, Star);
                        lead.SetAttribute(at, (short)Math.Max(0, lead.GetAttribute(at) - Count));
                        // Once a kind runs out its day is cleared, so the next stocking is not
                        // aged by the old batch.
                        if (StockAll(lead, s, Kind) <= 0) lead.SetAttribute(DayAttr(s, Kind), 0);
                    }
                }
                else if (Action == SetShares)
                {
                    // Only the owner sets the seed share. Any actor takes or keeps a slot for
                    // their crop share.
                    if (ActorUID == OwnerOf(lead) && ActorUID != 0)
                        lead.SetAttribute(AttrSeedShare, (short)Math.Max(0, Math.Min(100, Count)));
                    int s = Take(lead, ActorUID, true);
                    if (s >= 0) lead.SetAttribute(AttrSlots + s * SlotSize + 2, (short)Math.Max(0, Math.Min(CropCap, Value)));
                }
                if (vm.IsServer)
                {
                    if (Action == Unstock || Action == SellToGame || Action == BuyCrops || Action == ReturnAll
                        || Action == Spoil)
                    {
                        // Server only: the attribute now shows the take, so the reservation it was
                        // held under is given back.
                        Release(vm, Count);
                    }
                }
                // A sale from another seller's stock counts for that
                // seller's profession.
                if (Action == BuyCrops && Seller != 0 && Seller != ActorUID && CYVEFEN.SimAntics.Engine.PellenorFarm.On(vm))
                {
                    var me = vm.GetAvatarByPersist(ActorUID);
                    if (me != null) CYVEFEN.SimAntics.Engine.PellenorProfession.CreditCustomer(vm, Seller, me, IsFish(Kind) ? 3 : 2);
                }
            }
            // The caller's own inventory counts, mirrored locally.
            if (Action != SetShares && Action != Spoil && Kind < KindCount && Star < 4 && ActorUID == vm.MyUID && vm.MyUID != 0)
            {
                // Seeds hold one count. For crops only the traded star's entry carries Value; the
                // rest are -1.
                if (Action == BuySeeds)
                {
                    if (Kind < Seeds.Length)
                        CYVEFEN.SimAntics.Engine.PellenorFarm.SetLocal(vm, Seeds[Kind], new[] { Value });
                }
                else CYVEFEN.SimAntics.Engine.PellenorFarm.SetLocal(vm, Crops[Kind],
                    new[] { -1, -1, -1, -1 }.Select((x, i) => i == Star ? Value : -1).ToArray());
            }
            var tell = PellenorDone;
            if (tell != null) { try { tell(vm, this); } catch (Exception) { } }
            return true;
        }
    }
}
