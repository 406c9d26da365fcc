namespace CYVEFEN.SimAntics.Engine
{
    /// <summary>
    /// What a routine is called, for logs and hooks that match on names.
    /// </summary>
    public class VMFunctionRTI
    {
        public string Name;
    }
}
