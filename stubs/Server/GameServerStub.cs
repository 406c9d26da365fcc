// Stands in for the game server's file service and update check (a host not rebuilt here): it serves the files of the
// folder a setting names (nothing while the setting is empty), and answers the newest client version and its update
// address from that folder's version.txt.
using System;
using System.IO;

namespace CYVEFEN.Server
{
    public class GameServerStub
    {
        /// <summary>The served folder, read at each request: absolute, or relative to the program's folder.</summary>
        private Func<string> Folder;

        public GameServerStub(Func<string> folder)
        {
            Folder = folder;
        }

        /// <summary>The bytes of a served file (a path inside the folder, '/' between parts), or null when nothing is
        /// served there.</summary>
        public byte[] Fetch(string path)
        {
            var folder = Folder();
            if (string.IsNullOrEmpty(folder)) return null;
            var root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, folder)).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var file = Path.GetFullPath(Path.Combine(root, path));
            if (!file.StartsWith(root, StringComparison.Ordinal) || !File.Exists(file)) return null;
            return File.ReadAllBytes(file);
        }

        /// <summary>The newest version and its update address: the first two lines of version.txt; null when it is
        /// not served.</summary>
        public string[] LatestVersion()
        {
            var data = Fetch("version.txt");
            if (data == null) return null;
            string[] lines;
            using (var reader = new StreamReader(new MemoryStream(data))) lines = reader.ReadToEnd().Split('\n');
            return new[] { lines[0].Trim(), lines.Length > 1 ? lines[1].Trim() : "" };
        }
    }
}
