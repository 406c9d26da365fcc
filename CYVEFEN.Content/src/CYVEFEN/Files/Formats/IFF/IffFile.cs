using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using CYVEFEN.Content;
using CYVEFEN.Files.Formats.IFF.Chunks;

namespace CYVEFEN.Files.Formats.IFF
{
    /// <summary>
    /// A chunked resource file. Layout (integers big-endian): a 64-byte header (60 bytes of free text, then a uint32,
    /// both ignored by the reader); then per chunk a 76-byte header: 4 ASCII bytes type, uint32 size of the whole chunk
    /// including this header, uint16 ID, uint16 flags, 64-byte UTF-8 label padded with NULs; then size - 76 bytes of data.
    /// Chunks are parsed when first asked for. Chunk types not in CHUNK_TYPES are skipped.
    /// </summary>
    public class IffFile
    {
        /// <summary>Chunk type code to the class that parses it.</summary>
        public static Dictionary<string, Type> CHUNK_TYPES = new Dictionary<string, Type>
        {
            { "STR#", typeof(STR) },
            { "OBJD", typeof(OBJD) },
            { "BHAV", typeof(BHAV) },
            { "TTAB", typeof(TTAB) },
            { "TTAs", typeof(TTAs) },
            { "CTSS", typeof(CTSS) },
            { "SLOT", typeof(SLOT) },
            { "GLOB", typeof(GLOB) },
            { "BCON", typeof(BCON) },
            { "BMP_", typeof(BMP) },
        };

        /// <summary>The name of the file it was read from, e.g. "chair.iff".</summary>
        public string Filename;

        private const int HeaderSize = 64;

        private const int ChunkHeaderSize = 76;

        private Dictionary<Type, Dictionary<ushort, IffChunk>> ByChunkId = new Dictionary<Type, Dictionary<ushort, IffChunk>>();

        /// <summary>Reads every chunk of the stream, then adds the file's patched copies (PellenorPatchCopy).</summary>
        public void Read(Stream stream)
        {
            ReadBytes(stream, HeaderSize);
            var header = new byte[ChunkHeaderSize];
            while (true)
            {
                int got = stream.ReadAtLeast(header, ChunkHeaderSize, false);
                if (got == 0) { break; }
                if (got < ChunkHeaderSize) { throw new EndOfStreamException("Chunk header cut short."); }
                var type = Encoding.ASCII.GetString(header, 0, 4);
                uint size = BinaryPrimitives.ReadUInt32BigEndian(header.AsSpan(4));
                if (size < ChunkHeaderSize) { throw new InvalidDataException("Chunk size " + size + " is smaller than its header."); }
                var data = ReadBytes(stream, (int)(size - ChunkHeaderSize));
                var label = header.AsSpan(12, 64);
                int end = label.IndexOf((byte)0);
                AddRead(type, BinaryPrimitives.ReadUInt16BigEndian(header.AsSpan(8)), BinaryPrimitives.ReadUInt16BigEndian(header.AsSpan(10)),
                    Encoding.UTF8.GetString(end < 0 ? label : label.Slice(0, end)), data);
            }
            PellenorPatchCopy.Apply(this);
        }

        /// <summary>
        /// Reads the file's text form: per chunk a line "TYPE ID LABEL" starting at the line's start, then indented lines
        /// of its payload as typed little-endian fields. A type word (u8, u16, i16, u32, i32, f32) applies to the numbers
        /// after it (decimal, or hex with 0x); a "quoted string" is written as a BinaryWriter string; '#' starts a
        /// comment. Each payload is then parsed by its chunk class's Read, as a binary file's is.
        /// </summary>
        public void ReadText(TextReader reader)
        {
            string type = null, label = null, line;
            ushort id = 0;
            var data = new MemoryStream();
            var io = new BinaryWriter(data);
            while ((line = reader.ReadLine()) != null)
            {
                var tokens = IffText.Tokens(line);
                if (tokens.Count == 0) { continue; }
                if (!char.IsWhiteSpace(line[0]))
                {
                    if (type != null) { AddRead(type, id, 0, label, data.ToArray()); }
                    var head = line.Split('#')[0].Trim().Split((char[])null, 3, StringSplitOptions.RemoveEmptyEntries);
                    type = head[0];
                    id = (ushort)IffText.Number(head[1]);
                    label = head.Length > 2 ? head[2] : "";
                    data.SetLength(0);
                    continue;
                }
                IffText.Write(io, tokens);
            }
            if (type != null) { AddRead(type, id, 0, label, data.ToArray()); }
            PellenorPatchCopy.Apply(this);
        }

        /// <summary>Adds a chunk read from a file, to be parsed when first asked for; a type not in CHUNK_TYPES is skipped.</summary>
        private void AddRead(string type, ushort id, ushort flags, string label, byte[] data)
        {
            Type ct;
            if (!CHUNK_TYPES.TryGetValue(type, out ct)) { return; }
            var chunk = (IffChunk)Activator.CreateInstance(ct);
            chunk.ChunkType = type;
            chunk.ChunkID = id;
            chunk.OriginalID = id;
            chunk.ChunkFlags = flags;
            chunk.ChunkLabel = label;
            chunk.ChunkData = data;
            AddChunk(chunk);
        }

        /// <summary>All chunks of class T, each parsed on first use; null when the file has none.</summary>
        public List<T> List<T>() where T : IffChunk
        {
            Dictionary<ushort, IffChunk> chunks;
            if (!ByChunkId.TryGetValue(typeof(T), out chunks)) { return null; }
            return chunks.Values.Select(c => Prepare<T>(c)).ToList();
        }

        /// <summary>The chunk of class T with this ID, parsed on first use; null when the file has none.</summary>
        public T Get<T>(ushort id) where T : IffChunk
        {
            Dictionary<ushort, IffChunk> chunks;
            IffChunk chunk;
            if (!ByChunkId.TryGetValue(typeof(T), out chunks) || !chunks.TryGetValue(id, out chunk)) { return null; }
            return Prepare<T>(chunk);
        }

        /// <summary>All chunks, without parsing any of them.</summary>
        public List<IffChunk> SilentListAll()
        {
            return ByChunkId.Values.SelectMany(c => c.Values).ToList();
        }

        /// <summary>Adds a chunk under its class and ID, replacing one already there.</summary>
        public void AddChunk(IffChunk chunk)
        {
            Dictionary<ushort, IffChunk> chunks;
            if (!ByChunkId.TryGetValue(chunk.GetType(), out chunks))
            {
                chunks = new Dictionary<ushort, IffChunk>();
                ByChunkId[chunk.GetType()] = chunks;
            }
            chunks[chunk.ChunkID] = chunk;
        }

        /// <summary>Parses a chunk's stored payload the first time it is asked for.</summary>
        private T Prepare<T>(IffChunk chunk) where T : IffChunk
        {
            if (!chunk.ChunkProcessed)
            {
                using (var stream = new MemoryStream(chunk.ChunkData))
                {
                    chunk.Read(this, stream);
                }
                chunk.OriginalData = chunk.ChunkData;
                chunk.ChunkData = null;
                chunk.ChunkProcessed = true;
            }
            return (T)chunk;
        }

        private static byte[] ReadBytes(Stream stream, int count)
        {
            var result = new byte[count];
            stream.ReadExactly(result, 0, count);
            return result;
        }
    }
}
