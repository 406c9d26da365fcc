namespace CYVEFEN.SimAntics.Engine
{
    /// <summary>
    /// How a routine or a step ended (a step that waits goes on next tick).
    /// </summary>
    public enum VMPrimitiveExitCode
    {
        RETURN_TRUE,
        RETURN_FALSE,
        ERROR,
        CONTINUE_NEXT_TICK
    }
}
