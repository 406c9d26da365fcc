namespace CYVEFEN.SimAntics.Engine.Primitives
{
    /// <summary>
    /// Finish Painting: the step of an easel's (the stack object's) code that ends a painting; the
    /// artist who made it gets the picture picked for it, in inventory. Operand: 8 zero bytes.
    /// False when no picture is given.
    /// </summary>
    public static class VMFinishPainting
    {
        public static VMPrimitiveExitCode Execute(VMStackFrame frame, byte[] o)
        {
            return PellenorArt.Finish(frame) ? VMPrimitiveExitCode.RETURN_TRUE : VMPrimitiveExitCode.RETURN_FALSE;
        }
    }
}
