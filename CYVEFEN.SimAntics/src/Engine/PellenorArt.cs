/*
 * Manages painting at an easel for artist players. An artist picks one of a fixed set of painting
 * GUIDs, and the pick and the amount paid are stored in easel attributes. Finishing grants that
 * painting to the artist's inventory with a randomly rolled upgrade level. Every gate goes through
 * On, which needs a non-TS1 VM with lot state and a positive tuning switch. Started drops a pick
 * when a non-artist or a different maker takes over the easel, and Finish reads the pick and then
 * clears it before granting. Room raises the room score of upgraded paintings, with tuning read
 * from the "pellenor" table and inline defaults.
 */
using System;
using System.Collections.Generic;
using CYVEFEN.Content;
using CYVEFEN.Content.Interfaces;
using CYVEFEN.LotView.Model;
using CYVEFEN.SimAntics.Entities;
using CYVEFEN.SimAntics.Model.TSOPlatform;
using CYVEFEN.SimAntics.NetPlay.Model.Commands;

namespace CYVEFEN.SimAntics.Engine
{
    public static class PellenorArt
    {
        public static readonly uint[] Paintings = new uint[] {
            2099284406u,2376816415u,1381020865u,804955525u,3158024328u,3655581563u,
            457770594u,2883946189u,2724620626u,2713537664u,2372990899u,1561050550u,
            2706984514u,2237456025u,521514878u,3693991719u,2705275343u,2715092106u,
            2703042677u,1484837957u,2499625948u,1098803484u,883749459u,2459153822u,
            380557528u,2191416455u,2188776589u,2193361946u,
        };
        /// <summary>
        /// Hash copy of Paintings, built once when the type initialises; IsPainting and Room look
        /// up GUIDs here.
        /// </summary>
        private static readonly HashSet<uint> PaintingSet = new HashSet<uint>(Paintings);
        public const uint EaselGUID = 2679251918u;
        public const int ArtistProf = 5;
        public const int StudioCategory = 3;

        /// <summary>
        /// Easel attribute slots: the picked GUID is split into low 16 bits (64) and high 16 bits
        /// (65), and 66 holds the amount paid, clamped to 0..32767.
        /// </summary>
        public const int PickLo = 64;
        public const int PickHi = 65;
        public const int PickPaid = 66;

        /// <summary>
        /// Reads entry i of "pellenor" tuning table 0, falling back to def when the VM, tuning or entry
        /// is absent.
        /// </summary>
        private static float T(CYVEFEN.SimAntics.VM vm, int i, float def)
        {
            var v = vm?.Tuning?.GetTuning("pellenor", 0, i);
            return v.HasValue ? v.Value : def;
        }

        /// <summary>
        /// Tuning entry 89 defaults to 1, so the feature stays on unless that entry is set to zero
        /// or below.
        /// </summary>
        public static bool On(CYVEFEN.SimAntics.VM vm) { return vm != null && !vm.TS1 && vm.TSOState != null && T(vm, 89, 1) > 0; }

        /// <summary>
        /// Excludes pets, avatars with no persist ID and staff.
        /// </summary>
        private static bool Player(VMAvatar a) { return a != null && !a.IsPet && a.PersistID != 0 && !PellenorStaff.IsStaff(a); }

        public static bool IsArtist(CYVEFEN.SimAntics.VM vm, VMAvatar a)
        {
            return On(vm) && Player(a) && a.PellenorHasProf && PellenorProfession.Has(a, ArtistProf);
        }

        public static bool IsPainting(uint guid) { return PaintingSet.Contains(guid); }

        public static bool IsEasel(VMEntity e)
        {
            return e != null && !(e is VMAvatar) && e.Object != null && e.Object.OBJ.GUID == EaselGUID;
        }

        /// <summary>
        /// Uses the world catalog price first and falls back to the object definition's price; an
        /// unknown GUID or any thrown lookup gives 0.
        /// </summary>
        public static int CataloguePrice(uint guid)
        {
            try
            {
                var c = CYVEFEN.Content.Content.Get();
                ObjectCatalogItem? item = c.WorldCatalog.GetItemByGUID(guid);
                if (item != null) return (int)item.Value.Price;
                CYVEFEN.Content.GameObject go = c.WorldObjects.Get(guid);
                return go != null ? go.OBJ.Price : 0;
            }
            catch (Exception) { return 0; }
        }

        public static int Materials(CYVEFEN.SimAntics.VM vm, uint guid)
        {
            // Takes the percentage in tuning 88 (default 60) of the catalogue price, rounded half
            // away from zero and never negative. Example: price 250 gives 150, and price 1 gives
            // 0.6, which rounds to 1.
            return Math.Max(0, (int)Math.Round(CataloguePrice(guid) * T(vm, 88, 60f) / 100.0, MidpointRounding.AwayFromZero));
        }

        public static uint Pick(VMEntity easel)
        {
            // Each half goes through ushort so a negative short attribute is not sign-extended.
            // Example: a low attribute of -1 becomes 0xFFFF, not 0xFFFFFFFF.
            return (uint)(ushort)easel.GetAttribute(PickLo) | ((uint)(ushort)easel.GetAttribute(PickHi) << 16);
        }

        public static void SetPick(VMEntity easel, uint guid, int paid)
        {
            // Writes to every part of the easel's group so that any tile holds the same pick; Pick
            // reads only the entity it is given.
            foreach (VMEntity part in PellenorMoney.Parts(easel))
            {
                part.SetAttribute(PickLo, (short)(guid & 0xFFFF));
                part.SetAttribute(PickHi, (short)((guid >> 16) & 0xFFFF));
                part.SetAttribute(PickPaid, (short)Math.Max(0, Math.Min(32767, paid)));
            }
        }

        /// <summary>
        /// GUID 0 means no pick, which Started tests for.
        /// </summary>
        public static void ClearPick(VMEntity easel) { SetPick(easel, 0, 0); }

        public static bool AsksPicture(CYVEFEN.SimAntics.VM vm, VMAvatar who, VMEntity easel, ushort actionFunction)
        {
            // The picture prompt is offered only for action function 0x1001 on an easel whose
            // attribute 0 is zero, and only to an artist.
            return actionFunction == 0x1001 && IsEasel(easel)
                && easel.GetAttribute(0) == 0 && IsArtist(vm, who);
        }

        public static void Started(CYVEFEN.SimAntics.VM vm, VMEntity easel, VMAvatar starter, uint previousMaker)
        {
            if (!IsEasel(easel) || Pick(easel) == 0) return;
            // The pick survives only if the starter is an artist and no previous maker is recorded
            // (0) or the previous maker is the starter.
            if (!IsArtist(vm, starter) || (previousMaker != 0 && previousMaker != starter.PersistID)) ClearPick(easel);
        }

        public static int Room(VMEntity ent, int raw)
        {
            try
            {
                // The master definition is checked when present, so every tile of a multitile
                // painting qualifies; non-paintings keep their raw score.
                if (ent == null || ent.Object == null || !PaintingSet.Contains((ent.MasterDefinition ?? ent.Object.OBJ).GUID))
                    return raw;
                int level = (ent.TSOState as VMTSOObjectState)?.UpgradeLevel ?? 0;
                if (level <= 0) return raw;
                // vm can be null when the entity has no running thread; T then falls back to the
                // defaults.
                CYVEFEN.SimAntics.VM vm = ent.Thread?.Context?.VM;
                int fixedBonus = (int)T(vm, 84, 15f);
                int pct = (int)(raw * T(vm, 85, 25f) / 100f);
                // Each level adds the larger of the fixed bonus (tuning 84) and a percentage of
                // raw (tuning 85). Example: raw 40 at level 2 gives pct 10 and fixed 15, so 40 +
                // 2*15 = 70; raw 100 at level 3 gives 100 + 3*25 = 175.
                return raw + (level * Math.Max(fixedBonus, pct));
            }
            catch (Exception) { return raw; }
        }

        public static VMMultitileGroup Give(CYVEFEN.SimAntics.VM vm, uint guid, uint ownerPid, int level, int initialPrice, uint maker = 0)
        {
            // The object is created outside the world, and then every part that has TSO state gets
            // the owner and a level clamped to 0..255.
            VMMultitileGroup grp = vm.Context.CreateObjectInstance(guid, LotTilePos.OUT_OF_WORLD, Direction.NORTH);
            if (grp == null) return null;
            foreach (VMEntity o in grp.Objects)
            {
                VMTSOObjectState s = o.TSOState as VMTSOObjectState;
                if (s != null)
                {
                    s.OwnerID = ownerPid;
                    s.UpgradeLevel = (byte)Math.Max(0, Math.Min(255, level));
                }
                o.UpdateTuning(vm);
            }
            grp.InitialPrice = initialPrice;
            if (maker != 0 && grp.BaseObject != null) PellenorMoney.SetMaker(grp.BaseObject, maker);
            if (vm.GlobalLink != null)
            {
                VMEntity obj = grp.BaseObject;
                // The move is asynchronous. On failure the object and all its parts are deleted,
                // and on success the new persist ID is forwarded before the inventory send. The
                // group is returned before this callback runs.
                vm.GlobalLink.MoveToInventory(vm, grp, delegate(bool success, uint newPID)
                {
                    if (!success)
                    {
                        vm.ForwardCommand(new VMNetDeleteObjectCmd { ObjectID = obj.ObjectID, CleanupAll = true });
                    }
                    else
                    {
                        vm.ForwardCommand(new VMNetUpdatePersistStateCmd { ObjectID = obj.ObjectID, PersistID = newPID });
                        vm.ForwardCommand(new VMNetSendToInventoryCmd { Verified = true, Success = true, ObjectPID = newPID, ActorUID = ownerPid });
                    }
                });
            }
            return grp;
        }

        public static int RollLevel(CYVEFEN.SimAntics.VM vm, VMAvatar artist)
        {
            int level = PellenorProfession.UsableStars(vm, artist, ArtistProf);
            // The bonus chance comes from tuning 86 (default 50) on a studio lot (category 3) and
            // otherwise from tuning 87 (default 10).
            int chance = (int)((vm.TSOState != null && vm.TSOState.PropertyCategory == StudioCategory) ? T(vm, 86, 50f) : T(vm, 87, 10f));
            if ((int)vm.Context.NextRandom(100) < chance) level++;
            // Example: 2 usable stars on a studio plus a roll under 50 gives 3; a 3-star artist
            // stays at 3 because of the clamp.
            return Math.Max(0, Math.Min(3, level));
        }

        public static bool Finish(VMStackFrame context)
        {
            // Check threads return early, so evaluating a check tree never uses up the pick.
            if (context.Thread == null || context.Thread.IsCheck) return false;
            return Finish(context.VM, context.StackObject, context.Caller as VMAvatar);
        }

        public static bool Finish(CYVEFEN.SimAntics.VM vm, VMEntity easel, VMAvatar who)
        {
            try
            {
                if (!IsEasel(easel)) return false;
                uint pid = Pick(easel);
                // Granting also requires the maker recorded on the easel to be this artist.
                bool granted = IsArtist(vm, who) && IsPainting(pid) && PellenorMoney.Maker(easel) == who.PersistID;
                // The paid amount is read before ClearPick because clearing zeroes attribute 66.
                int paid = Math.Max(0, (int)easel.GetAttribute(PickPaid));
                // The pick is cleared even when nothing is granted, so a refused finish leaves no
                // stale pick behind.
                ClearPick(easel);
                if (!granted) return false;
                int level = RollLevel(vm, who);
                // The amount paid becomes the painting's initial price, and the artist is recorded
                // as its maker.
                return Give(vm, pid, who.PersistID, level, paid, who.PersistID) != null;
            }
            catch (Exception) { return false; }
        }
    }
}
