// Stands in for the city server behind the lot's global link (money, inventory tokens,
// inventory and persist ids of new objects), which is not part of this client. It keeps every
// budget and token in memory and answers from that state at once.
using System;
using System.Collections.Generic;
using CYVEFEN.Common.DataService.Model;
using CYVEFEN.SimAntics.Entities;
using CYVEFEN.SimAntics.Model;
using CYVEFEN.SimAntics.Model.TSOPlatform;

namespace CYVEFEN.SimAntics.Engine.TSOTransaction
{
    /// <summary>
    /// Money moves from uid1 to uid2 for a positive amount and the other way for a negative one,
    /// and the Bank id is never charged or credited. Token attributes are keyed by the avatar's
    /// persist id in the high 32 bits and the GUID in the low ones. New persist ids come from one
    /// counter starting at 0x10000, which RegisterNewObject and MoveToInventory (for an object
    /// without a persist id) both draw from.
    /// </summary>
    public class VMTSOGlobalLinkStub : IVMTSOGlobalLink
    {
        public const uint Bank = uint.MaxValue;
        public Dictionary<uint, uint> Budgets = new Dictionary<uint, uint>();
        /// <summary>Token attributes per (avatar, GUID); index 0..3 by star, and the batch day.</summary>
        public Dictionary<ulong, List<int>> Tokens = new Dictionary<ulong, List<int>>();
        public Dictionary<ulong, int> TokenDays = new Dictionary<ulong, int>();
        /// <summary>Objects each player holds in inventory.</summary>
        public Dictionary<uint, List<VMInventoryItem>> Inventory = new Dictionary<uint, List<VMInventoryItem>>();
        /// <summary>Item stacks each avatar holds, by persist id: the city's store, shared with the city server stand-in.</summary>
        public Dictionary<uint, List<ItemStack>> ItemStacks = new Dictionary<uint, List<ItemStack>>();
        private uint NextPID = 0x10000;

        public uint Budget(uint uid)
        {
            if (uid == Bank) return uint.MaxValue;
            uint b;
            return Budgets.TryGetValue(uid, out b) ? b : 0;
        }

        public void PerformTransaction(VM vm, bool testOnly, uint uid1, uint uid2, int amount, VMAsyncTransactionCallback callback)
        {
            PerformTransaction(vm, testOnly, uid1, uid2, amount, 0, callback);
        }

        public void PerformTransaction(VM vm, bool testOnly, uint uid1, uint uid2, int amount, short type, VMAsyncTransactionCallback callback)
        {
            uint from = amount >= 0 ? uid1 : uid2, to = amount >= 0 ? uid2 : uid1;
            uint abs = (uint)Math.Abs((long)amount);
            bool ok = Budget(from) >= abs;
            if (ok && !testOnly)
            {
                if (from != Bank) Budgets[from] = Budget(from) - abs;
                if (to != Bank) Budgets[to] = Budget(to) + abs;
                Show(vm, from);
                Show(vm, to);
            }
            callback?.Invoke(ok, amount, uid1, Budget(uid1), uid2, Budget(uid2));
        }

        /// <summary>The lot learns an avatar's new budget.</summary>
        private void Show(VM vm, uint uid)
        {
            var av = vm?.GetAvatarByPersist(uid);
            if (av != null) av.TSOState.Budget.Value = Budget(uid);
        }

        private static ulong Key(uint pid, uint guid)
        {
            return ((ulong)pid << 32) | guid;
        }

        public void TokenRequest(VM vm, uint avatarPID, uint guid, VMTokenRequestMode mode, List<int> data, Action<bool, List<int>> callback)
        {
            var key = Key(avatarPID, guid);
            List<int> attrs;
            if (!Tokens.TryGetValue(key, out attrs)) { attrs = new List<int>(); Tokens[key] = attrs; }
            int index = data != null && data.Count > 0 ? data[0] : 0;
            int n = data != null && data.Count > 1 ? data[1] : 0;
            if (index < 0) { callback?.Invoke(false, null); return; }
            while (attrs.Count <= index) attrs.Add(0);
            int day;
            TokenDays.TryGetValue(key, out day);
            bool ok = true;
            switch (mode)
            {
                case VMTokenRequestMode.TransactionAttribute:
                    if (attrs[index] < n) ok = false;
                    else attrs[index] -= n;
                    break;
                case VMTokenRequestMode.ModifyAttribute:
                    if (attrs[index] + n < 0) ok = false;
                    else
                    {
                        attrs[index] += n;
                        if (data.Count > 2 && data[2] > 0) TokenDays[key] = day = data[2];
                    }
                    break;
            }
            callback?.Invoke(ok, new List<int> { index, attrs[index], day });
        }

        public void MoveToInventory(VM vm, VMMultitileGroup obj, Action<bool, uint> callback)
        {
            var b = obj?.BaseObject;
            var owner = (b?.PlatformState as VMTSOObjectState)?.OwnerID ?? 0;
            if (b == null || owner == 0) { callback?.Invoke(false, 0); return; }
            uint pid = b.PersistID != 0 ? b.PersistID : NextPID++;
            List<VMInventoryItem> list;
            if (!Inventory.TryGetValue(owner, out list)) { list = new List<VMInventoryItem>(); Inventory[owner] = list; }
            list.Add(new VMInventoryItem
            {
                ObjectPID = pid,
                GUID = b.Object?.OBJ?.GUID ?? 0,
                Name = b.Name,
                Value = (uint)Math.Max(0, obj.InitialPrice),
                UpgradeLevel = (b.PlatformState as VMTSOObjectState)?.UpgradeLevel ?? 0
            });
            callback?.Invoke(true, pid);
        }
    
        public void GetInventoryItem(VM vm, uint ownerPID, uint objectPID, Action<VMInventoryItem> callback)
        {
            List<VMInventoryItem> list;
            var item = Inventory.TryGetValue(ownerPID, out list) ? list.Find(i => i.ObjectPID == objectPID) : null;
            callback?.Invoke(item == null ? null : new VMInventoryItem
            {
                ObjectPID = item.ObjectPID, GUID = item.GUID, Name = item.Name, Value = item.Value,
                UpgradeLevel = item.UpgradeLevel, AttributeMode = item.AttributeMode, Attributes = new List<int>(item.Attributes)
            });
        }

        public void SetInventoryItem(VM vm, uint ownerPID, VMInventoryItem item, Action<bool> callback)
        {
            List<VMInventoryItem> list;
            int at = item != null && Inventory.TryGetValue(ownerPID, out list) ? list.FindIndex(i => i.ObjectPID == item.ObjectPID) : -1;
            if (at >= 0) Inventory[ownerPID][at] = item;
            callback?.Invoke(at >= 0);
        }

        public void RemoveFromInventory(VM vm, uint ownerPID, uint objectPID, Action<bool> callback)
        {
            List<VMInventoryItem> list;
            bool found = Inventory.TryGetValue(ownerPID, out list) && list.RemoveAll(i => i.ObjectPID == objectPID) > 0;
            callback?.Invoke(found);
        }

        public void RegisterNewObject(VM vm, VMEntity obj, Action<short, uint> callback)
        {
            callback?.Invoke(obj.ObjectID, NextPID++);
        }
    }
}
