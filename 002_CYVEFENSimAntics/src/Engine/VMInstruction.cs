namespace CYVEFEN.SimAntics.Engine
{
    /// <summary>
    /// One step of a routine: its opcode (primitive below 256, else a routine to call) and its
    /// decoded operand.
    /// </summary>
    public class VMInstruction
    {
        public ushort Opcode;
        public object Operand;
    }
}
