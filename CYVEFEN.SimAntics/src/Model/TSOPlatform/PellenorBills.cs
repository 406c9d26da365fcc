/*
 * Tracks utility costs for residential lots, bills the residents once per configured week,
 * collects payment through the VM's global link, and sends a repossession NPC after too many
 * missed bills. Minute drives accrual, auto-pay countdowns, repo checks and week closing. RepoStep
 * delivers queued notices, applies debug requests and moves the repossession job on by one state
 * per call. Static dictionaries keyed by lot ID, or by lot and person, hold the presence snapshot,
 * pending auto-pay delays, payments in flight, notices and jobs, and each is guarded by its own
 * lock. Balances per person come from PellenorLedger, and the lot's bill state is serialised to
 * clients through Sync after each change.
 */
using CYVEFEN.Content;
using CYVEFEN.Content.Interfaces;
using CYVEFEN.Files.Formats.IFF;
using CYVEFEN.Files.Formats.IFF.Chunks;
using CYVEFEN.LotView.Model;
using CYVEFEN.SimAntics.Engine;
using CYVEFEN.SimAntics.Engine.TSOTransaction;
using CYVEFEN.SimAntics.Entities;
using CYVEFEN.SimAntics.NetPlay.Model.Commands;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace CYVEFEN.SimAntics.Model.TSOPlatform
{
    /// <summary>
    /// Server half of the lot utilities:
    ///  - residents at home accrue a running cost each minute from lights,
    ///    electronics, fridges, metered use, fountains and pool tiles
    ///  - once a week the accrued cost is capped, billed per person and either
    ///    paid automatically or left due
    ///  - somebody who misses enough bills gets a Repo Man, who takes things
    ///    to cover the debt
    /// The data is synchronised with the client in a data command.
    /// </summary>
    public static class PellenorBills
    {
        /* ---------------- classification ---------------- */

        private static Dictionary<uint, int> ClassCache = new Dictionary<uint, int>();
        /// <summary>
        /// Rules version that ClassCache was filled under. Minute empties the cache and records the
        /// new version whenever PellenorBillRules.Version stops matching, so edited word lists also
        /// apply to GUIDs that were already classified.
        /// </summary>
        private static int ClassCacheRules = -1;

        /// <summary>
        /// Case-insensitive substring test. It returns true on the first word found anywhere in the
        /// label, so "Lamp" matches "Floor Lamp" as well as "Lamp".
        /// </summary>
        private static bool Has(string label, string[] words)
        {
            // Words are tried in list order, and the loop stops at the first hit.
            foreach (var w in words)
                if (label.IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0) return true;
            return false;
        }

        // -1 = ignored; 0 = light; 1 = electronic; 2 = fridge; 3 = metered use;
        // 4 = fountain (aquarium)
        private static int Classify(VMEntity ent)
        {
            // Objects with no OBJ definition or a GUID of 0 are never classified or cached; they
            // always count as ignored.
            var guid = ent.Object?.OBJ?.GUID ?? 0;
            if (guid == 0) return -1;
            // A cache hit returns early. The cache is keyed by the piece's own GUID, even though
            // the catalog lookup below may use the master GUID.
            int cached; lock (ClassCache) { if (ClassCache.TryGetValue(guid, out cached)) return cached; }

            // The chunk label is the text that every name rule below is matched against.
            string label = ((IffChunk)ent.Object.OBJ).ChunkLabel ?? "";
            // Pieces of a multitile object are looked up under their group's master definition.
            // Without a group or master, the piece's own GUID is used.
            var masterGuid = ent.MultitileGroup?.BaseObject?.MasterDefinition?.GUID ?? guid;
            int category = -1;
            try {
                // Tries the master GUID first, then the piece's own GUID. Any exception leaves
                // category at -1, so only the name rules can classify the object.
                var item = Content.Content.Get().WorldCatalog.GetItemByGUID(masterGuid) ??
                           Content.Content.Get().WorldCatalog.GetItemByGUID(guid);
                if (item != null) category = item.Value.Category;
            } catch (Exception) { }

            int result = -1;
            // The light category list is read up front because the light branch tests both
            // category and name.
            var lights = PellenorBillRules.Words("light.cats", "19");
            // Rules are tested in this order and the first hit wins: free names, fridge, fountain,
            // electronics, metered use, lights by category or name, then metered use by category.
            // A label containing both "Fridge" and "Light" is therefore a fridge, and a
            // "Fireplace" stays free even if its catalog category is a light category.
            if (Has(label, PellenorBillRules.Words("free.names",
                 "Door,Window,Candle,Fireplace,Torch"))) result = -1;
            else if (Has(label, PellenorBillRules.Words("fridge.names",
                 "Fridge,Refrigerator"))) result = 2;
            else if (Has(label, PellenorBillRules.Words("fountain.names",
                 "Fountain,Aquarium"))) result = 4;
            else if (Has(label, PellenorBillRules.Words("electronics.names",
                 "Television,TV,Stereo,Computer,Pinball,Slot Machine,Arcade,Jukebox,Video Game,VR,Speakers,DJ Station,Alarm"))) result = 1;
            else if (Has(label, PellenorBillRules.Words("use.names",
                 "Stove,Oven,Microwave,Dishwasher,Sink,Toilet,Shower,Tub,Bath,Coffee,Espresso,Washer,Dryer,Food Processor,Toaster,Blender,Trash Compactor"))) result = 3;
            else if (lights.Contains(category.ToString()) ||
                     Has(label, PellenorBillRules.Words("light.names", "Lamp,Light,Chandelier,Sconce"))) result = 0;
            else if (PellenorBillRules.Words("use.cats", "14").Contains(category.ToString())) result = 3;

            // Negative results are cached too, so objects that are never billed are not looked up
            // again until the rules change.
            lock (ClassCache) ClassCache[guid] = result;
            return result;
        }

        /* ---------------- notices ---------------- */

        private class Note
        {
            /// <summary>
            /// Log is the line for the lot's log and Notice is the text for the targeted person.
            /// Post turns null into empty strings.
            /// </summary>
            public string Log = "";
            public string Notice = "";
            /// <summary>
            /// Person the notice is addressed to. Repo settlement messages use 0.
            /// </summary>
            public uint Target;
            /// <summary>
            /// Sound code passed to the client: Post uses 1 for a new bill, 2 for a successful
            /// payment and 0 otherwise.
            /// </summary>
            public byte Sound;
        }

        /// <summary>
        /// Notices waiting per lot ID. Post appends to a lot's list, including from transaction
        /// callbacks. RepoStep takes and clears the list, then sends one Sync per note.
        /// </summary>
        private static Dictionary<uint, List<Note>> Notes = new Dictionary<uint, List<Note>>();

        /// <summary>
        /// Queues the notice instead of sending it, so delivery waits for the next RepoStep on that
        /// lot, including for notices raised inside payment callbacks.
        /// </summary>
        private static void Post(uint lot, string log, string notice, uint target, byte sound)
        {
            lock (Notes)
            {
                List<Note> list;
                // Creates the lot's list on its first notice.
                if (!Notes.TryGetValue(lot, out list)) { list = new List<Note>(); Notes[lot] = list; }
                list.Add(new Note { Log = log ?? "", Notice = notice ?? "", Target = target, Sound = sound });
            }
        }

        /// <summary>
        /// Prefers the avatar present on the lot, then the name service. A missing name or any
        /// exception yields "Someone", so every message has a name in it.
        /// </summary>
        private static string NameOf(VM vm, uint uid)
        {
            try
            {
                var av = vm.GetAvatarByPersist(uid);
                if (av?.Name != null) return av.Name;
                return vm.TSOState.Names.GetNameForID(vm, uid) ?? "Someone";
            }
            catch (Exception) { return "Someone"; }
        }

        /* ---------------- accrual ---------------- */

        private static Dictionary<uint, HashSet<uint>> Home = new Dictionary<uint, HashSet<uint>>();
        /// <summary>
        /// Home holds the residents seen present at the last Minute per lot, and HomeAt holds the
        /// tick time of that snapshot. Together they tell arrivals apart from people already there.
        /// </summary>
        private static Dictionary<uint, long> HomeAt = new Dictionary<uint, long>();

        /// <summary>
        /// Roommates plus the owner. An owner ID of 0 is left out, and the set drops the owner if
        /// they are also listed as a roommate.
        /// </summary>
        private static HashSet<uint> Residents(VMTSOLotState state)
        {
            var set = new HashSet<uint>(state.Roommates);
            if (state.OwnerID != 0) set.Add(state.OwnerID);
            return set;
        }

        /// <summary>Makes sure every resident + anyone who still owes has his own tab</summary>
        private static void RefreshTabs(VMTSOLotState state)
        {
            var bills = state.Bills;
            var residents = Residents(state);
            // Get's return value is unused here; the call is made so each resident has a tab
            // before the copy loop below.
            foreach (var uid in residents) bills.Get(uid);
            // Iterates over a copied key list because tabs are removed inside the loop.
            foreach (var uid in bills.People.Keys.ToList())
            {
                var t = bills.People[uid];
                // A former resident's tab is kept while it still holds accrued cost, so CloseWeek
                // can still bill it. Once it is at zero it is dropped.
                if (!residents.Contains(uid) && t.Accrued <= 0f) { bills.People.Remove(uid); continue; }
                var e = PellenorLedger.Get(uid);
                // Due, misses and auto-pay are copied from the ledger so the synced lot state
                // shows ledger values. The tab itself accumulates only Accrued.
                t.Due = e.Due; t.Misses = e.Misses; t.AutoPay = e.AutoPay;
            }
        }

        public static void Minute(VM vm)
        {
            var state = vm.TSOState;
            var bills = state?.Bills;
            // Lots with no bill state, TS1 mode, community lots and lots without an owner never
            // accrue and never close a week.
            if (bills == null || vm.TS1 || state.CommunityLot || state.OwnerID == 0) return;

            // The rules are refreshed on every call, before the enabled switch is read.
            PellenorBillRules.Refresh();
            if (PellenorBillRules.F("enabled", 1) == 0) return;
            // Clearing under the rules version keeps cached classes consistent with the current
            // word lists.
            lock (ClassCache) { if (ClassCacheRules != PellenorBillRules.Version) { ClassCache.Clear(); ClassCacheRules = PellenorBillRules.Version; } }

            var residents = Residents(state);
            // Only resident avatars with a persist ID count as present. Visitors never take a
            // share, and a person is counted once even if they have several entities.
            var live = vm.Entities.Where(x => x is VMAvatar && x.PersistID > 0 && residents.Contains(x.PersistID))
                                  .Select(x => x.PersistID).Distinct().ToList();
            // somebody who comes home, or is at home when the lot was not seen for
            // half a minute, is seen afresh
            bool wokeUp = false;
            // 300000000 ticks is 30 seconds. If the lot's snapshot is missing or older than that,
            // everyone present counts as newly home.
            var now0 = DateTime.UtcNow.Ticks;
            HashSet<uint> before;
            lock (Home)
            {
                long when;
                if (!Home.TryGetValue(state.LotID, out before) ||
                    !HomeAt.TryGetValue(state.LotID, out when) || now0 - when > 300000000L)
                    before = new HashSet<uint>();
                // The snapshot is replaced on every call, including when nobody is home, so
                // someone who leaves and comes back is an arrival again.
                Home[state.LotID] = new HashSet<uint>(live);
                HomeAt[state.LotID] = now0;
            }
            // Each arrival gets a repo check and forces a sync below. The return for an empty lot
            // comes after the snapshot update but before the minute counter, so the billing week
            // only advances while a resident is home.
            foreach (var uid in live) if (!before.Contains(uid)) { wokeUp = true; CheckRepo(vm, uid); }
            if (live.Count == 0) return;

            // Week length in counted minutes, at least 60. The default of 10080 is seven days of
            // 1440 minutes.
            int week = Math.Max(60, (int)PellenorBillRules.F("week.minutes", 10080));
            // Weekly prices are divided by the fixed 10080, whatever week.minutes is set to. At
            // the default, a running light adds 1 / 10080 per minute.
            float mult = 1f / 10080f;              // the specification is per week; we count per minute
            // Indexed by Classify's result. Slot 3 is an hourly price turned into a per-minute
            // price (0.75 / 60 = 0.0125 per running minute); the other slots are weekly prices.
            float[] weekly = {
                PellenorBillRules.F("light.week", 1) * mult,
                PellenorBillRules.F("electronics.week", 2) * mult,
                PellenorBillRules.F("fridge.week", 4) * mult,
                PellenorBillRules.F("use.hour", 0.75f) / 60f,       // per use, not per week
                PellenorBillRules.F("fountain.week", 3) * mult
            };
            float rate = 0f;
            // Each multitile group is charged at most once per minute. A group is marked only when
            // one of its pieces runs, so an idle piece does not stop a running piece of the same
            // group from counting.
            var counted = new HashSet<VMMultitileGroup>();
            foreach (var obj in vm.Entities)
            {
                if (obj is VMAvatar) continue;
                if (obj.MultitileGroup == null) continue;
                // Objects held out of the world draw nothing.
                if (obj.Position == LotTilePos.OUT_OF_WORLD) continue;
                if (counted.Contains(obj.MultitileGroup)) continue;
                // Classify serves repeated GUIDs from the cache, so this loop does not query the
                // catalog for every piece.
                int cls = Classify(obj);
                if (cls < 0) continue;
                bool running;
                switch (cls)
                {
                    // Lights draw only while they contribute light. Electronics and metered use
                    // draw only while UseCount is above zero. Fridges and fountains draw all the
                    // time.
                    case 0: running = obj.GetValue(VMStackObjectVariable.LightingContribution) > 0; break;
                    case 1: case 3: running = obj.GetValue(VMStackObjectVariable.UseCount) > 0; break;
                    default: running = true; break;
                }
                if (!running) continue;   // not being used this minute: the electricity isn't running
                counted.Add(obj.MultitileGroup);
                rate += weekly[cls];
            }

            // With no room info, the pool charge is skipped.
            var vmCtxRooms = vm.Context.RoomInfo;
            if (vmCtxRooms != null)
            {
                int pool = 0;
                // Room 0 is skipped, and each pool room adds its area in tiles. A 12-tile pool at
                // the default 1 per tile per week adds 12 / 10080 per minute, even when no object
                // is running.
                for (int i = 1; i < vmCtxRooms.Length; i++) if (vmCtxRooms[i].Room.IsPool) pool += vmCtxRooms[i].Room.Area;
                rate += pool * PellenorBillRules.F("pool.tile.week", 1f) * mult;
            }

            // The standing charge and the split happen only when something draws a rate, so an
            // idle lot without a pool accrues nothing this minute.
            if (rate > 0f)
            {
                // a standing charge by lot size, capped
                int sx = state.Size & 0xFF, sy = (state.Size >> 8) & 0xFF;
                // The divisor is the largest buildable-size index plus three, so it is at least 4.
                int mx = Math.Max(1, VMBuildableAreaInfo.BuildableSizes.Length - 1) + 3;
                // The standing charge scales with (sx + sy) / mx and is capped at 1. If sx + sy
                // equals half of mx, the charge is 60 of the default 120 per week, converted per
                // minute.
                rate += PellenorBillRules.F("lot.week.max", 120f) * Math.Min(1f, (sx + sy) / (float)mx) * mult;

                // everybody at home this minute pays the lot's bills equally
                float share = rate / live.Count;
                // Everyone present gets rate / count. With a rate of 0.002 and two people home,
                // each tab gains 0.001.
                foreach (var uid in live) bills.Get(uid).Accrued += share;
            }

            // Week length, cap and miss limit are written every minute, so the synced state
            // follows the current rules.
            bills.WeekMinutes = week;
            float cap = PellenorBillRules.F("cap", 524);
            // With cap.per.week on, the cap follows the week length: a 5040-minute week halves 524
            // to 262.
            if (PellenorBillRules.F("cap.per.week", 1) != 0) cap *= week / 10080f;
            bills.Cap = Math.Max(1, (int)Math.Round(cap));
            // Clamped to 1..200 so it fits the byte field.
            bills.MissLimit = (byte)Math.Max(1, Math.Min(200, PellenorBillRules.F("misses", 3)));

            // auto-pay waits the tuned interval before it goes to PELLENOR
            List<uint> paynow = null;
            // Counts down the pending auto-pay delay of each current resident. A key that reaches
            // zero is removed and collected, and the payment runs outside the lock.
            lock (PayAt)
            {
                foreach (var uid in residents)
                {
                    var key = Key(state.LotID, uid);
                    int m;
                    if (!PayAt.TryGetValue(key, out m)) continue;
                    // Keys still above zero are written back with one minute less.
                    if (--m <= 0) { PayAt.Remove(key); if (paynow == null) paynow = new List<uint>(); paynow.Add(uid); }
                    else PayAt[key] = m;
                }
            }
            // Auto-pay is checked again at payment time, so turning it off during the delay
            // cancels that charge.
            if (paynow != null) foreach (var uid in paynow) if (PellenorLedger.Get(uid).AutoPay) TryPay(vm, uid);
            // the people at home are checked for repossession every five minutes
            if (bills.Minutes % 5 == 0) foreach (var uid in live) CheckRepo(vm, uid);

            // Minutes counts only minutes with someone home. At week length, CloseWeek bills
            // everyone and resets the counter to 0.
            bills.Minutes++;
            if (bills.Minutes >= week) { CloseWeek(vm); }
            else if (wokeUp || bills.Minutes % Math.Max(1, (int)PellenorBillRules.F("sync.minutes", 60)) == 0)
            {
                // Within a week, tabs are refreshed and synced on an arrival and every
                // sync.minutes (default 60).
                RefreshTabs(state);
                Sync(vm, null);
            }
        }

        private static void CloseWeek(VM vm)
        {
            var state = vm.TSOState;
            var bills = state.Bills;
            // The cap applies to the lot's total. With a cap of 524 and tabs of 600 and 200, the
            // factor is 0.655, giving shares of 393 and 131.
            float total = bills.People.Values.Sum(x => x.Accrued);
            float factor = (total > bills.Cap && total > 0f) ? bills.Cap / total : 1f;
            // Iterates over a copy of the entries.
            foreach (var kv in bills.People.ToList())
            {
                var uid = kv.Key; var tab = kv.Value;
                // Empty tabs get no bill and cannot raise a miss.
                if (tab.Accrued <= 0f) continue;
                float share = tab.Accrued * factor;
                // The tab is cleared before the ledger is charged; the scaled share is carried in
                // share.
                tab.Accrued = 0f;
                int bill = 0;
                var e = PellenorLedger.Update(uid, x => {
                    // Ledger Credit carries fractions between weeks. A share of 10.3 with no
                    // credit bills 11 and leaves a credit of 0.7. Next week a share of 5.2 becomes
                    // a charge of 4.5, bills 5 and leaves a credit of 0.5. A share at or below the
                    // credit only reduces the credit.
                    float charge = share - x.Credit;
                    if (charge <= 0) { x.Credit = -charge; return; }
                    // Subtracting a tiny amount before rounding up means a charge such as 10.00005
                    // bills 10 rather than 11.
                    bill = (int)Math.Ceiling(charge - 0.0001f);
                    x.Credit = bill - charge;
                    // a new bill on top of an unpaid one counts as a miss
                    if (x.Due > 0 && x.Misses < 250) x.Misses++;
                    // Unpaid bills add up in Due until a payment or a repo visit reduces it.
                    x.Due += bill;
                });
                // When credit covered the share there is no notice, payment or repo check.
                if (bill <= 0) continue;
                tab.LastBill = bill;
                var name = NameOf(vm, uid);
                // Adds miss text only when the ledger has misses, for example " Unpaid bills: 2 of
                // 3.".
                string miss = e.Misses > 0 ? " Unpaid bills: " + e.Misses + " of " + bills.MissLimit + "." : "";
                Post(state.LotID, "A bill of $" + bill + " arrived for " + name + "." + miss,
                     "Your bill of $" + bill + " arrived." + miss, uid, 1);
                if (e.AutoPay)
                {
                    // paid at once, or after the tuned delay
                    int minutes = (int)PellenorBillRules.F("autopay.delay.minutes", 1);
                    // A delay of 0 or less pays at once. Otherwise PayAt holds the delay in
                    // counted minutes, which Minute runs down for residents.
                    if (minutes <= 0) TryPay(vm, uid);
                    else lock (PayAt) PayAt[Key(state.LotID, uid)] = minutes;
                }
                else CheckRepo(vm, uid);
            }
            // Starts the next week's count; the refresh below then drops empty tabs of people who
            // have left.
            bills.Minutes = 0;
            RefreshTabs(state);
            Sync(vm, null);
        }

        /// <summary>
        /// Lot ID in the high 32 bits and person in the low 32, so the same person has a separate
        /// entry on each lot.
        /// </summary>
        private static ulong Key(uint lot, uint uid) { return ((ulong)lot << 32) | uid; }

        /// <summary>
        /// Remaining counted minutes before auto-pay, per lot and person.
        /// </summary>
        private static Dictionary<ulong, int> PayAt = new Dictionary<ulong, int>();
        /// <summary>
        /// Lot-and-person keys with a payment transaction still in flight.
        /// </summary>
        private static HashSet<ulong> Paying = new HashSet<ulong>();

        /* ---------------- sync + paying ---------------- */

        private static void Sync(VM vm, Note note)
        {
            // Every command carries the whole serialised bill state, so the client replaces its
            // copy each time. A note adds the log, notice, target and sound.
            var bills = vm.TSOState.Bills;
            var cmd = new VMNetPellenorBillCmd();
            if (note != null) { cmd.Log = note.Log; cmd.Notice = note.Notice; cmd.Target = note.Target; cmd.Sound = note.Sound; }
            using (var ms = new MemoryStream())
            {
                // The writer is disposed before ToArray; MemoryStream.ToArray still returns the
                // data after the stream is closed.
                using (var w = new BinaryWriter(ms)) { bills.SerializeInto(w); }
                cmd.State = ms.ToArray();
            }
            // Each call sends one command.
            vm.SendCommand(cmd);
        }

        /// <summary>Charges the person's due bills through the global link.</summary>
        public static void TryPay(VM vm, uint uid)
        {
            var state = vm.TSOState;
            if (state == null || vm.GlobalLink == null) return;
            // Charges the whole Due as it is at call time. The callback subtracts that same
            // amount, so bills added while the transaction runs stay due.
            int amount = PellenorLedger.Get(uid).Due;
            // Nothing is sent when nothing is owed.
            if (amount <= 0) return;
            // Same packing as Key.
            var key = ((ulong)state.LotID << 32) | uid;
            // If a payment for this person on this lot is already pending, Add returns false and
            // no second charge is made.
            lock (Paying) { if (!Paying.Add(key)) return; }
            uint lot = state.LotID;
            string name = NameOf(vm, uid);
            try
            {
                // The person's ID comes before uint.MaxValue here; Settle's refund passes them in
                // the opposite order.
                vm.GlobalLink.PerformTransaction(vm, false, uid, uint.MaxValue, amount,
                    new VMAsyncTransactionCallback((success, amt, u1, b1, u2, b2) =>
                    {
                        // The pending mark is cleared first, whatever the outcome, so a later try
                        // can run.
                        lock (Paying) Paying.Remove(key);
                        if (success)
                        {
                            // Reaching zero also resets misses and repo tries, which ends repo
                            // eligibility. A partial remainder keeps its misses.
                            PellenorLedger.Update(uid, x => { x.Due -= amount; if (x.Due <= 0) { x.Due = 0; x.Misses = 0; x.Tries = 0; } });
                            Post(lot, name + " paid bills of $" + amount + ".", "Your bills of $" + amount + " are paid.", uid, 2);
                        }
                        else
                        {
                            // A failed payment leaves the ledger unchanged; only a notice is
                            // queued.
                            Post(lot, name + " could not pay bills of $" + amount + ": not enough money.",
                                 "Your bills of $" + amount + " could not be paid: not enough money.", uid, 0);
                        }
                    }));
            }
            catch (Exception) { lock (Paying) Paying.Remove(key); }
        }

        public static void SetAutoPay(VM vm, uint uid, bool on)
        {
            var cur = PellenorLedger.Get(uid);
            // When the value does not change, there is no ledger write, notice or payment.
            if (cur.AutoPay == on) return;
            PellenorLedger.Update(uid, x => x.AutoPay = on);
            // The log line is posted with an empty notice text.
            Post(vm.TSOState.LotID, NameOf(vm, uid) + (on ? " turned automatic bill payment on." : " turned automatic bill payment off."), "", uid, 0);
            // Turning auto-pay on tries to pay the current due at once.
            if (on) TryPay(vm, uid);
        }

        /* ==================== Repo Man ==================== */

        private static string Who()
        {
            // First word of the repo.name rule, or the default. Spawn, check-in and the stray
            // search all match avatars by this name, so they must agree.
            return PellenorBillRules.Words("repo.name", "Repo Man").FirstOrDefault() ?? "Repo Man";
        }

        private class RepoTarget
        {
            /// <summary>
            /// Object ID of the group's base object; the act and claim commands target it.
            /// </summary>
            public short ID;
            /// <summary>
            /// IDs of every piece, sent with the claim command.
            /// </summary>
            public short[] All;
            /// <summary>
            /// The group's price, credited toward the debt when the item is claimed.
            /// </summary>
            public int Value;
            public string Name;
            public LotTilePos Pos;
            /// <summary>
            /// Positions of every piece; Spots searches around them and Near measures against them.
            /// </summary>
            public LotTilePos[] Cells;
        }

        private class RepoJob
        {
            public List<RepoTarget> Targets = new List<RepoTarget>();
            /// <summary>
            /// Index is the next target and State is RepoStep's step (0 check-in, 1 walk, 2 hold, 5
            /// act, 3 leave, 4 gone). Wait and Seconds count RepoStep calls, Taken sums claimed
            /// value, and Attempt marks the wider tile search.
            /// </summary>
            public int Index, State, Wait, Taken, Debt, Seconds, Attempt;
            /// <summary>
            /// Object ID of the NPC; 0 until check-in finds him.
            /// </summary>
            public short Npc;
            /// <summary>
            /// Where he stood at check-in; the search point for leaving when there are no exit
            /// tiles.
            /// </summary>
            public LotTilePos Home;
            public uint Guid;
            public string Name;
            /// <summary>
            /// The debtor, settled when the job ends.
            /// </summary>
            public uint Person;
            /// <summary>
            /// Tiles used for the final walk-out, from SidewalkEnds.
            /// </summary>
            public short[] ExitTiles = new short[0];
        }

        /// <summary>
        /// At most one job per lot. StartRepo refuses while one exists, and RepoStep removes it
        /// after the NPC leaves.
        /// </summary>
        private static Dictionary<uint, RepoJob> Jobs = new Dictionary<uint, RepoJob>();
        /// <summary>
        /// Debug repo requests per lot, each consumed by the next RepoStep.
        /// </summary>
        private static Dictionary<uint, int> TestRepo = new Dictionary<uint, int>();
        /// <summary>
        /// Lots whose week should close on the next RepoStep.
        /// </summary>
        private static HashSet<uint> TestBill = new HashSet<uint>();

        /// <summary>Debug: set <= 0 to use the default test debt</summary>
        public static void RequestRepo(uint lotID, int debt) { lock (TestRepo) TestRepo[lotID] = Math.Max(0, debt); }
        /// <summary>Debug: close this lot's bill week NOW</summary>
        public static void RequestBill(uint lotID) { lock (TestBill) TestBill.Add(lotID); }

        private static bool Takeable(VM vm, VMEntity ent, out int cat)
        {
            cat = -1;
            // Avatars are never taken.
            if (ent is VMAvatar) return false;
            // Loose objects and out-of-world objects are never taken.
            if (ent.MultitileGroup == null || ent.Position == LotTilePos.OUT_OF_WORLD) return false;
            // Objects without a persist ID are never taken.
            if (ent.PersistID == 0) return false;
            var label = (ent.Object?.OBJ ?? (IffChunk)null)?.ChunkLabel ?? "";
            // Catalog lookup uses the master GUID. An object not in the catalog, or a failed
            // lookup, makes the object not takeable.
            var guid = ent.MultitileGroup?.BaseObject?.MasterDefinition?.GUID ?? ent.Object.OBJ.GUID;
            try
            {
                var item = Content.Content.Get().WorldCatalog.GetItemByGUID(guid);
                if (item == null) return false;
                cat = item.Value.Category;
            }
            catch (Exception) { return false; }
            // The skipped categories and names are configurable word lists. Names are matched as
            // substrings, like the billing rules.
            if (PellenorBillRules.Words("repo.skip.cats", "0,1,2,3,4,5,6,7,8,9,10,11,20,21,22,23,29").Contains(cat.ToString())) return false;
            if (Has(label, PellenorBillRules.Words("repo.skip.names",
                 "Door,Window,Stair,Gnome,Preserve,Jam,Potion,Pizza,Mailbox,Trash,Pet,Phone - Pay"))) return false;
            // Only groups with a positive price count toward the debt.
            return ent.MultitileGroup.Price > 0;
        }

        // the cheapest set of things that still covers the debt; a single thing worth
        // the debt or more is taken when that is cheaper, and everything when all of it
        // together does not reach the debt
        private static List<RepoTarget> Pick(List<RepoTarget> items, int need)
        {
            var chosen = new List<RepoTarget>();
            // No debt or nothing to take gives an empty list.
            if (need <= 0 || items.Count == 0) return chosen;
            // When everything together is worth no more than the debt, all of it is taken.
            if (items.Sum(x => (long)x.Value) <= need) return items.ToList();

            // Cheapest single item worth at least the debt, if one exists.
            var overshoot = items.Where(x => x.Value >= need).OrderBy(x => x.Value).FirstOrDefault();
            // a combination this far over the debt is never chosen, so the table
            // below stays small no matter how rich the lot is
            int cap = need + 20000;
            // Sums above the cheapest covering item can never be the better choice, so the table
            // stops there.
            if (overshoot != null) cap = Math.Min(cap, overshoot.Value);
            // The table is also capped at the debt plus the largest value.
            cap = Math.Min(cap, need + items.Max(x => x.Value));

            // Only items below the debt go into the subset table.
            var pool = items.Where(x => x.Value < need).ToList();
            // ways holds the 1-based item that first reached a sum, and from holds the sum left
            // after removing it; both are used for backtracking.
            var ways = new int[cap + 1];
            var from = new int[cap + 1];
            var ok = new bool[cap + 1];
            ok[0] = true;
            for (int i = 0; i < pool.Count; i++)
            {
                int v = pool[i].Value;
                // Runs downward so each item is used at most once for any sum. The first way found
                // to a sum is kept.
                for (int s = cap; s >= v; s--)
                    if (!ok[s] && ok[s - v] && (s - v == 0 || ways[s - v] != i + 1)) { ok[s] = true; ways[s] = i + 1; from[s] = s - v; }
            }
            int best = -1;
            // Smallest reachable sum at or above the debt. Items 30, 50, 70 and 120 with a debt of
            // 100 give a best of 100 from 70 + 30, which beats 120.
            for (int s = need; s <= cap; s++) if (ok[s]) { best = s; break; }
            // If no combination covers the debt, or the single covering item costs no more, that
            // item is taken. Without such an item, everything is taken.
            if (best == -1 || (overshoot != null && overshoot.Value <= best))
            {
                if (overshoot != null) chosen.Add(overshoot); else return items.ToList();
                return chosen;
            }
            // Walks the chain back from the best sum, adding the item recorded at each step.
            while (best > 0) { chosen.Add(pool[ways[best] - 1]); best = from[best]; }
            return chosen;
        }

        /// <summary>
        /// Starts a Repo Man when somebody has missed enough bills and the last
        /// try is long enough ago.
        /// </summary>
        private static void CheckRepo(VM vm, uint uid)
        {
            var e = PellenorLedger.Get(uid);
            // Needs unpaid money and at least the configured misses (default 3).
            int limit = (int)Math.Max(1, PellenorBillRules.F("misses", 3));
            if (e.Due <= 0 || e.Misses < limit) return;
            // LastTry is in Unix seconds. A new visit waits repo.retry.minutes (default 30, so
            // 1800 seconds) after the last one started.
            if ((long)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds - e.LastTry <
                PellenorBillRules.F("repo.retry.minutes", 30) * 60) return;
            StartRepo(vm, uid);
        }

        public static void StartRepo(VM vm, uint uid)
        {
            var state = vm.TSOState;
            if (state == null || PellenorBillRules.F("repo.enabled", 1) == 0) return;
            // One job per lot: a running job blocks any new start, even for a different person.
            lock (Jobs) { if (Jobs.ContainsKey(state.LotID)) return; }
            int debt = PellenorLedger.Get(uid).Due;
            if (debt <= 0) return;
            var now = (long)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
            // The try time is stamped before the search, so a visit that finds nothing still waits
            // out the retry interval.
            PellenorLedger.Update(uid, x => x.LastTry = now);

            var items = new List<RepoTarget>();
            var seen = new HashSet<VMMultitileGroup>();
            foreach (var o in vm.Entities)
            {
                int cat;
                if (!Takeable(vm, o, out cat)) continue;
                // Counts each multitile group once.
                if (!seen.Add(o.MultitileGroup)) continue;
                uint owner = (o.TSOState as VMTSOObjectState)?.OwnerID ?? 0;
                // Only the debtor's things are taken. Things with no owner count as the lot
                // owner's.
                if (owner != uid && !(owner == 0 && uid == state.OwnerID)) continue;
                // The group's base object supplies the target ID and position.
                var p = o.MultitileGroup.BaseObject ?? o;
                var t = new RepoTarget
                {
                    ID = p.ObjectID,
                    All = o.MultitileGroup.Objects.Select(x => x.ObjectID).ToArray(),
                    Cells = o.MultitileGroup.Objects.Select(x => x.Position).ToArray(),
                    Value = o.MultitileGroup.Price,
                    Name = o.MultitileGroup.Name ?? o.ToString(),
                    Pos = p.Position
                };
                // Falls back to the object's string form when the group name is empty.
                if (string.IsNullOrEmpty(t.Name)) t.Name = o.ToString();
                items.Add(t);
            }
            string name = NameOf(vm, uid);
            var picked = Pick(items, debt);
            // With nothing worth taking, Settle runs at once with nothing taken, which still
            // counts a repo try while money is owed.
            if (picked.Count == 0) { Settle(vm, uid, 0, false); return; }

            uint guid;
            // The NPC GUID is read from repo.npc.guid as hex, with the built-in value used when
            // the rule is missing or unparsable.
            if (!uint.TryParse(PellenorBillRules.Words("repo.npc.guid", "A82892C3").FirstOrDefault() ?? "A82892C3",
                               NumberStyles.HexNumber, CultureInfo.InvariantCulture, out guid)) guid = 0xA82892C3;
            short[] entry, exit;
            // Entry tiles give the spawn path, and exit tiles are stored for leaving.
            SidewalkEnds(vm, out entry, out exit);
            // Wait = 1 delays the check-in search by one RepoStep.
            var job = new RepoJob { Debt = debt, Wait = 1, Guid = guid, Name = Who(), Person = uid, ExitTiles = exit };
            job.Targets.AddRange(picked);
            // The job is registered before the spawn command, so the next RepoStep can start
            // looking for the NPC.
            lock (Jobs) Jobs[state.LotID] = job;
            string log = "The " + Who() + " has come for $" + debt + " that " + name + " owes in unpaid bills.";
            // Body and head come from hex rules with built-in defaults.
            vm.SendCommand(new VMNetPellenorRepoCmd { Kind = VMNetPellenorRepoCmd.RepoKind.Spawn, GUID = guid,
                Name = job.Name, Body = Hex("repo.body", 0x2690000000D), Head = Hex("repo.head", 0x3B60000000D),
                Tiles = entry, Log = log });
        }

        private static void Settle(VM vm, uint uid, int taken, bool visited)
        {
            var state = vm.TSOState;
            uint lot = state.LotID;
            string name = NameOf(vm, uid);
            int feeMax = (int)PellenorBillRules.F("repo.fee.max", 100);
            int pays = 0, refund = 0, fee = 0, left = 0, tries = 0;
            // With Due 300, 450 taken and a fee cap of 100: 300 pays the bill, the 150 over
            // becomes a fee of 100 and a refund of 50, and the debt is cleared. With Due 300 and
            // 120 taken: Due drops to 180 and a try is counted.
            PellenorLedger.Update(uid, x => {
                pays = Math.Min(taken, x.Due);
                x.Due -= pays;
                int over = taken - pays;
                refund = Math.Max(0, over - feeMax);
                fee = over - refund;
                // Returns before left and tries are set, so a cleared debt reads as settled and
                // triggers no further charge.
                if (x.Due <= 0) { x.Due = 0; x.Misses = 0; x.Tries = 0; return; }
                if (x.Tries < 250) x.Tries++;
                tries = x.Tries; left = x.Due;
            });
            // The "found nothing" text is used when StartRepo found nothing to take.
            string msg = !visited
                ? "The " + Who() + " found nothing of " + name + "'s to take here. $" + left + " is still owed."
                : "The " + Who() + " took $" + taken + " worth of " + name + "'s things." +
                  (fee > 0 ? " He keeps $" + fee + " of the extra as his fee." : "") +
                  (refund > 0 ? " $" + refund + " goes back to " + name + "." : "") +
                  (left > 0 ? " $" + left + " is still owed." : " The bills are settled.");
            // Posted with target 0, so the log and the notice carry the same text.
            Post(lot, msg, msg, 0, 0);
            // The refund result is ignored.
            if (refund > 0 && vm.GlobalLink != null)
                vm.GlobalLink.PerformTransaction(vm, false, uint.MaxValue, uid, refund, new VMAsyncTransactionCallback((a, b, c, d, e, f) => { }));
            // Once a visit leaves a debt and tries reach repo.tries (default 2), the remainder is
            // charged from the person's money directly. If that fails, the debt stays.
            if (left > 0 && tries >= Math.Max(1, (int)PellenorBillRules.F("repo.tries", 2)) && vm.GlobalLink != null)
            {
                vm.GlobalLink.PerformTransaction(vm, false, uid, uint.MaxValue, left, new VMAsyncTransactionCallback((success, amt, u1, b1, u2, b2) =>
                {
                    if (success)
                    {
                        // Subtracts only the amount charged, so bills added meanwhile stay due.
                        PellenorLedger.Update(uid, x => { x.Due -= left; if (x.Due <= 0) { x.Due = 0; x.Misses = 0; x.Tries = 0; } });
                        string m = "The $" + left + " that " + name + " still owed was taken from their money.";
                        Post(lot, m, m, 0, 2);
                    }
                    else
                    {
                        string m = name + " does not have the $" + left + " still owed. The debt stays.";
                        Post(lot, m, m, 0, 0);
                    }
                }));
            }
        }

        private static ulong Hex(string key, ulong def)
        {
            // Reads the first word of a rule as hex, with an optional 0x prefix. A missing or
            // unparsable value returns def.
            var s = PellenorBillRules.Words(key, "").FirstOrDefault();
            if (s != null && s.StartsWith("0x", StringComparison.OrdinalIgnoreCase)) s = s.Substring(2);
            ulong v;
            return (s != null && ulong.TryParse(s, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out v)) ? v : def;
        }

        // rooms reachable from a tile: through portals, between the outside rooms
        // of one floor, and into support rooms
        private static HashSet<ushort> Reachable(VM vm, LotTilePos from)
        {
            var rooms = vm.Context.RoomInfo;
            var seen = new HashSet<ushort>();
            var todo = new Queue<ushort>();
            // Room 0 and out-of-range IDs are never queued, and seen makes sure each room is
            // queued once.
            Action<ushort> add = r => { if (r > 0 && r < rooms.Length && seen.Add(r)) todo.Enqueue(r); };
            // The search starts from the room at the given tile.
            add(vm.Context.GetRoomAt(from));
            while (todo.Count > 0)
            {
                var r = todo.Dequeue();
                var info = rooms[r];
                if (info.Portals != null) foreach (var p in info.Portals) add(p.TargetRoom);
                // Every outside room on the same floor counts as connected to an outside room.
                if (info.Room.IsOutside)
                    for (ushort j = 1; j < rooms.Length; j++)
                        if (rooms[j].Room.IsOutside && rooms[j].Room.Floor == info.Room.Floor) add(j);
                // Support rooms are added as reachable as well.
                if (info.Room.SupportRooms != null)
                    foreach (var s in info.Room.SupportRooms) add(s);
            }
            return seen;
        }

        // up to 'count' free walkable tiles, nearest the thing first, as x, y, level
        // triples; an empty list means no free tile was found
        private static short[] Spots(VM vm, LotTilePos from, LotTilePos[] cells, int count, bool anyRoom = false)
        {
            var reach = Reachable(vm, from);
            var rooms = vm.Context.RoomInfo;
            // The reachable rooms that the thing's own tiles stand in.
            var where = new HashSet<ushort>(cells.Select(c => vm.Context.GetRoomAt(c)).Where(r => r != 0 && reach.Contains(r)));
            // the thing stands in no reachable room, so any reachable room will do
            if (where.Count == 0) anyRoom = true;
            var tiles = new List<Tuple<int, LotTilePos>>();
            // Tile key with X in the low 12 bits and Y above. The thing's own tiles are never
            // returned.
            var cs = new HashSet<int>(cells.Select(c => c.TileX | (c.TileY << 12)));
            // a search square around each piece of the thing
            int reach_ = Math.Max(2, (int)PellenorBillRules.F("repo.reach.tiles", 12));
            foreach (var c0 in cells)
            {
                for (int dx = -reach_; dx <= reach_; dx++)
                for (int dy = -reach_; dy <= reach_; dy++)
                {
                    if (dx == 0 && dy == 0) continue;
                    var c = LotTilePos.FromBigTile((short)(c0.TileX + dx), (short)(c0.TileY + dy), c0.Level);
                    if (cs.Contains(c.TileX | (c.TileY << 12))) continue;
                    ushort r = vm.Context.GetRoomAt(c);
                    // Tiles outside the room grid, unreachable rooms and pool rooms are skipped.
                    if (r == 0 || r >= rooms.Length || !reach.Contains(r) || rooms[r].Room.IsPool) continue;
                    if (!anyRoom && !where.Contains(r)) continue;   // only the rooms this thing is in
                    var occ = vm.Context.ObjectQueries.GetObjectsAt(c);
                    // Any non-avatar object blocks a tile; avatars do not.
                    if (occ != null && occ.Any(o => !(o is VMAvatar))) continue;   // skip tiles with objects on them
                    // Sort key is squared distance times 4, plus 1 for diagonals. From one piece,
                    // (5,0) scores 100 and (3,4) scores 101, so the straight tile comes first.
                    tiles.Add(new Tuple<int, LotTilePos>((dx * dx + dy * dy) * 4 + (dx == 0 || dy == 0 ? 0 : 1), c));   // straight lines before diagonals
                }
            }
            var outA = new List<short>(); var seenT = new HashSet<int>();
            foreach (var t in tiles.OrderBy(x => x.Item1))
            {
                // A tile found near several pieces keeps only its best score.
                if (!seenT.Add(t.Item2.TileX | (t.Item2.TileY << 12))) continue;
                outA.Add(t.Item2.TileX); outA.Add(t.Item2.TileY); outA.Add((short)t.Item2.Level);
                // Stops after count triples.
                if (outA.Count >= count * 3) break;
            }
            return outA.ToArray();
        }

        // free outside tiles along the front edge of the lot: the entry list starts at
        // the front corner, the exit list at the next corner along
        private static void SidewalkEnds(VM vm, out short[] entry, out short[] exit)
        {
            var both = new[] { new List<short>(), new List<short>() };
            try
            {
            // With repo.entry off, both lists stay empty.
            if (PellenorBillRules.F("repo.entry", 1) != 0)
            {
                int w = vm.Context.Architecture.Width, h = vm.Context.Architecture.Height;
                // Bits 16 and 17 of Size pick one of four corners, each 5 tiles in from the
                // nearest edges.
                int corner = (vm.TSOState.Size >> 16) & 3;   // the lot's facing picks the front corner
                int[][] c = { new[] { 5, 5 }, new[] { w - 7, 5 }, new[] { w - 7, h - 7 }, new[] { 5, h - 7 } };
                // The front corner is two places on from the facing value and the back corner
                // three. Facing 0 gives a front at (w-7, h-7), a back at (5, h-7) and dx = 1.
                var front = c[(corner + 2) % 4];
                var back = c[(corner + 3) % 4];
                int dx = Math.Sign(front[0] - back[0]), dy = Math.Sign(front[1] - back[1]);
                var rooms = vm.Context.RoomInfo;
                int far = Math.Max(0, (int)PellenorBillRules.F("repo.entry.far", 6));
                for (int side = 0; side < 2; side++)
                {
                    int[] from = side == 0 ? front : back;
                    // Each side walks outward beyond its own corner along the line joining the two
                    // corners.
                    int ddx = side == 0 ? dx : -dx, ddy = side == 0 ? dy : -dy;
                    // walking in from the farthest tile out beyond the corner
                    for (int i = far; i >= 0; i--)
                    {
                        // Tile i steps out from the corner, so tiles are taken from the farthest
                        // inward.
                        int x = from[0] + ddx * i, y = from[1] + ddy * i;
                        // Tiles off the map are skipped.
                        if (x < 0 || y < 0 || x > w - 1 || y > h - 1) continue;
                        // Only level 1 is searched.
                        var p = LotTilePos.FromBigTile((short)x, (short)y, 1);
                        ushort r = vm.Context.GetRoomAt(p);
                        // Only outside, non-pool rooms are accepted.
                        if (r == 0 || r >= rooms.Length || !rooms[r].Room.IsOutside || rooms[r].Room.IsPool) continue;
                        var occ = vm.Context.ObjectQueries.GetObjectsAt(p);
                        // Tiles with an avatar or an object that has a persist ID are skipped.
                        if (occ != null && occ.Any(o => o is VMAvatar || o is VMGameObject && o.PersistID != 0)) continue;
                        both[side].Add((short)x); both[side].Add((short)y); both[side].Add(1);
                        // At most five tiles per side (15 values).
                        if (both[side].Count >= 15) break;
                    }
                }
            }
            }
            catch (Exception) { }
            // Both lists are always assigned; an exception keeps whatever was found before it.
            entry = both[0].ToArray();
            exit = both[1].ToArray();
        }

        private static bool Near(VMAvatar npc, RepoTarget t)
        {
            if (npc == null) return false;
            // Near means within 2 tiles on both axes of any piece, on the same level.
            foreach (var c in t.Cells)
                if (c.Level == npc.Position.Level && Math.Abs(c.TileX - npc.Position.TileX) <= 2 &&
                    Math.Abs(c.TileY - npc.Position.TileY) <= 2) return true;
            return false;
        }

        /// <summary>
        /// True while a Repo Man is on the lot.
        /// </summary>
        public static bool Locked(VM vm)
        {
            // RepoStep sets RepoActive to match whether a job exists for the lot.
            return vm != null && vm.TSOState?.Bills?.RepoActive == true;
        }

        private static bool Busy(VMAvatar npc)
        {
            // The NPC counts as busy while any queued action has priority 50 or more.
            return npc != null && npc.Thread != null && npc.Thread.Queue.Any(q => q.Priority >= 50);
        }

        public static void RepoStep(VM vm)
        {
            var state = vm.TSOState;
            if (state == null || state.Bills == null) return;
            var bills = state.Bills;
            int want;
            // Takes the lot's debug request and removes it, so each request runs once.
            lock (TestRepo) { if (TestRepo.TryGetValue(state.LotID, out want)) TestRepo.Remove(state.LotID); else want = -1; }
            // Debug repo: the owner's Due becomes the given debt, or the test debt if nothing is
            // owed. Misses are raised to the limit and LastTry is cleared before StartRepo is
            // called directly.
            if (want >= 0 && state.OwnerID != 0)
            {
                byte limit = (byte)Math.Max(1, Math.Min(200, PellenorBillRules.F("misses", 3)));
                PellenorLedger.Update(state.OwnerID, x => {
                    if (want > 0) x.Due = want;
                    else if (x.Due <= 0) x.Due = (int)PellenorBillRules.F("repo.test.debt", 100);
                    x.Misses = limit; x.LastTry = 0;
                });
                RefreshTabs(state); Sync(vm, null);
                StartRepo(vm, state.OwnerID);
            }
            // A forced bill closes the week at once, without waiting for week length.
            bool forceBill; lock (TestBill) forceBill = TestBill.Remove(state.LotID);
            if (forceBill) CloseWeek(vm);
            List<Note> notes = null;
            // Takes the whole notice list under the lock, then sends outside it.
            lock (Notes) { if (Notes.TryGetValue(state.LotID, out notes)) Notes.Remove(state.LotID); }
            // Tabs are refreshed once, then each note is sent in its own sync with the full state.
            if (notes != null && notes.Count > 0) { RefreshTabs(state); foreach (var n in notes) Sync(vm, n); }
            RepoJob job;
            bool active; lock (Jobs) active = Jobs.TryGetValue(state.LotID, out job);
            // Clients get a sync whenever the lot's repo state changes.
            if (bills.RepoActive != active) { bills.RepoActive = active; RefreshTabs(state); Sync(vm, null); }
            if (!active)
            {
                // Every tenth idle step looks for a leftover NPC: a template person with no
                // persist ID whose name is the repo name.
                if ((++StrayCheck) % 10 == 0)
                {
                    // a Repo Man still standing on the lot without a job is taken off
                    string who = Who();
                    var stray = vm.Entities.FirstOrDefault(x => x is VMAvatar && x.PersistID == 0 &&
                        x.Object.OBJ.GUID == VMAvatar.TEMPLATE_PERSON && x.Name == who);
                    if (stray != null) vm.SendCommand(new VMNetPellenorRepoCmd { Kind = VMNetPellenorRepoCmd.RepoKind.Remove, TargetID = stray.ObjectID });
                }
                return;
            }
            // Null when he has not been found yet or is gone.
            var npc = job.Npc != 0 ? vm.GetObjectById(job.Npc) as VMAvatar : null;
            // Wait and Seconds advance once per call, whatever the state.
            if (job.Wait > 0) job.Wait--;
            job.Seconds++;
            // the longest a single walk is waited for
            int stepCap = Math.Max(2, (int)PellenorBillRules.F("repo.walk.seconds", 40));
            ushort tree = (ushort)PellenorBillRules.F("repo.walk.tree", 0x1000);
            int spots = Math.Max(1, (int)PellenorBillRules.F("repo.spots", 3));
            switch (job.State)
            {
                case 0:   // waiting for check-in
                    // Check-in looks for the spawned NPC. If he is not found, it retries until
                    // Seconds reaches 8 and then goes on without him; later states then claim each
                    // target without walking.
                    if (job.Wait <= 0)
                    {
                        var check = vm.Entities.FirstOrDefault(x => x is VMAvatar && x.PersistID == 0 &&
                            x.Object.OBJ.GUID == VMAvatar.TEMPLATE_PERSON && x.Name == job.Name && x.Position != LotTilePos.OUT_OF_WORLD);
                        if (check != null) { job.Npc = check.ObjectID; job.Home = check.Position; }
                        else if (job.Seconds < 8) break;   // try again next step, do not give up
                        job.State = 1; job.Wait = (int)PellenorBillRules.F("repo.arrive.seconds", 1); break;
                    }
                    break;
                case 1:   // walk to the next thing
                    if (job.Wait <= 0)
                    {
                        // When every target is done, the job moves to leaving.
                        if (job.Index >= job.Targets.Count) { job.State = 3; return; }
                        var t = job.Targets[job.Index];
                        if (npc != null)
                        {
                            // After one failed reach, Attempt widens the search to any reachable
                            // room.
                            short[] outT = Spots(vm, npc.Position, t.Cells, spots, job.Attempt > 0);
                            if (outT.Length > 0)
                                vm.SendCommand(new VMNetPellenorRepoCmd { Kind = VMNetPellenorRepoCmd.RepoKind.Walk, TargetID = job.Npc,
                                    Tiles = outT, Tree = tree, Log = "Walk" });
                            // combined: the repossession is queued right behind the walk
                            if (PellenorBillRules.F("repo.combined", 1) != 0 && PellenorBillRules.F("repo.act", 1) != 0 && vm.GetObjectById(t.ID) != null)
                            {
                                // Combined mode queues the act behind the walk and goes straight
                                // to state 5. Its wait covers both: 40 + 15 = 55 steps by default.
                                vm.SendCommand(new VMNetPellenorRepoCmd { Kind = VMNetPellenorRepoCmd.RepoKind.Act,
                                    GUID = job.Guid, TargetID = t.ID, Interaction = (ushort)job.Npc,
                                    Tree = (ushort)PellenorBillRules.F("repo.act.tree", 0x1003),
                                    FaceTree = (ushort)PellenorBillRules.F("repo.face.tree", 0x1013), Log = "Repossess" });
                                job.State = 5; job.Seconds = 0;
                                job.Wait = stepCap + Math.Max(1, (int)PellenorBillRules.F("repo.act.seconds", 15));
                                break;
                            }
                        }
                        // Otherwise the job holds in state 2 while he walks.
                        job.State = 2; job.Wait = npc != null ? stepCap : 0; job.Seconds = 0; break;
                    }
                    break;
                case 2:   // held at this spot
                    var here = job.Targets[job.Index];
                    // Leaves the hold when there is no NPC, when the time is up, or when he has no
                    // high-priority action left after 2 steps.
                    if (npc == null || job.Wait <= 0 || (job.Seconds >= 2 && !Busy(npc)))
                    {
                        // The first stop out of reach retries the walk once with the wider search.
                        if (npc != null && job.Attempt == 0 && !Near(npc, here))
                        {
                            // the walk stopped out of reach of this thing, so the tiles
                            // of any reachable room are tried once
                            job.Attempt = 1; job.State = 1; job.Wait = 0; break;
                        }
                        // Acts only if the object still exists and acting is enabled; otherwise
                        // state 5 claims it straight away.
                        if (npc != null && vm.GetObjectById(here.ID) != null && PellenorBillRules.F("repo.act", 1) != 0)
                        {
                            vm.SendCommand(new VMNetPellenorRepoCmd { Kind = VMNetPellenorRepoCmd.RepoKind.Act,
                                GUID = job.Guid, TargetID = here.ID, Interaction = (ushort)job.Npc,
                                Tree = (ushort)PellenorBillRules.F("repo.act.tree", 0x1003), FaceTree = (ushort)PellenorBillRules.F("repo.face.tree", 0x1013), Log = "Repossess" });
                            job.Wait = Math.Max(1, (int)PellenorBillRules.F("repo.act.seconds", 15));
                        }
                        else job.Wait = 0;
                        job.State = 5; job.Seconds = 0;
                        break;
                    }
                    break;
                case 5:   // repossessing in place; taken when time is up, the object is gone or he is done
                    {
                        var cur = job.Targets[job.Index];
                        // Claims when time runs out, the object is gone, or he is idle after 2
                        // steps.
                        if (job.Wait <= 0 || vm.GetObjectById(cur.ID) == null || (job.Seconds >= 2 && !Busy(npc)))
                        {
                            // The stored price is credited whatever ended the wait.
                            job.Taken += cur.Value;
                            vm.SendCommand(new VMNetPellenorRepoCmd { Kind = VMNetPellenorRepoCmd.RepoKind.Claw, TargetID = cur.ID,
                                Tiles = cur.All, Log = "The " + Who() + " took " + cur.Name + " (worth $" + cur.Value + ")." });
                            job.Index++;
                            // Attempt is reset, so the next target starts with the narrow search.
                            job.State = 1; job.Attempt = 0;   // his own pause, then the next thing
                            job.Wait = (int)PellenorBillRules.F("repo.pause.seconds", 0);
                        }
                        break;
                    }
                case 3:   // take him back out
                    if (npc != null)
                    {
                        // prefer the tiles along the front edge for the final walk-out
                        short[] outT = job.ExitTiles.Length > 0 ? job.ExitTiles : Spots(vm, npc.Position, new[] { job.Home }, spots, true);
                        if (outT.Length > 0)
                            vm.SendCommand(new VMNetPellenorRepoCmd { Kind = VMNetPellenorRepoCmd.RepoKind.Walk, TargetID = job.Npc,
                                Tiles = outT, Tree = tree, Log = "Leave" });
                    }
                    job.State = 4;
                    // With no NPC, the next step finishes at once.
                    job.Wait = npc != null ? stepCap : 0; job.Seconds = 0;
                    break;
                case 4:   // left the lot
                    // Finishes when there is no NPC, when the walk time is up, or when he is idle.
                    if (npc == null || job.Wait <= 0 || (job.Seconds >= 2 && !Busy(npc)))
                    {
                        if (npc != null) vm.SendCommand(new VMNetPellenorRepoCmd { Kind = VMNetPellenorRepoCmd.RepoKind.Remove, TargetID = job.Npc });
                        // The job is removed before settling, and the next step syncs RepoActive
                        // as false.
                        lock (Jobs) Jobs.Remove(state.LotID);
                        Settle(vm, job.Person, job.Taken, true);
                    }
                    break;
            }
        }

        // counts the idle steps; every tenth one looks for a Repo Man left without a job
        private static int StrayCheck = 0;
    }
}
