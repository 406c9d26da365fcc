/*
 * Each net command is identified on the wire by a single byte. The values run from 1 to 24 with no
 * repeats and no 0, so changing or reusing one would make peers read a command as a different
 * type.
 */
namespace CYVEFEN.SimAntics.NetPlay.Model
{
    /// <summary>
    /// The id of each net command on the wire.
    /// </summary>
    public enum VMCommandType : byte
    {
        PellenorChefTable = 1,
        PellenorChefMeal = 2,
        PellenorStand = 3,
        PellenorStaff = 4,
        PellenorBill = 5,
        PellenorRepo = 6,
        DeleteObject = 7,
        UpdatePersistState = 8,
        SendToInventory = 9,
        PellenorCashier = 10,
        PellenorProfession = 11,
        PellenorArt = 12,
        PellenorCraft = 13,
        PellenorFridge = 14,
        ChatParam = 15,
        MoveObject = 16,
        Architecture = 17,
        BuyObject = 18,
        PlaceInventory = 19,
        SetRoof = 20,
        PellenorRowLink = 21,
        Interaction = 22,
        PellenorMakeover = 23,
        Chat = 24
    }
}
