using System.Collections.Generic;
using CYVEFEN.Vitaboy;

namespace CYVEFEN.Content.Framework
{
    /// <summary>
    /// The avatar appearances: one per skin tone of each body outfit, by the ids the outfit lists. Each has a
    /// thumbnail of its own, under the same id.
    /// </summary>
    public class AvatarAppearanceProvider
    {
        private Dictionary<ulong, Appearance> AppearancesByID = new Dictionary<ulong, Appearance>();

        public AvatarAppearanceProvider(AvatarOutfitProvider outfits)
        {
            foreach (var outfit in outfits.All())
            {
                for (int i = 0; i < outfit.Appearances.Length; i++)
                {
                    ulong id = outfit.Appearances[i];
                    if (id == 0UL) continue;
                    AppearancesByID[id] = new Appearance { ID = id, OutfitID = outfit.ID, Skin = (AppearanceType)i, ThumbnailID = id };
                }
            }
        }

        /// <summary>
        /// The appearance with this id, or null when the content has none.
        /// </summary>
        public Appearance Get(ulong id)
        {
            Appearance appearance;
            return AppearancesByID.TryGetValue(id, out appearance) ? appearance : null;
        }
    }
}
