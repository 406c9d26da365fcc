using System.Collections.Generic;
using System.IO;
using CYVEFEN.Content.Model;

namespace CYVEFEN.Content
{
    /// <summary>
    /// The wall styles, read from walls.txt in the content folder: id|price|name|description a line.
    /// </summary>
    public class WorldWallProvider
    {
        private Dictionary<ulong, WallStyle> StylesByID = new Dictionary<ulong, WallStyle>();

        public WorldWallProvider(string basePath)
        {
            if (basePath == null) return;
            foreach (var f in PlainData.Records(Path.Combine(basePath, "walls.txt")))
            {
                var style = new WallStyle
                {
                    ID = (ushort)PlainData.UInt(f[0]),
                    Price = (int)PlainData.UInt(PlainData.Field(f, 1)),
                    Name = PlainData.Field(f, 2),
                    Description = PlainData.Field(f, 3)
                };
                StylesByID[style.ID] = style;
            }
        }

        /// <summary>
        /// The style with this id, or null when the content has none.
        /// </summary>
        public WallStyle GetWallStyle(ulong id)
        {
            WallStyle style;
            return StylesByID.TryGetValue(id, out style) ? style : null;
        }

        /// <summary>
        /// Every style the content has, by id.
        /// </summary>
        public List<WallStyle> GetWallStyles()
        {
            var result = new List<WallStyle>(StylesByID.Values);
            result.Sort((a, b) => a.ID.CompareTo(b.ID));
            return result;
        }
    }
}
