using CYVEFEN.Files.Formats.IFF.Chunks;

namespace CYVEFEN.SimAntics.Engine
{
    /// <summary>
    /// A routine of object code, from its BHAV chunk: its steps' opcodes (a primitive below 256,
    /// else the routine it calls). Operands stay undecoded until the interpreter reads them.
    /// </summary>
    public class VMRoutine
    {
        public ushort ID;
        public BHAV Chunk;
        public VMFunctionRTI Rti;
        public VMInstruction[] Instructions = new VMInstruction[0];

        public VMRoutine(ushort id, BHAV chunk)
        {
            ID = id;
            Chunk = chunk;
            Rti = new VMFunctionRTI { Name = chunk?.ChunkLabel ?? "" };
            if (chunk?.Instructions == null) return;
            Instructions = new VMInstruction[chunk.Instructions.Length];
            for (int i = 0; i < Instructions.Length; i++) Instructions[i] = new VMInstruction { Opcode = chunk.Instructions[i].Opcode };
        }
    }
}
