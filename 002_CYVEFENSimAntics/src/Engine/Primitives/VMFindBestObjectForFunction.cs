namespace CYVEFEN.SimAntics.Engine.Primitives
{
    /// <summary>
    /// The entry point that serves each object function a sim searches for (function 1 cook is
    /// entry point 19, 7 eating surface 16, 10 serving surface 14).
    /// </summary>
    public static class VMFindBestObjectForFunction
    {
        public static readonly int[] FunctionToEntryPoint =
        {
            18, 19, 22, 24, 25, 26, 27, 16, 17, 21, 14, 29, 30, 31, 32
        };
    }
}
