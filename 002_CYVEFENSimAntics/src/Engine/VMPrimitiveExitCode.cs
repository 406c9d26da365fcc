namespace CYVEFEN.SimAntics.Engine
{
    /// <summary>
    /// How a routine ended.
    /// </summary>
    public enum VMPrimitiveExitCode
    {
        RETURN_TRUE,
        RETURN_FALSE,
        ERROR
    }
}
