/*
 * Maps each command type sent on the wire to a factory that makes an empty body of that command,
 * and builds the reverse map from body class to type once, when the class is first used.
 * VMNetCommand calls TypeOf when it wraps a body to send, and Create when it reads a type byte and
 * needs an object to deserialize the body into. Both lookups throw ArgumentException for anything
 * not in the table.
 */
using System;
using System.Collections.Generic;
using CYVEFEN.SimAntics.Engine;
using CYVEFEN.SimAntics.NetPlay.Model.Commands;

namespace CYVEFEN.SimAntics.NetPlay.Model
{
    /// <summary>
    /// The command type table: each command's wire id and how to make an empty one to read into.
    /// </summary>
    public static class VMCommandTypes
    {
        /// <summary>
        /// Each factory returns a new object, so no two received commands share a body. A new
        /// command needs an entry here to be sent or read, and VMNetCommand writes its type as a
        /// single byte.
        /// </summary>
        private static readonly Dictionary<VMCommandType, Func<VMNetCommandBodyAbstract>> Make =
            new Dictionary<VMCommandType, Func<VMNetCommandBodyAbstract>>
        {
            { VMCommandType.PellenorChefTable, () => new VMNetPellenorChefTableCmd() },
            { VMCommandType.PellenorChefMeal, () => new VMNetPellenorChefMealCmd() },
            { VMCommandType.PellenorStand, () => new VMNetPellenorStandCmd() },
            { VMCommandType.PellenorStaff, () => new VMNetPellenorStaffCmd() },
            { VMCommandType.PellenorBill, () => new VMNetPellenorBillCmd() },
            { VMCommandType.PellenorRepo, () => new VMNetPellenorRepoCmd() },
            { VMCommandType.DeleteObject, () => new VMNetDeleteObjectCmd() },
            { VMCommandType.UpdatePersistState, () => new VMNetUpdatePersistStateCmd() },
            { VMCommandType.SendToInventory, () => new VMNetSendToInventoryCmd() },
            { VMCommandType.PellenorCashier, () => new VMNetPellenorCashierCmd() },
            { VMCommandType.PellenorProfession, () => new VMNetPellenorProfessionCmd() },
            { VMCommandType.PellenorArt, () => new VMNetPellenorArtCmd() },
            { VMCommandType.PellenorCraft, () => new VMNetPellenorCraftCmd() },
            { VMCommandType.PellenorFridge, () => new VMNetPellenorFridgeCmd() },
            { VMCommandType.ChatParam, () => new VMNetChatParamCmd() },
            { VMCommandType.MoveObject, () => new VMNetMoveObjectCmd() },
            { VMCommandType.Architecture, () => new VMNetArchitectureCmd() },
            { VMCommandType.BuyObject, () => new VMNetBuyObjectCmd() },
            { VMCommandType.PlaceInventory, () => new VMNetPlaceInventoryCmd() },
            { VMCommandType.SetRoof, () => new VMNetSetRoofCmd() },
            { VMCommandType.PellenorRowLink, () => new VMNetPellenorRowLinkCmd() },
            { VMCommandType.Interaction, () => new VMNetInteractionCmd() },
            { VMCommandType.PellenorMakeover, () => new VMNetPellenorMakeoverCmd() },
            { VMCommandType.Chat, () => new VMNetChatCmd() },
        };

        /// <summary>
        /// Filled only by the static constructor, keyed by each body's exact runtime class.
        /// </summary>
        private static readonly Dictionary<Type, VMCommandType> Ids = new Dictionary<Type, VMCommandType>();

        static VMCommandTypes()
        {
            // Each factory is run once here only to learn the class it makes.
            foreach (var kv in Make) Ids[kv.Value().GetType()] = kv.Key;
        }

        public static VMCommandType TypeOf(VMNetCommandBodyAbstract cmd)
        {
            VMCommandType t;
            // The lookup matches the exact runtime class, so a subclass of a registered command is
            // not found and throws.
            if (!Ids.TryGetValue(cmd.GetType(), out t)) throw new ArgumentException("Unregistered command " + cmd.GetType().Name);
            return t;
        }

        public static VMNetCommandBodyAbstract Create(VMCommandType type)
        {
            Func<VMNetCommandBodyAbstract> make;
            // A type byte read off the wire that names no entry stops here, before any of the body
            // is read.
            if (!Make.TryGetValue(type, out make)) throw new ArgumentException("Unknown command type " + type);
            return make();
        }
    }
}
