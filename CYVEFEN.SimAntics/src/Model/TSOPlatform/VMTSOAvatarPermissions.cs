namespace CYVEFEN.SimAntics.Model.TSOPlatform
{
    /// <summary>
    /// What an avatar may do on the lot, in rising order.
    /// </summary>
    public enum VMTSOAvatarPermissions : byte
    {
        Visitor = 0,
        Roommate = 1,
        BuildBuyRoommate = 2,
        Admin = 3,
        Owner = 4
    }
}
