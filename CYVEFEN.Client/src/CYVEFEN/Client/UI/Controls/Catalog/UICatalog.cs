using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using CYVEFEN.Client.UI.Panels.LotControls;
using CYVEFEN.Content;
using CYVEFEN.Content.Interfaces;
using CYVEFEN.LotView;
using CYVEFEN.SimAntics.Model;
using Microsoft.Xna.Framework.Graphics;

namespace CYVEFEN.Client.UI.Controls.Catalog
{
    /// <summary>
    /// The buy and build catalogue: Catalog holds, per category (30 slots), the tiles the mode panels show. Buy: 12
    /// Seating, 13 Surfaces, 14 Decorative, 15 Electronics, 16 Appliances, 17 Skill, 18 Lighting, 19 Misc, 20 Pets;
    /// build: 0 Door, 1 Window, 2 Stair, 3 Plant, 4 Fireplace, 5 Water, 6 Terrain, 7 Wall, 8 Wallpaper, 9 Floor, 10 Roof.
    /// </summary>
    public class UICatalog
    {
        /// <summary>The roof styles the roof tool offers, in the content folder: style | name a line.</summary>
        public const string RoofFile = "roofs.txt";

        public static List<UICatalogElement>[] Catalog = new List<UICatalogElement>[30];

        /// <summary>
        /// A 64 by 64 thumbnail of an object as the lot view draws it (the renderer's stand-in): its plain box, seen from
        /// the world's camera, and its name under it; null without a graphics device.
        /// </summary>
        public static Texture2D PellenorRender(GameObject obj, World world)
        {
            var gd = GameFacade.GraphicsDevice;
            if (obj == null || gd == null) return null;
            const int size = 64;
            float tile = 36f, height = 0.35f;
            var was = gd.GetRenderTargets();
            using (var target = new RenderTarget2D(gd, size, size))
            using (var batch = new SpriteBatch(gd))
            using (var pixel = new Texture2D(gd, 1, 1))
            {
                pixel.SetData(new[] { Microsoft.Xna.Framework.Color.White });
                gd.SetRenderTarget(target);
                gd.Clear(Microsoft.Xna.Framework.Color.Transparent);
                batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp);
                var foot = new Microsoft.Xna.Framework.Rectangle((int)(size - tile) / 2 + 4, 14, (int)tile - 8, (int)tile - 8);
                var top = foot;
                top.Offset(-(int)System.Math.Round(LotView.WorldState.TiltX * height * tile), -(int)System.Math.Round(LotView.WorldState.TiltZ * height * tile));
                Rendering.PlainLotView.DrawThing(batch, pixel, foot, top, new Microsoft.Xna.Framework.Color(235, 235, 235), 1f);
                var font = Framework.TextStyle.Fonts.GetFont(11);
                var text = obj.OBJ?.ChunkLabel ?? "";
                var at = new Microsoft.Xna.Framework.Vector2(System.Math.Max(0, (size - font.MeasureString(text).X) / 2), foot.Bottom + 2);
                batch.Draw(pixel, new Microsoft.Xna.Framework.Rectangle((int)at.X - 2, (int)at.Y, (int)font.MeasureString(text).X + 4, (int)font.LineHeight + 1), new Microsoft.Xna.Framework.Color(0, 0, 0, 160));
                font.DrawText(batch, text, at, Microsoft.Xna.Framework.Color.White);
                batch.End();
                gd.SetRenderTargets(was);
                var data = new Microsoft.Xna.Framework.Color[size * size];
                target.GetData(data);
                var tex = new Texture2D(gd, size, size);
                tex.SetData(data);
                return tex;
            }
        }

        /// <summary>
        /// Fills Catalog from the content: the catalogue's objects in their categories (a planter box as the planter-row
        /// tool in Plant), a wall tool per wall style (the plant fences are the row tool's), a wall painter per wall
        /// pattern, a floor painter per floor pattern (water from 0xFFFE up), and the roof styles.
        /// </summary>
        public static void Init()
        {
            var content = Content.Content.Get();
            var cat = new List<UICatalogElement>[30];
            for (int i = 0; i < cat.Length; i++) cat[i] = new List<UICatalogElement>();
            for (sbyte c = 0; c < cat.Length; c++)
            {
                foreach (var item in content.WorldCatalog.GetItemsByCategory(c))
                {
                    if (!PellenorPlantFence.GUIDs.Contains(item.GUID))
                    {
                        cat[c].Add(new UICatalogElement { Item = item });
                        continue;
                    }
                    var row = new UISpecialCatalogElement { Control = typeof(UIPellenorRowPlacer), ResID = item.GUID };
                    row.Parameters.Add((int)(item.GUID & 0xFFFF));
                    row.Parameters.Add((int)(item.GUID >> 16));
                    cat[3].Add(new UICatalogElement { Item = item, Special = row });
                }
            }
            foreach (var style in content.WorldWalls.GetWallStyles())
            {
                if (PellenorPlantFence.IsPlant(style.ID)) continue;
                cat[7].Add(Tool(7, style.Name, (uint)Math.Max(0, style.Price), typeof(UIWallPlacer), style.ID, 0, style.ID));
            }
            if (content.WorldWallpapers != null)
            {
                foreach (var p in content.WorldWallpapers.GetPatterns())
                    cat[8].Add(Tool(8, p.Name, 0, typeof(UIWallPainter), p.ID, p.ID));
            }
            if (content.WorldFloors != null)
            {
                foreach (var p in content.WorldFloors.GetPatterns())
                {
                    int c = p.ID >= 0xFFFE ? 5 : 9;
                    cat[c].Add(Tool(c, p.Name, 0, typeof(UIFloorPainter), p.ID, p.ID));
                }
            }
            var roofs = content.BasePath == null ? null : Path.Combine(content.BasePath, RoofFile);
            if (roofs != null && File.Exists(roofs))
            {
                foreach (var line in File.ReadAllLines(roofs))
                {
                    var f = line.Split('#')[0].Split('|');
                    if (f.Length < 2 || f[0].Trim().Length == 0) continue;
                    int style = int.Parse(f[0].Trim(), CultureInfo.InvariantCulture);
                    cat[10].Add(Tool(10, f[1].Trim(), 0, null, (uint)style, style));
                }
            }
            Catalog = cat;
        }

        /// <summary>A tool's tile: its name and price, the tool to make and its parameters.</summary>
        private static UICatalogElement Tool(int category, string name, uint price, Type control, uint resID, params int[] parameters)
        {
            var special = new UISpecialCatalogElement { Control = control, ResID = resID };
            special.Parameters.AddRange(parameters);
            return new UICatalogElement
            {
                Item = new ObjectCatalogItem { Category = (sbyte)category, Name = name ?? "", Price = price },
                Special = special
            };
        }
    }
}
