using System.IO;

namespace CYVEFEN.Files.Formats.IFF.Chunks
{
    /// <summary>
    /// An object definition (OBJD). Payload (little-endian): uint32 GUID, uint16 price, uint16 catalogue strings ID
    /// (CTSS), uint16 tree table ID (TTAB and TTAs), uint16 slot ID (SLOT), uint16 entry point count, then per entry point
    /// uint16 condition function and uint16 action function; then, when present, uint16 function flags (128 a light,
    /// 32 decoration), uint16 object flags and uint16 wall placement flags.
    /// </summary>
    public class OBJD : IffChunk
    {
        public uint GUID;
        public ushort Price;
        public ushort CatalogStringsID;
        public ushort TreeTableID;
        public ushort SlotID;
        public OBJfFunctionEntry[] EntryPoints = new OBJfFunctionEntry[0];
        public ushort FunctionFlags;
        public ushort Flags;
        public ushort WallPlacementFlags;

        public override void Read(IffFile iff, Stream stream)
        {
            using (var io = new BinaryReader(stream))
            {
                GUID = io.ReadUInt32();
                Price = io.ReadUInt16();
                CatalogStringsID = io.ReadUInt16();
                TreeTableID = io.ReadUInt16();
                SlotID = io.ReadUInt16();
                var entries = new OBJfFunctionEntry[io.ReadUInt16()];
                for (int i = 0; i < entries.Length; i++)
                {
                    entries[i].ConditionFunction = io.ReadUInt16();
                    entries[i].ActionFunction = io.ReadUInt16();
                }
                EntryPoints = entries;
                if (stream.Length - stream.Position < 6) return;
                FunctionFlags = io.ReadUInt16();
                Flags = io.ReadUInt16();
                WallPlacementFlags = io.ReadUInt16();
            }
        }
    }
}
