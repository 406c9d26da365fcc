using System;

namespace CYVEFEN.SimAntics.Engine.Primitives
{
    /// <summary>
    /// Sleep: waits the operand's number of ticks, then goes on (true). A check tree can't sleep.
    /// </summary>
    public static class VMSleep
    {
        public static VMPrimitiveExitCode Execute(VMStackFrame frame, byte[] o)
        {
            if (frame.Thread.IsCheck) return VMPrimitiveExitCode.ERROR;
            if (frame.Wait < 0) frame.Wait = BitConverter.ToUInt16(o, 0);
            if (frame.Wait == 0)
            {
                frame.Wait = -1;
                return VMPrimitiveExitCode.RETURN_TRUE;
            }
            frame.Wait--;
            return VMPrimitiveExitCode.CONTINUE_NEXT_TICK;
        }
    }
}
