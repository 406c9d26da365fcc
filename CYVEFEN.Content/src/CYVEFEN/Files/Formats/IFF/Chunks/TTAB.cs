/*
 * Reads an object's interaction table into two views: an array in file order, and a lookup keyed
 * by TTA index. Both are built in locals and assigned to the fields only after every record is
 * read, so a read that throws partway leaves the earlier values in place.
 */
using System.Collections.Generic;
using System.IO;

namespace CYVEFEN.Files.Formats.IFF.Chunks
{
    /// <summary>
    /// An object's interactions (TTAB). Payload (little-endian): uint16 count, then per interaction uint16 action
    /// function, uint16 test function, uint32 TTA index and uint32 flags.
    /// </summary>
    public class TTAB : IffChunk
    {
        public TTABInteraction[] Interactions = new TTABInteraction[0];
        public Dictionary<uint, TTABInteraction> InteractionByIndex = new Dictionary<uint, TTABInteraction>();

        public override void Read(IffFile iff, Stream stream)
        {
            using (var io = new BinaryReader(stream))
            {
                var interactions = new TTABInteraction[io.ReadUInt16()];
                var byIndex = new Dictionary<uint, TTABInteraction>();
                for (int i = 0; i < interactions.Length; i++)
                {
                    // Each record takes 12 bytes (2 + 2 + 4 + 4).
                    var ia = new TTABInteraction
                    {
                        ActionFunction = io.ReadUInt16(),
                        TestFunction = io.ReadUInt16(),
                        TTAIndex = io.ReadUInt32(),
                        Flags = (TTABFlags)io.ReadUInt32()
                    };
                    interactions[i] = ia;
                    // When two records share a TTA index, the later one replaces the earlier one
                    // here, while the array keeps both.
                    byIndex[ia.TTAIndex] = ia;
                }
                Interactions = interactions;
                InteractionByIndex = byIndex;
            }
        }
    }
}
