/*
 * Maps a skin tone to its colour by indexing a fixed table with the tone's enum value.
 */
using Microsoft.Xna.Framework;

namespace CYVEFEN.Vitaboy
{
    /// <summary>
    /// The colour of each skin tone.
    /// </summary>
    public static class SkinColours
    {
        /// <summary>
        /// Entries follow AppearanceType's values: Light 0, Medium 1, Dark 2.
        /// </summary>
        private static readonly Color[] Tones =
        {
            new Color(236, 196, 160),
            new Color(190, 136, 96),
            new Color(112, 74, 50),
        };

        public static Color Of(AppearanceType type)
        {
            int i = (int)type;
            // An out-of-range tone, e.g. (AppearanceType)5, gets index 0, the light colour,
            // instead of throwing.
            return Tones[i >= 0 && i < Tones.Length ? i : 0];
        }
    }
}
