namespace CYVEFEN.SimAntics.Primitives
{
    /// <summary>
    /// Who pays whom in a transfer of funds.
    /// </summary>
    public enum VMTransferFundsType
    {
        FromCityToMe,
        MeToMaxis,
        FromMeToStackObject,
        FromStackObjectToMe
    }
}
