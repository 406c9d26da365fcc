using System.IO;

namespace CYVEFEN.Files.Formats.IFF.Chunks
{
    /// <summary>
    /// A routine of object code (BHAV). Payload (little-endian): byte argument count, byte local count, uint16 instruction
    /// count, then per instruction uint16 opcode, byte true pointer, byte false pointer and 8 operand bytes.
    /// </summary>
    public class BHAV : IffChunk
    {
        public byte Args;
        public byte Locals;
        public BHAVInstruction[] Instructions = new BHAVInstruction[0];

        public override void Read(IffFile iff, Stream stream)
        {
            using (var io = new BinaryReader(stream))
            {
                Args = io.ReadByte();
                Locals = io.ReadByte();
                var instructions = new BHAVInstruction[io.ReadUInt16()];
                for (int i = 0; i < instructions.Length; i++)
                {
                    instructions[i] = new BHAVInstruction
                    {
                        Opcode = io.ReadUInt16(),
                        TruePointer = io.ReadByte(),
                        FalsePointer = io.ReadByte(),
                        Operand = io.ReadBytes(8)
                    };
                }
                Instructions = instructions;
            }
        }
    }
}
