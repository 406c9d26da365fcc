namespace CYVEFEN.SimAntics.Engine
{
    /// <summary>
    /// One step of a routine: its opcode (primitive below 256, else a routine to call), where it
    /// goes next on true and on false, and its operand: a Push Interaction's decoded, any other
    /// step's 8 bytes as they stand.
    /// </summary>
    public class VMInstruction
    {
        public ushort Opcode;
        public byte TruePointer;
        public byte FalsePointer;
        public object Operand;
    }
}
