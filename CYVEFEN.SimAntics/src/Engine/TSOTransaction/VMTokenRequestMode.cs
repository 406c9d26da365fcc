namespace CYVEFEN.SimAntics.Engine.TSOTransaction
{
    /// <summary>
    /// What a token request does to an inventory token's attribute: read it, take from it
    /// (failing when short) or add to it.
    /// </summary>
    public enum VMTokenRequestMode
    {
        GetAttribute,
        TransactionAttribute,
        ModifyAttribute
    }
}
