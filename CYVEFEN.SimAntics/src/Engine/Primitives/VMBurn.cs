namespace CYVEFEN.SimAntics.Engine.Primitives
{
    /// <summary>
    /// Burn: lights a fire, an object made as Create Object Instance makes it (same operand: uint32
    /// the fire's GUID, byte where). No fire starts from staff or at a stove a chef is hired to
    /// (false).
    /// </summary>
    public static class VMBurn
    {
        public static VMPrimitiveExitCode Execute(VMStackFrame frame, byte[] o)
        {
            if (PellenorChef.NoFire(frame)) return VMPrimitiveExitCode.RETURN_FALSE;
            return VMCreateObjectInstance.Execute(frame, o);
        }
    }
}
