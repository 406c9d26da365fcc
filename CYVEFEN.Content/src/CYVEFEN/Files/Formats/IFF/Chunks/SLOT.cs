using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;

namespace CYVEFEN.Files.Formats.IFF.Chunks
{
    /// <summary>
    /// An object's slots by slot type (SLOT; type 0 holds the containment slots). Payload (little-endian): uint16 type
    /// count, then per type uint16 type, uint16 slot count and per slot three float32 (x, y, z offset).
    /// </summary>
    public class SLOT : IffChunk
    {
        public Dictionary<ushort, List<SLOTItem>> Slots = new Dictionary<ushort, List<SLOTItem>>();

        public override void Read(IffFile iff, Stream stream)
        {
            using (var io = new BinaryReader(stream))
            {
                var slots = new Dictionary<ushort, List<SLOTItem>>();
                int types = io.ReadUInt16();
                for (int t = 0; t < types; t++)
                {
                    var type = io.ReadUInt16();
                    int count = io.ReadUInt16();
                    var list = new List<SLOTItem>(count);
                    for (int i = 0; i < count; i++)
                    {
                        list.Add(new SLOTItem { Offset = new Vector3(io.ReadSingle(), io.ReadSingle(), io.ReadSingle()) });
                    }
                    slots[type] = list;
                }
                Slots = slots;
            }
        }
    }
}
