using System;
using System.Collections.Generic;
using CYVEFEN.SimAntics.Model;

namespace CYVEFEN.SimAntics.Engine.TSOTransaction
{
    /// <summary>
    /// The server's line to the city: money between players (uint.MaxValue is the city's bank),
    /// inventory tokens, moving objects to and from inventory and persist ids for new objects.
    /// Clients have none (null).
    /// </summary>
    public interface IVMTSOGlobalLink
    {
        void PerformTransaction(VM vm, bool testOnly, uint uid1, uint uid2, int amount, VMAsyncTransactionCallback callback);

        void PerformTransaction(VM vm, bool testOnly, uint uid1, uint uid2, int amount, short type, VMAsyncTransactionCallback callback);

        void TokenRequest(VM vm, uint avatarPID, uint guid, VMTokenRequestMode mode, List<int> data, Action<bool, List<int>> callback);

        void MoveToInventory(VM vm, VMMultitileGroup obj, Action<bool, uint> callback);

        /// <summary>A copy of one object in a player's inventory, or null.</summary>
        void GetInventoryItem(VM vm, uint ownerPID, uint objectPID, Action<VMInventoryItem> callback);

        /// <summary>Writes an inventory object back (by its ObjectPID); false when the owner has no such object.</summary>
        void SetInventoryItem(VM vm, uint ownerPID, VMInventoryItem item, Action<bool> callback);

        /// <summary>Takes an object out of a player's inventory (it is placed on the lot); false when the owner has no such object.</summary>
        void RemoveFromInventory(VM vm, uint ownerPID, uint objectPID, Action<bool> callback);

        /// <summary>Gives a newly bought object its persist id: the callback gets its object id and the new id.</summary>
        void RegisterNewObject(VM vm, VMEntity obj, Action<short, uint> callback);
    }
}
