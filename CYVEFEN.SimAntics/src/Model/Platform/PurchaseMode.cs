namespace CYVEFEN.SimAntics.Model.Platform
{
    /// <summary>
    /// How an object is bought or placed: a plain purchase (Regular, also named NormalBuy), or
    /// bought and given to the lot (DonateMoney): the buyer pays and the lot's owner owns it.
    /// </summary>
    public enum PurchaseMode : byte
    {
        Regular = 0,
        NormalBuy = Regular,
        DonateMoney = 1
    }
}
