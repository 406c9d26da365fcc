namespace CYVEFEN.SimAntics.Primitives
{
    /// <summary>
    /// What a payment is for. Kinds 41..50 are the payouts the tired rules shrink.
    /// </summary>
    public enum VMTransferFundsExpenseType
    {
        Misc = 0,
        JobPayout1 = 41,
        JobPayout2 = 42,
        JobPayout3 = 43,
        JobPayout4 = 44,
        JobPayout5 = 45,
        JobPayout6 = 46,
        JobPayout7 = 47,
        JobPayout8 = 48,
        JobPayout9 = 49,
        JobPayout10 = 50
    }
}
