using System.Collections.Generic;
using CYVEFEN.Content.Model;
using CYVEFEN.Vitaboy;

namespace CYVEFEN.Content.Framework
{
    /// <summary>
    /// The outfit thumbnails: the picture of each appearance, painted from its outfit's colours and skin tone.
    /// </summary>
    public class AvatarThumbnailProvider
    {
        private AvatarOutfitProvider Outfits;
        private AvatarAppearanceProvider Appearances;
        private Dictionary<ulong, AvatarThumbnail> ThumbnailsByID = new Dictionary<ulong, AvatarThumbnail>();

        public AvatarThumbnailProvider(AvatarOutfitProvider outfits, AvatarAppearanceProvider appearances)
        {
            Outfits = outfits;
            Appearances = appearances;
        }

        /// <summary>
        /// The thumbnail with this id, or null when the content has none.
        /// </summary>
        public AvatarThumbnail Get(ulong id)
        {
            AvatarThumbnail thumb;
            if (ThumbnailsByID.TryGetValue(id, out thumb)) return thumb;
            var appearance = Appearances.Get(id);
            var outfit = appearance != null ? Outfits.Get(appearance.OutfitID) : null;
            if (outfit == null) return null;
            thumb = new AvatarThumbnail { ID = id, Top = outfit.Colour, Bottom = outfit.Colour2, Skin = SkinColours.Of(appearance.Skin) };
            ThumbnailsByID[id] = thumb;
            return thumb;
        }
    }
}
