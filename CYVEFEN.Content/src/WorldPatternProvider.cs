using System.Collections.Generic;
using System.IO;
using CYVEFEN.Content.Model;

namespace CYVEFEN.Content
{
    /// <summary>
    /// The wall patterns or the floor patterns, read from a file in the content folder (wallpapers.txt, floors.txt):
    /// id|name a line.
    /// </summary>
    public class WorldPatternProvider
    {
        private Dictionary<ushort, PatternStyle> PatternsByID = new Dictionary<ushort, PatternStyle>();

        public WorldPatternProvider(string basePath, string file)
        {
            if (basePath == null) return;
            foreach (var f in PlainData.Records(Path.Combine(basePath, file)))
            {
                var pattern = new PatternStyle
                {
                    ID = (ushort)PlainData.UInt(f[0]),
                    Name = PlainData.Field(f, 1)
                };
                PatternsByID[pattern.ID] = pattern;
            }
        }

        /// <summary>
        /// Every pattern the content has, by id.
        /// </summary>
        public List<PatternStyle> GetPatterns()
        {
            var result = new List<PatternStyle>(PatternsByID.Values);
            result.Sort((a, b) => a.ID.CompareTo(b.ID));
            return result;
        }
    }
}
