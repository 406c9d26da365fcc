using System.Collections.Generic;
using System.Globalization;
using System.IO;
using CYVEFEN.Vitaboy;
using Microsoft.Xna.Framework;

namespace CYVEFEN.Content.Framework
{
    /// <summary>
    /// The avatar outfits, read from avatar/outfits.txt in the content folder. A head: id|head|hair colour|hair style
    /// (0 short, 1 long, 2 none). A body: id|body|top colour|bottom colour|light appearance|medium appearance|dark
    /// appearance. Colours are RRGGBB.
    /// </summary>
    public class AvatarOutfitProvider
    {
        private Dictionary<ulong, Outfit> OutfitsByID = new Dictionary<ulong, Outfit>();

        public AvatarOutfitProvider(string basePath)
        {
            if (basePath == null) return;
            foreach (var f in PlainData.Records(Path.Combine(basePath, "avatar", "outfits.txt")))
            {
                var outfit = new Outfit
                {
                    ID = Id(f[0]),
                    Region = PlainData.Field(f, 1) == "head" ? OutfitRegion.Head : OutfitRegion.Body,
                    Colour = Colour(PlainData.Field(f, 2))
                };
                if (outfit.Region == OutfitRegion.Head)
                {
                    outfit.Colour2 = outfit.Colour;
                    outfit.Style = (int)PlainData.UInt(PlainData.Field(f, 3));
                }
                else
                {
                    outfit.Colour2 = Colour(PlainData.Field(f, 3));
                    for (int i = 0; i < 3; i++) outfit.Appearances[i] = Id(PlainData.Field(f, 4 + i));
                }
                OutfitsByID[outfit.ID] = outfit;
            }
        }

        /// <summary>
        /// The outfit with this id, or null when the content has none.
        /// </summary>
        public Outfit Get(ulong id)
        {
            Outfit outfit;
            return OutfitsByID.TryGetValue(id, out outfit) ? outfit : null;
        }

        /// <summary>
        /// Every outfit the content has.
        /// </summary>
        public IEnumerable<Outfit> All()
        {
            return OutfitsByID.Values;
        }

        private static ulong Id(string s)
        {
            if (s.Length == 0) return 0UL;
            if (s.StartsWith("0x")) return ulong.Parse(s.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            return ulong.Parse(s, CultureInfo.InvariantCulture);
        }

        private static Color Colour(string hex)
        {
            uint v = hex.Length == 0 ? 0x808080u : uint.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            return new Color((int)(v >> 16) & 255, (int)(v >> 8) & 255, (int)v & 255);
        }
    }
}
