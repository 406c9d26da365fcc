using Microsoft.Xna.Framework;

namespace CYVEFEN.Vitaboy
{
    /// <summary>
    /// An outfit by its content id: a head (hair colour and style) or a body (top and bottom colours), with one
    /// appearance per skin tone.
    /// </summary>
    public class Outfit
    {
        public ulong ID;
        public OutfitRegion Region;
        /// <summary>The hair of a head, the top of a body.</summary>
        public Color Colour;
        /// <summary>The bottom of a body (the hair again for a head).</summary>
        public Color Colour2;
        /// <summary>A head's hair: 0 short, 1 long, 2 none.</summary>
        public int Style;
        /// <summary>Appearance ids by skin tone (light, medium, dark); 0 where the outfit has none.</summary>
        public ulong[] Appearances = new ulong[3];

        public ulong GetAppearance(AppearanceType type)
        {
            int i = (int)type;
            return i >= 0 && i < Appearances.Length ? Appearances[i] : 0UL;
        }
    }
}
