namespace CYVEFEN.SimAntics.Engine.Primitives
{
    /// <summary>
    /// Remove Object Instance: deletes the stack object (operand 0) or what the caller holds in
    /// slot 0 (operand 1); false when there is nothing.
    /// </summary>
    public static class VMRemoveObjectInstance
    {
        public static VMPrimitiveExitCode Execute(VMStackFrame frame, byte[] o)
        {
            var gone = o[0] == 1 ? frame.Caller?.GetSlot(0) : frame.StackObject;
            if (gone == null || gone.Dead || gone is VMAvatar) return VMPrimitiveExitCode.RETURN_FALSE;
            gone.Delete(true, frame.VM.Context);
            if (frame.StackObject == gone) frame.StackObject = null;
            return VMPrimitiveExitCode.RETURN_TRUE;
        }
    }
}
