/*
 * Shows a grid of painting buttons, one per entry in PellenorArt.Paintings and seven to a row, and
 * passes the chosen guid to the caller's callback after the dialog closes. Show keeps at most one
 * instance on screen through the static Open field, replacing any earlier one. The constructor
 * lays out each button with an empty image over it and a tooltip giving the name and paint cost.
 * The pictures arrive later: Update calls PicsFill every third tick, and PicsFill renders at most
 * three missing pictures per call through PicFor, which caches textures in a static map shared by
 * every instance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using CYVEFEN.Client;
using CYVEFEN.Client.UI.Controls;
using CYVEFEN.Client.UI.Framework;
using CYVEFEN.Common.Utils;
using CYVEFEN.Content;
using CYVEFEN.Content.Interfaces;
using CYVEFEN.Files.Formats.IFF.Chunks;
using CYVEFEN.SimAntics;
using CYVEFEN.SimAntics.Engine;
using CYVEFEN.SimAntics.NetPlay.Model.Commands;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
namespace CYVEFEN.Client.UI.Panels
{
    /// <summary>
    /// Lets the player choose a painting. Each button shows the painting, and its tooltip
    /// gives the painting's name and the cost of the paints.
    /// </summary>
    public class PellenorArtDialog : UIDialog
    {
        /// <summary>
        /// The one dialog currently on screen, or null. Show replaces it, and Close clears it only
        /// when it still points at the instance being closed.
        /// </summary>
        private static PellenorArtDialog Open;
        private static bool Hooked;

        /// <summary>
        /// Subscribes to the refusal event only on the first call, guarded by Hooked. Reason 1 gets
        /// its own default text and any other reason the generic one, and each reason can be
        /// overridden by its own string key.
        /// </summary>
        public static void Hook()
        {
            if (Hooked) return;
            Hooked = true;
            VMNetPellenorArtCmd.PellenorRefused += delegate(int why)
            {
                PellenorUI.Toast(PellenorLive.S("art.refused." + why, why == 1 ? "Not enough money for the paints" : "That did not work"), true);
            };
        }

        public static PellenorArtDialog Show(VM vm, Action<uint> picked)
        {
            // The earlier dialog is removed first so only one stays open; a failure to remove it
            // is ignored and the reference is dropped anyway.
            if (Open != null) { try { UIScreen.RemoveDialog(Open); } catch (Exception) { } Open = null; }
            var d = new PellenorArtDialog(vm, picked);
            Open = d;
            UIScreen.GlobalShowDialog(d, false);
            return d;
        }

        /// <summary>
        /// Uses a dot as the thousands separator, so 1234567 becomes "$1.234.567".
        /// </summary>
        private static string Money(int n)
        {
            return "$" + n.ToString("#,0", CultureInfo.InvariantCulture).Replace(",", ".");
        }

        /// <summary>The catalogue's own name for a guid.</summary>
        private static string NameOf(uint guid)
        {
            // Tries the object's catalogue string table first, then the world catalogue entry's
            // name; a missing name or any exception yields an empty string.
            try
            {
                var obj = Content.Content.Get().WorldObjects.Get(guid);
                var str = obj == null ? null : obj.Resource.Get<CTSS>(obj.OBJ.CatalogStringsID) as STR;
                string nm = (str == null) ? null : str.GetString(0);
                if (!string.IsNullOrEmpty(nm)) return nm;
                var item = Content.Content.Get().WorldCatalog.GetItemByGUID(guid);
                if (item.HasValue && !string.IsNullOrEmpty(item.Value.Name)) return item.Value.Name;
            }
            catch (Exception) { }
            return "";
        }

        private const int Cols = 7;
        private const int Tile = 64;
        private const int Gap = 6;
        private const int Left = 14;
        private const int Top = 44;

        private VM Vm;
        private Action<uint> Picked;

        /// <summary>
        /// Static, so a painting rendered for one dialog is reused by the next; entries whose
        /// texture has been disposed are rebuilt by PicFor.
        /// </summary>
        private static Dictionary<uint, Texture2D> Pics = new Dictionary<uint, Texture2D>();
        private UIImage[] Pic = new UIImage[PellenorArt.Paintings.Length];
        private int Tick;

        public PellenorArtDialog(VM vm, Action<uint> picked) : base(UIDialogStyle.Close, true)
        {
            Vm = vm;
            Picked = picked;
            Caption = PellenorLive.S("art.title", "Choose a painting");

            int n = PellenorArt.Paintings.Length;
            int rows = (n + Cols - 1) / Cols;

            // Uses literals equal to Left and Cols rather than the constants, so changing those
            // constants does not change the width: 28 + 448 + 36 = 512.
            int w = 14 * 2 + 7 * Tile + (7 - 1) * Gap;
            // Ten paintings give rows = 2 and h = 44 + 128 + 6 + 16 = 194.
            int h = Top + rows * Tile + (rows - 1) * Gap + 16;

            string tip = PellenorLive.S("art.tip", "{0}  -  paints {1}");
            for (int i = 0; i < n; i++)
            {
                uint guid = PellenorArt.Paintings[i];
                float x = Left + (i % Cols) * (Tile + Gap);
                float y = Top + (i / Cols) * (Tile + Gap);

                var b = PellenorUI.WordButton("", Tile, Tile);
                b.Position = new Vector2(x, y);
                b.Tooltip = string.Format(tip, NameOf(guid), Money(PellenorArt.Materials(vm, guid)));
                // guid is declared inside the loop, so each handler keeps its own painting. The
                // dialog closes before the callback runs, and an exception from the callback is
                // swallowed.
                b.OnButtonClick += delegate
                {
                    Close();
                    try { Picked?.Invoke(guid); } catch (Exception) { }
                };
                Add(b);

                // Starts without a texture; PicsFill later sets one and centres it in the tile.
                Pic[i] = new UIImage();
                Pic[i].Position = new Vector2(x, y);
                Add(Pic[i]);
            }

            SetSize(w, h);

            CloseButton.OnButtonClick += delegate(UIElement b) { Close(); };
        }

        private void Close()
        {
            if (Open == this) Open = null;
            try { UIScreen.RemoveDialog(this); } catch (Exception) { }
        }

        /// <summary>
        /// The picture of an art guid, rendered once and cached. Falls back to the object's
        /// own bitmap, cut out, when it cannot be rendered.
        /// </summary>
        private Texture2D PicFor(uint guid)
        {
            Texture2D t;
            // A cached entry counts only if it is non-null and not disposed.
            if (Pics.TryGetValue(guid, out t) && t != null && !t.IsDisposed) return t;
            t = null;
            try
            {
                var go = Content.Content.Get().WorldObjects.Get(guid);
                // Rendering needs both the object and PellenorStandDialog.World; without either,
                // it goes straight to the bitmap fallback.
                if (go != null && PellenorStandDialog.World != null) t = UI.Controls.Catalog.UICatalog.PellenorRender(go, PellenorStandDialog.World);
                if (t == null && go != null)
                {
                    var orig = go.Resource.Get<BMP>(go.OBJ.CatalogStringsID);
                    var tex = orig == null ? null : orig.GetTexture(GameFacade.GraphicsDevice);
                    var cut = (tex == null) ? null : UI.Controls.Catalog.UICatalogItem.PellenorCutOut(tex);
                    // The cut-out's pixels are copied into a fresh texture, and that copy is what
                    // gets cached.
                    if (cut != null) { var px = new Color[cut.Width * cut.Height]; cut.GetData(px); t = new Texture2D(GameFacade.GraphicsDevice, cut.Width, cut.Height); t.SetData(px); }
                }
                // Only successes are cached, so a guid that failed is tried again on a later call.
                if (t != null) Pics[guid] = t;
            }
            catch (Exception) { t = null; }
            return t;
        }
        private void PicsFill(int most)
        {
            // The budget counts attempts, not successes: a picture that fails still uses one slot
            // and stays empty, to be retried on a later call.
            for (int i = 0; i < Pic.Length && most > 0; i++)
            {
                if (Pic[i].Texture == null || Pic[i].Texture.IsDisposed)
                {
                    most--;
                    var t = PicFor(PellenorArt.Paintings[i]);
                    if (t == null) continue;
                    float s = 56f;
                    // Fits the picture into 56 pixels while keeping its aspect ratio. A 112x80
                    // texture gives sc = 0.5 and a size of 56x40, centred with offsets 4 and 12
                    // inside the 64-pixel tile.
                    float sc = Math.Min(s / t.Width, s / t.Height);
                    Pic[i].Texture = t;
                    Pic[i].SetSize(t.Width * sc, t.Height * sc);
                    int x = i % Cols, y = i / Cols;
                    Pic[i].Position = new Vector2(Left + x * (Tile + Gap) + (Tile - t.Width * sc) / 2f, Top + y * (Tile + Gap) + (Tile - t.Height * sc) / 2f);
                }
            }
        }
        public override void Update(CYVEFEN.Common.Rendering.Framework.Model.UpdateState state)
        {
            base.Update(state);
            // Runs PicsFill on ticks 0, 3, 6 and so on, so at most three pictures are rendered
            // every third update; errors are ignored so updating goes on.
            try { if (Tick++ % 3 == 0) PicsFill(3); } catch (Exception) { }
        }
    }
}
