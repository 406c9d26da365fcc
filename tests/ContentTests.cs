/*
 * Builds an IFF file in memory that holds a source STR# chunk and a "PELLENOR COPY" chunk whose
 * strings are patch lines. It then checks that loading adds a patched copy for each well-formed
 * line.
 */
using System;
using System.Buffers.Binary;
using System.IO;
using System.Linq;
using System.Text;
using CYVEFEN.Files.Formats.IFF;
using CYVEFEN.Files.Formats.IFF.Chunks;
using Xunit;

namespace CYVEFEN.Tests
{
    public class ContentTests
    {
        // STR# 1 payload: uint16 count, then per string a varint length and UTF-8 bytes. "World" starts at byte 9.
        private static byte[] Strings(params string[] strings)
        {
            var ms = new MemoryStream();
            var io = new BinaryWriter(ms);
            io.Write((ushort)strings.Length);
            // BinaryWriter writes each string as a 7-bit encoded length followed by UTF-8 bytes,
            // matching the payload layout above.
            foreach (var s in strings) { io.Write(s); }
            return ms.ToArray();
        }

        private static byte[] Chunk(string type, ushort id, string label, byte[] data)
        {
            // The 76-byte head holds the type at 0, the big-endian total size including the head
            // at 4, the big-endian id at 8 and the label from 12.
            var head = new byte[76];
            Encoding.ASCII.GetBytes(type).CopyTo(head, 0);
            BinaryPrimitives.WriteUInt32BigEndian(head.AsSpan(4), (uint)(76 + data.Length));
            BinaryPrimitives.WriteUInt16BigEndian(head.AsSpan(8), id);
            Encoding.UTF8.GetBytes(label).CopyTo(head, 12);
            return head.Concat(data).ToArray();
        }

        // Replaces "World" by "There": INSERT "There" at 9, then REMOVE 5 at 9 (offset delta 0).
        private static string Line(ushort newId, uint newSize)
        {
            var blob = new byte[] { 2, 0, 0, 0, 9, 5, 1 }.Concat(Encoding.ASCII.GetBytes("There")).Concat(new byte[] { 0, 5, 0 });
            // Each line holds the type, the source id 1, the new id, the label in Base64, the new
            // payload size and the edit blob in Base64.
            return "STR#|1|" + newId + "|0|" + Convert.ToBase64String(Encoding.UTF8.GetBytes("Copy")) + "|" + newSize + "|"
                + Convert.ToBase64String(blob.ToArray());
        }

        private static IffFile Load(params string[] lines)
        {
            var bytes = new byte[64].Concat(Chunk("STR#", 1, "Source", Strings("Hello World", "Bye")))
                .Concat(Chunk("STR#", 100, "PELLENOR COPY", Strings(lines))).ToArray();
            var iff = new IffFile();
            iff.Read(new MemoryStream(bytes));
            return iff;
        }

        [Fact]
        public void PatchCopyAddsPatchedChunkOnLoad()
        {
            // The source payload is 2 + (1+11) + (1+3) = 18 bytes, and the same-length replacement
            // keeps it at 18, which is why Line passes 18.
            var copy = Load(Line(2, 18)).List<STR>().Single(s => s.ChunkID == 2);
            Assert.Equal("Copy", copy.ChunkLabel);
            Assert.Equal("Hello There", copy.GetString(0));
            Assert.Equal("Bye", copy.GetString(1));
        }

        [Fact]
        public void MalformedLineIsSkippedOthersApply()
        {
            // Line(3, 17) differs from Line(2, 18) only by a size one short. The middle line has
            // "!!", which is not Base64. Both are dropped while the good line still applies.
            var ids = Load(Line(3, 17), "STR#|1|4|0|!!|18|AAAA", Line(2, 18)).List<STR>().Select(s => s.ChunkID).ToList();
            Assert.DoesNotContain((ushort)3, ids);
            Assert.DoesNotContain((ushort)4, ids);
            Assert.Contains((ushort)2, ids);
        }
    }
}
