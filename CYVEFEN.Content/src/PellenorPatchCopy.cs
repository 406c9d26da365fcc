/*
 * Scans an IFF file's STR chunks that carry the patch label, and treats each string as one
 * instruction to clone an existing chunk under a new ID, with its bytes rewritten by a delta
 * patch. Apply walks the strings. One parses a line, finds the source chunk, gets its bytes and
 * adds the new chunk. ReadChanges decodes the change list, which PIFFEntry then applies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using CYVEFEN.Files;
using CYVEFEN.Files.Formats.IFF;
using CYVEFEN.Files.Formats.IFF.Chunks;

namespace CYVEFEN.Content
{
    /// <summary>
    /// Applies custom patch chunks (PELLENOR COPY).
    /// Each line format: TYPE|fromID|newID|ptchFlags|labelBase64|newDataSize|patchBlobBase64
    /// The PPAT blob encodes a sequence of changes: uint count, then for each change:
    ///   varint offset, varint size, byte mode (1=literal data follows).
    /// </summary>
    public static class PellenorPatchCopy
    {
        public const string Label = "PELLENOR COPY";

        public static void Apply(object file)
        {
            var iff = file as IffFile;
            if (iff == null) return;
            try
            {
                var strs = iff.List<STR>();
                if (strs == null) return;
                // Iterates a copy of the list because One adds chunks to the file during the loop.
                foreach (var str in strs.ToList())
                {
                    if (str.ChunkLabel != Label) continue;
                    for (int i = 0; i < str.Length; i++)
                    {
                        // Each line has its own catch, so a bad number, Base64 field or short blob
                        // skips only that line.
                        try { One(iff, str.GetString(i)); }
                        catch (Exception) { }
                    }
                }
            }
            catch (Exception) { }
        }

        private static void One(IffFile iff, string line)
        {
            var p = line.Split('|');
            // Lines with fewer than seven fields are ignored, and any fields after the seventh are
            // unused.
            if (p.Length < 7) return;
            var type = p[0];
            ushort from = ushort.Parse(p[1]);
            ushort to = ushort.Parse(p[2]);
            ushort flags = ushort.Parse(p[3]);
            var label = Encoding.UTF8.GetString(Convert.FromBase64String(p[4]));
            uint newsz = uint.Parse(p[5]);

            Type ct;
            // The resolved type is used later to construct the new chunk, so unknown types are
            // skipped.
            if (!IffFile.CHUNK_TYPES.TryGetValue(type, out ct)) return;

            var all = iff.SilentListAll();
            // already exists?
            if (all.Any(c => c.ChunkType == type && c.ChunkID == to)) return;
            // If no chunk matches the type and old ID, nothing is added.
            var src = all.FirstOrDefault(c => c.ChunkType == type && c.ChunkID == from);
            if (src == null) return;

            // original bytes
            byte[] origData = src.ChunkData ?? src.OriginalData;
            // When neither parsed nor original bytes are held, the chunk is serialized to memory,
            // and a failed write abandons the line.
            if (origData == null)
            {
                using (var ms = new MemoryStream())
                {
                    if (!src.Write(iff, ms)) return;
                    origData = ms.ToArray();
                }
            }

            var pp = new PIFFEntry { NewDataSize = newsz, Patches = ReadChanges(Convert.FromBase64String(p[6])) };
            byte[] newdata = pp.Apply(origData);

            // Needs a parameterless constructor. The chunk holds only raw bytes, with
            // ChunkProcessed cleared.
            var nc = (IffChunk)Activator.CreateInstance(ct);
            nc.ChunkID = to;
            nc.OriginalID = to;
            nc.ChunkFlags = flags;
            nc.ChunkLabel = label;
            nc.ChunkType = type;
            nc.ChunkData = newdata;
            nc.ChunkProcessed = false;
            nc.AddedByPatch = true;
            iff.AddChunk(nc);
        }

        private static PIFFPatch[] ReadChanges(byte[] b)
        {
            int pos = 0;
            // Reads a little-endian base-128 varint, seven bits per byte while the high bit is
            // set. For example, 0x96 0x01 gives 22 + 1·128 = 150.
            Func<uint> vi = () =>
            {
                uint v = 0; int sh = 0; byte c;
                do
                {
                    c = b[pos++];
                    v |= (uint)(c & 0x7F) << sh;
                    sh += 7;
                } while ((c & 0x80) != 0);
                return v;
            };
            // The count uses BitConverter's machine byte order. A blob shorter than four bytes
            // throws here.
            uint n = BitConverter.ToUInt32(b, 0);
            pos = 4;
            // each change takes at least three bytes (offset, size, mode)
            if (n > (uint)(b.Length - pos) / 3) throw new InvalidDataException("Change count exceeds patch data.");
            var changes = new PIFFPatch[n];
            uint off = 0;
            for (int i = 0; i < n; i++)
            {
                // Offsets are stored as deltas from the previous change, so encoded 10 then 5 give
                // offsets 10 and 15.
                var ch = new PIFFPatch { Offset = off + vi() };
                off = ch.Offset;
                ch.Size = vi();
                ch.Mode = (PIFFPatchMode)b[pos++];
                // Only inserts carry literal bytes, exactly Size of them, and these are
                // bounds-checked before copying.
                if (ch.Mode == PIFFPatchMode.INSERT)
                {
                    if (ch.Size > (uint)(b.Length - pos)) throw new InvalidDataException("Change size exceeds patch data.");
                    ch.Data = new byte[ch.Size];
                    Array.Copy(b, pos, ch.Data, 0, (int)ch.Size);
                    pos += (int)ch.Size;
                }
                changes[i] = ch;
            }
            return changes;
        }
    }
}
