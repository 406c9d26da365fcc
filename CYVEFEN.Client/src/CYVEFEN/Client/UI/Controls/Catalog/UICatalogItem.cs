using System.Collections.Generic;
using CYVEFEN.Client.UI.Panels;
using CYVEFEN.Files.Formats.IFF.Chunks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CYVEFEN.Client.UI.Controls.Catalog
{
    /// <summary>
    /// The picture of a catalogue tile. An object's catalogue image (its BMP_ chunk of the catalogue strings' id) holds
    /// the picture in its left half.
    /// </summary>
    public class UICatalogItem
    {
        private static Dictionary<Texture2D, Texture2D> Halves = new Dictionary<Texture2D, Texture2D>();

        /// <summary>The left half of an object's catalogue image, or null when it has none.</summary>
        public static Texture2D Thumbnail(uint guid)
        {
            var obj = Content.Content.Get().WorldObjects.Get(guid);
            if (obj?.OBJ == null || obj.Resource == null) return null;
            var bmp = obj.Resource.Get<BMP>(obj.OBJ.CatalogStringsID);
            var raw = bmp?.GetTexture(GameFacade.GraphicsDevice);
            return raw == null ? null : LeftHalf(raw);
        }

        /// <summary>
        /// The picture of a catalogue image (its left half) with the flat background around it cut out, or null when
        /// there is no such background to cut.
        /// </summary>
        public static Texture2D PellenorCutOut(Texture2D tex)
        {
            if (tex == null || tex.IsDisposed) return null;
            var half = LeftHalf(tex);
            var cut = PellenorSkin.CutOut(half, (int)PellenorLive.F("grid.cut", 22f));
            return cut == half ? null : cut;
        }

        private static Texture2D LeftHalf(Texture2D tex)
        {
            Texture2D half;
            if (Halves.TryGetValue(tex, out half) && !half.IsDisposed) return half;
            int w = System.Math.Max(1, tex.Width / 2), h = tex.Height;
            var all = new Color[tex.Width * h];
            tex.GetData(all);
            var left = new Color[w * h];
            for (int y = 0; y < h; y++) System.Array.Copy(all, y * tex.Width, left, y * w, w);
            half = new Texture2D(tex.GraphicsDevice, w, h);
            half.SetData(left);
            Halves[tex] = half;
            return half;
        }
    }
}
