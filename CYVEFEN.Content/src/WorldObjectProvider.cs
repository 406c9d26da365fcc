using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CYVEFEN.Files.Formats.IFF;
using CYVEFEN.Files.Formats.IFF.Chunks;

namespace CYVEFEN.Content
{
    /// <summary>
    /// Object types by GUID, from the IFF files (binary NAME.iff or text NAME.iff.txt) in the content's objects folder. A file with object definitions (OBJD) is
    /// an object file; one that names a semi-global (GLOB) is given the file of that name from the same folder.
    /// </summary>
    public class WorldObjectProvider
    {
        private Dictionary<uint, GameObject> ObjectsByGUID = new Dictionary<uint, GameObject>();
        private Dictionary<string, GameGlobal> Globals = new Dictionary<string, GameGlobal>(StringComparer.OrdinalIgnoreCase);

        public WorldObjectProvider(string basePath)
        {
            var folder = basePath == null ? null : Path.Combine(basePath, "objects");
            if (folder == null || !Directory.Exists(folder)) return;
            var files = new Dictionary<string, IffFile>(StringComparer.OrdinalIgnoreCase);
            foreach (var path in Directory.GetFiles(folder, "*.iff").OrderBy(p => p, StringComparer.Ordinal))
            {
                var iff = new IffFile { Filename = Path.GetFileName(path) };
                using (var stream = File.OpenRead(path))
                {
                    iff.Read(stream);
                }
                files[Path.GetFileNameWithoutExtension(path)] = iff;
            }
            // NAME.iff.txt is the text form of NAME.iff (IffFile.ReadText).
            foreach (var path in Directory.GetFiles(folder, "*.iff.txt").OrderBy(p => p, StringComparer.Ordinal))
            {
                var name = Path.GetFileNameWithoutExtension(path);
                var iff = new IffFile { Filename = name };
                using (var reader = File.OpenText(path))
                {
                    iff.ReadText(reader);
                }
                files[Path.GetFileNameWithoutExtension(name)] = iff;
            }
            foreach (var iff in files.Values)
            {
                var objects = iff.List<OBJD>();
                if (objects == null || objects.Count == 0) continue;
                GameGlobal semiGlobal = null;
                var glob = iff.List<GLOB>();
                IffFile globFile;
                if (glob != null && glob.Count > 0 && files.TryGetValue(glob[0].Name ?? "", out globFile))
                {
                    if (!Globals.TryGetValue(glob[0].Name, out semiGlobal)) Globals[glob[0].Name] = semiGlobal = new GameGlobal(globFile);
                }
                var resource = new GameObjectResource(iff, semiGlobal);
                foreach (var objd in objects)
                    ObjectsByGUID[objd.GUID] = new GameObject { GUID = objd.GUID, OBJ = objd, Resource = resource };
            }
        }

        /// <summary>
        /// The object type with this GUID, or null.
        /// </summary>
        public GameObject Get(uint guid)
        {
            GameObject obj;
            return ObjectsByGUID.TryGetValue(guid, out obj) ? obj : null;
        }
    }
}
