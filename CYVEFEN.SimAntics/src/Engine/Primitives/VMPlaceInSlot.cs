namespace CYVEFEN.SimAntics.Engine.Primitives
{
    /// <summary>
    /// Place In Slot: puts what the caller holds in slot 0 into the stack object's first free
    /// slot; false when the caller holds nothing or no slot is free.
    /// </summary>
    public static class VMPlaceInSlot
    {
        public static VMPrimitiveExitCode Execute(VMStackFrame frame, byte[] o)
        {
            var held = frame.Caller?.GetSlot(0);
            var host = frame.StackObject;
            if (held == null || host == null || host == held) return VMPrimitiveExitCode.RETURN_FALSE;
            int slot = FreeSlot(host);
            return slot >= 0 && host.PlaceInSlot(held, slot, false, frame.VM.Context)
                ? VMPrimitiveExitCode.RETURN_TRUE : VMPrimitiveExitCode.RETURN_FALSE;
        }

        /// <summary>The first of an object's containment slots that holds nothing, or -1.</summary>
        public static int FreeSlot(VMEntity host)
        {
            for (int i = 0; i < host.TotalSlots(); i++) if (host.GetSlot(i) == null) return i;
            return -1;
        }
    }
}
