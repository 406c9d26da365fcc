using CYVEFEN.Files.Formats.IFF.Chunks;

namespace CYVEFEN.SimAntics.Engine
{
    /// <summary>
    /// A routine of object code, from its BHAV chunk. Its steps are left empty until the
    /// interpreter reads them.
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
        }
    }
}
