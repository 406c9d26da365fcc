using System.Linq;

namespace CYVEFEN.SimAntics.Engine.Primitives
{
    /// <summary>
    /// Set To Next: the stack object becomes the next sim on the lot after it (by object ID; the
    /// first when it is no sim); false when there is none.
    /// </summary>
    public static class VMSetToNext
    {
        public static VMPrimitiveExitCode Execute(VMStackFrame frame, byte[] o)
        {
            short after = frame.StackObject is VMAvatar ? frame.StackObject.ObjectID : (short)0;
            var next = frame.VM.Entities.OfType<VMAvatar>().Where(a => !a.Dead && a.ObjectID > after)
                .OrderBy(a => a.ObjectID).FirstOrDefault();
            if (next == null) return VMPrimitiveExitCode.RETURN_FALSE;
            frame.StackObject = next;
            return VMPrimitiveExitCode.RETURN_TRUE;
        }
    }
}
