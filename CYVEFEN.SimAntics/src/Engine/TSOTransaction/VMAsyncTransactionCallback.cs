namespace CYVEFEN.SimAntics.Engine.TSOTransaction
{
    /// <summary>
    /// The answer to a money transfer: whether it went through, the amount, and both sides'
    /// budgets after it.
    /// </summary>
    public delegate void VMAsyncTransactionCallback(bool success, int transferAmount, uint uid1, uint budget1, uint uid2, uint budget2);
}
