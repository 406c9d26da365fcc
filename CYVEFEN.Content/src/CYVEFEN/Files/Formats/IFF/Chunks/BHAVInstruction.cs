namespace CYVEFEN.Files.Formats.IFF.Chunks
{
    /// <summary>
    /// One step of a BHAV: its opcode (a primitive below 256, else a routine to call), where to go on true and on false,
    /// and its operand bytes.
    /// </summary>
    public class BHAVInstruction
    {
        public ushort Opcode;
        public byte TruePointer;
        public byte FalsePointer;
        public byte[] Operand;
    }
}
