namespace CYVEFEN.SimAntics.Engine.Primitives
{
    /// <summary>
    /// Push Interaction: queues one of the callee's interactions for the stack object (a sim), at
    /// the operand's priority (0: a user's); false when the sim can't take it.
    /// </summary>
    public static class VMPushInteraction
    {
        public static VMPrimitiveExitCode Execute(VMStackFrame frame, VMPushInteractionOperand op)
        {
            var sim = frame.StackObject as VMAvatar;
            if (sim == null || frame.Callee == null || op == null) return VMPrimitiveExitCode.ERROR;
            var action = frame.Callee.GetAction(op.Interaction, sim, frame.VM.Context, false, null);
            if (action == null) return VMPrimitiveExitCode.RETURN_FALSE;
            if (op.Priority != 0) action.Priority = op.Priority;
            return sim.Thread.EnqueueAction(action) ? VMPrimitiveExitCode.RETURN_TRUE : VMPrimitiveExitCode.RETURN_FALSE;
        }
    }
}
