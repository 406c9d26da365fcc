/*
 * Runs the produce-stand window, where a player buys seeds or crops from other sellers or manages
 * their own stall. Hook wires simulation callbacks to Show, which keeps at most one dialog in the
 * static Open. The constructor reads the stand's sellers and lays out either the Buy tab (Tab 0)
 * or the My stall tab (Tab 1) for vegetables or fish. It then fills icons, pictures and captions.
 * Clicks that change the layout set static state and schedule Rebuild, which calls Show again.
 * Update polls every 20 updates, rebuilds when the seller list or the player's role has changed,
 * and otherwise only refreshes captions.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CYVEFEN.Client.UI.Controls;
using CYVEFEN.Client.UI.Controls.Catalog;
using CYVEFEN.Client.UI.Framework;
using CYVEFEN.Common.Utils;
using CYVEFEN.SimAntics;
using CYVEFEN.SimAntics.Engine;
using CYVEFEN.SimAntics.Model;
using CYVEFEN.SimAntics.NetPlay.Model.Commands;
using CYVEFEN.LotView;
using CYVEFEN.Common.Rendering.Framework.Model;
using CYVEFEN.Files.Formats.IFF.Chunks;
using SimPrim = CYVEFEN.SimAntics.Primitives.VMPellenorGardenPocket;
using Color = Microsoft.Xna.Framework.Color;

namespace CYVEFEN.Client.UI.Panels;

/// <summary>
/// The produce stand: buy seeds, vegetables or fish from the sellers on the lot, or - for
/// residents - stock your own stall, take it back, sell your harvest to the game and set
/// your markup. Without a stand it shows sample sellers.
/// </summary>
public class PellenorStandDialog : UIDialog
{
    private VM Vm;
    /// <summary>The stand (<c>null</c> while previewing it).</summary>
    private VMEntity Stand;
    /// <summary>
    /// True exactly when Stand is null; many members then return fixed preview values instead of
    /// reading the VM.
    /// </summary>
    private bool Sample;

    /// <summary>
    /// These are only created on the tab that uses them and stay null otherwise, which is why
    /// Refresh null-checks SeedSub and ShareSeeds.
    /// </summary>
    private UILabel SeedSub, StockSub, MineSub;
    private UILabel ShareSeeds, ShareCrops;
    private UIButton SeedsLess, SeedsMore, CropsLess, CropsMore;
    /// <summary>
    /// Set by IconsFill when any icon texture came back null; Update then retries every 60 updates.
    /// </summary>
    private bool Missing;
    /// <summary>
    /// Snapshots taken at construction; Update compares them with the live IsOwner and IsHome and
    /// rebuilds when either differs.
    /// </summary>
    private bool Owner, Home;
    /// <summary>
    /// 1 in preview mode, which matches the preview seller with id 1 so that seller shows as "You";
    /// otherwise the local player's UID.
    /// </summary>
    private uint Me;
    private UIButton[] Rows;
    private UILabel SellerHead;
    private UILabel PriceLabel;
    private UIButton PriceLess, PriceMore;

    /// <summary>
    /// These statics outlive each dialog so a rebuild keeps the selection. The constructor resets
    /// Chosen and Fish only when ChosenStand differs from the stand being opened.
    /// </summary>
    private static uint Chosen;
    private static short ChosenStand;
    private static int Tab;
    private static bool Fish;
    private UILabel NoProLine;
    /// <summary>
    /// Update counter; PellenorDone sets it to 0, and because Update tests Tick++ % 20, the next
    /// update refreshes at once.
    /// </summary>
    private int Tick;
    /// <summary>
    /// The dialog currently shown. Deferred rebuild callbacks check Open == this, so a dialog that
    /// has already been replaced does nothing.
    /// </summary>
    private static PellenorStandDialog Open;
    /// <summary>
    /// Ensures the handlers are attached once, while World is still replaced on every Hook call.
    /// </summary>
    private static bool Hooked;
    public static World World;
    private const int ColW = 120;
    private const int Top = 40;

    /// <summary>
    /// Vegetable kinds are indices 0 to 3 and fish kinds 4 to 6 into the command's Crops and Kinds
    /// tables, so a column index i maps to kind FirstKind + i.
    /// </summary>
    private int FirstKind => Fish ? 4 : 0;
    private int Cols => Fish ? 3 : 4;

    /// <summary>
    /// Attaches the open, done and refused handlers once and routes the garden primitive's strings
    /// through PellenorLive.
    /// </summary>
    public static void Hook(World world)
    {
        World = world;
        if (Hooked) return;
        Hooked = true;
        // The primitive only asks for the window. Show runs on the next game update, and any
        // exception becomes a toast naming the exception type.
        SimPrim.PellenorOpenStand = (vm, obj) =>
        {
            GameThread.NextUpdate(x =>
            {
                try { Show(vm, obj); }
                catch (Exception e) { PellenorUI.Toast("The stand window could not open: " + e.GetType().Name, true); }
            });
        };
        // Any finished stand command makes the open window refresh on its next update.
        VMNetPellenorStandCmd.PellenorDone += (vm, cmd) =>
        {
            var open = Open;
            if (open == null) return;
            open.Tick = 0;
            // a sale to the game moves the market, so ask again
            if (cmd.Action == VMNetPellenorStandCmd.SellToGame && cmd.ActorUID == vm.MyUID) open.AskPrices();
        };
        // Maps the refusal code to default text. PellenorLive.S can override it per code under
        // "stand.note.<code>", and code 5 follows the current static Fish tab.
        VMNetPellenorStandCmd.PellenorRefused += (why) =>
        {
            string text;
            switch (why)
            {
                case 0: text = "Not enough money"; break;
                case 1: text = "Not enough of that"; break;
                case 3: text = "The game buys vegetables only at a stand on your own lot"; break;
                case 5: text = NoPro(Fish); break;
                default: text = "That did not work"; break;
            }
            PellenorUI.Toast(PellenorLive.S("stand.note." + why, text), true);
        };
        // Failures in the other dialogs' hooks are ignored so the rest of this method still runs.
        try { PellenorFridgeDialog.Hook(); } catch (Exception) { }
        try { PellenorArtDialog.Hook(); } catch (Exception) { }
        try { PellenorCraftDialog.Hook(); } catch (Exception) { }
        // Each string keeps its current value as the default when no live text is set.
        SimPrim.PellenorNeedVeg = PellenorLive.S("garden.needveg", SimPrim.PellenorNeedVeg);
        SimPrim.PellenorTitle = PellenorLive.S("garden.title", SimPrim.PellenorTitle);
        SimPrim.PellenorNone = PellenorLive.S("garden.none", SimPrim.PellenorNone);
        SimPrim.PellenorPlotLimit = PellenorLive.S("garden.plotlimit", SimPrim.PellenorPlotLimit);
    }

    private static string NoPro(bool fish)
    {
        return fish
            ? PellenorLive.S("stand.nopro.fish", "Only a Fisherman can sell fish.")
            : PellenorLive.S("stand.nopro.veg", "Only a Farmer can sell vegetables.");
    }

    /// <summary>
    /// Replaces any open stand dialog with a new one for this stand.
    /// </summary>
    public static PellenorStandDialog Show(VM vm, VMEntity stand)
    {
        Vector2? keep = null;
        if (Open != null)
        {
            // reopened on the same stand, the window stays where it was
            if (Open.Vm == vm && Open.Stand == (stand == null ? null : VMNetPellenorStandCmd.Lead(stand)))
                keep = Open.Position;
            try { UIScreen.RemoveDialog(Open); } catch (Exception) { }
            Open = null;
        }
        // Open is set before the dialog is shown so that callbacks running during or after showing
        // see the new dialog.
        var dialog = new PellenorStandDialog(vm, stand);
        Open = dialog;
        UIScreen.GlobalShowDialog(dialog, false);
        if (keep.HasValue) dialog.Position = keep.Value;
        return dialog;
    }

    /// <summary>
    /// Clones the default label style so the shared default is not changed; the colour comes from a
    /// palette name.
    /// </summary>
    private static TextStyle Style(string col, int size)
    {
        var style = TextStyle.DefaultLabel.Clone();
        style.Size = size;
        style.Shadow = false;
        style.Color = PellenorSkin.Solid(PellenorUI.Col(col, 1f));
        return style;
    }

    /// <summary>
    /// Creates a left- or centre-aligned, vertically centred label 20 pixels high and adds it to
    /// the dialog.
    /// </summary>
    private UILabel Label(float x, float y, float w, string text, string col = "text", int size = 10, bool centre = false)
    {
        var label = new UILabel
        {
            Caption = text,
            Position = new Vector2(x, y),
            Size = new Vector2(w, 20),
            CaptionStyle = Style(col, size),
            Alignment = (centre ? TextAlignment.Center : TextAlignment.Left) | TextAlignment.Middle
        };
        Add(label);
        return label;
    }

    /// <summary>
    /// Exceptions thrown by the click action are swallowed so one failing action does not escape
    /// the button handler.
    /// </summary>
    private UIButton Button(float x, float y, int w, string text, string icon, Action click)
    {
        var button = PellenorUI.WordButton(text, w, 24, icon);
        button.Position = new Vector2(x, y);
        button.OnButtonClick += (e) => { try { click(); } catch (Exception) { } };
        Add(button);
        return button;
    }

    /// <summary>
    /// Draws a rounded inset box. The texture key string includes width, height, radius and both
    /// colour keys, so wells that look the same share a key.
    /// </summary>
    private void Well(float x, float y, int w, int h, float r = 7f)
    {
        var fill = PellenorUI.Col("inset", 0.9f);
        var edge = PellenorUI.Col("edge", 1f);
        var img = new UIImage(PellenorSkin.MakeV("standwell/" + w + "/" + h + "/" + r + PellenorSkin.Key(fill) + PellenorSkin.Key(edge), w, h,
            buf => PellenorSkin.Box(buf, w, h, 0, 0, w, h, r, r, r, r, fill, edge, 1f), 1));
        img.SetSize(w, h);
        img.Position = new Vector2(x, y);
        Add(img);
    }

    /// <summary>
    /// The image starts without a texture; IconsFill assigns it once the icon can be produced.
    /// </summary>
    private void Icon(float x, float y, string name, string colour)
    {
        var img = new UIImage();
        img.Position = new Vector2(x, y);
        Add(img);
        Icons.Add(Tuple.Create(img, name, colour));
    }

    /// <summary>Icons load late; any that are still missing are tried again from <see cref="Update"/>.</summary>
    private void IconsFill()
    {
        Missing = false;
        foreach (var icon in Icons)
        {
            // Converts the 0..1 colour channels to an "RRGGBB" hex string by truncation, e.g. (1,
            // 0.5, 0) gives 255, 127, 0 and so "FF7F00".
            var c = PellenorUI.Col(icon.Item3, 1f);
            string hex = ((int)(c.X * 255)).ToString("X2") + ((int)(c.Y * 255)).ToString("X2") + ((int)(c.Z * 255)).ToString("X2");
            var tex = PellenorUI.IconColour(icon.Item2, 18, hex);
            icon.Item1.Texture = tex;
            if (tex != null) icon.Item1.SetSize(tex.Width, tex.Height);
            else Missing = true;
        }
    }

    /// <summary>
    /// Gives each column's picture a texture, first from a catalog render, then from the cut-out,
    /// then from the left half of the catalog bitmap. Images that already hold a live texture are
    /// skipped, so Update can call this repeatedly.
    /// </summary>
    private void PicsFill()
    {
        for (int i = 0; i < Cols; i++)
        {
            var pic = Pic[i];
            if (pic == null || (pic.Texture != null && !pic.Texture.IsDisposed)) continue;
            Texture2D tex = null;
            uint guid = VMNetPellenorStandCmd.Crops[FirstKind + i];
            bool render = PellenorLive.F("stand.pic.mode", 1f) > 0f;
            // The cache key is the GUID shifted left by one, with the low bit holding the render
            // mode. For example, GUID 5 gives key 11 when rendered and 10 when not, so the two
            // variants are cached separately.
            ulong key = ((ulong)guid << 1) | (render ? 1UL : 0UL);
            try
            {
                if (!Pics.TryGetValue(key, out tex) || tex == null || tex.IsDisposed)
                {
                    tex = null;
                    var obj = CYVEFEN.Content.Content.Get().WorldObjects.Get(guid);
                    if (obj != null && render && World != null) tex = UICatalog.PellenorRender(obj, World);
                    if (tex == null && obj != null)
                    {
                        var bmp = obj.Resource.Get<BMP>(obj.OBJ.CatalogStringsID);
                        var full = bmp?.GetTexture(GameFacade.GraphicsDevice);
                        var cut = full == null ? null : UICatalogItem.PellenorCutOut(full);
                        if (cut != null)
                        {
                            // an own copy of the cut-out
                            var data = new Color[cut.Width * cut.Height];
                            cut.GetData(data);
                            tex = new Texture2D(GameFacade.GraphicsDevice, cut.Width, cut.Height);
                            tex.SetData(data);
                        }
                        else if (full != null)
                        {
                            // the left half of the catalog picture
                            int w = full.Width / 2, h = full.Height;
                            var data = new Color[full.Width * h];
                            full.GetData(data);
                            var half = new Color[w * h];
                            // Copies row by row. Row y starts at y * full.Width in the source and
                            // at y * w in the target, so a 200-wide bitmap copies source 600..699
                            // into 300..399 for row 3.
                            for (int y = 0; y < h; y++) Array.Copy(data, y * full.Width, half, y * w, w);
                            tex = new Texture2D(GameFacade.GraphicsDevice, w, h);
                            tex.SetData(half);
                        }
                    }
                    if (tex != null) Pics[key] = tex;
                }
            }
            catch (Exception)
            {
                tex = null;
            }
            // A column with no texture yet keeps its empty image until a later call succeeds.
            if (tex == null) continue;
            float size = PellenorLive.F("stand.pic", 48f);
            // Fits the picture inside a size-by-size square while keeping its aspect ratio. With
            // size 48, a 96x64 texture scales by min(0.5, 0.75) = 0.5 to 48x32, and is centred at
            // x offset (120 - 48) / 2 = 36 and y offset (56 - 32) / 2 = 12.
            float scale = Math.Min(size / tex.Width, size / tex.Height);
            pic.Texture = tex;
            pic.SetSize(tex.Width * scale, tex.Height * scale);
            pic.Position = new Vector2(ColX(i) + (120f - tex.Width * scale) / 2f, Ty + (56f - tex.Height * scale) / 2f);
        }
    }

    /// <summary>
    /// Left edge of column i, 128 apart, leaving 8 pixels between 120-wide columns. For example,
    /// column 2 starts at 434, right of the 150-wide seller buttons at x 18.
    /// </summary>
    private static float ColX(int i)
    {
        return 178 + i * 128;
    }

    /// <summary>
    /// Sized for the four vegetable columns. Slots that a tab or the fish view does not build stay
    /// null.
    /// </summary>
    private UILabel[] SeedInfo = new UILabel[4];
    private UILabel[] StockInfo = new UILabel[4];
    private UILabel[] MineInfo = new UILabel[4];
    private UIButton[] Seed1 = new UIButton[4];
    private UIButton[] Seed5 = new UIButton[4];
    private UIButton[] CropA = new UIButton[4];
    private UIButton[] CropB = new UIButton[4];
    private UIButton[] Sell = new UIButton[4];
    private UIButton[] StarBtn = new UIButton[4];
    private UIImage[] Pic = new UIImage[4];
    /// <summary>
    /// Each entry holds the image, the icon name and the palette colour name.
    /// </summary>
    private List<Tuple<UIImage, string, string>> Icons = new List<Tuple<UIImage, string, string>>();
    /// <summary>What the seller list was built from; a change rebuilds the window.</summary>
    private string Shape = "";
    /// <summary>
    /// The sellers shown in the list, which never includes the local player.
    /// </summary>
    private List<VMNetPellenorStandCmd.SellerInfo> List = new List<VMNetPellenorStandCmd.SellerInfo>();
    /// <summary>
    /// Y of the picture row; the constructor sets it to 76, below the tab buttons.
    /// </summary>
    private int Ty = 40;

    public PellenorStandDialog(VM vm, VMEntity stand) : base(UIDialogStyle.Close, true)
    {
        Vm = vm;
        // Stores the stand's lead object, so commands and comparisons always use the same entity.
        Stand = stand == null ? null : VMNetPellenorStandCmd.Lead(stand);
        Sample = Stand == null;
        Owner = IsOwner;
        Home = IsHome;
        Me = Sample ? 1u : Vm.MyUID;
        var all = SellerList();
        // The full list (including the player) is still used for Shape, so a change in the
        // player's own stock also triggers a rebuild.
        List = all.Where(x => x.Id != Me).ToList();
        short on = Sample ? (short)-1 : Stand.ObjectID;
        // The preview uses -1 as its stand id. On a different stand, Tab defaults to Buy unless
        // the player lives here and no other seller has any stock, in which case it opens on My
        // stall.
        if (ChosenStand != on)
        {
            // another stand starts over
            ChosenStand = on;
            Chosen = 0; Fish = false;
            Tab = !Home || List.Any(x => x.Total > 0) ? 0 : 1;
            if (Sample) Tab = (int)PellenorLive.F("stand.sample.tab", 0);
        }
        if (!Home) Tab = 0; // only residents have a stall of their own
        // Keeps the chosen seller if still listed, otherwise picks the first with stock, then the
        // first at all, or 0 when the list is empty.
        if (!List.Any(x => x.Id == Chosen))
        {
            var who = List.FirstOrDefault(x => x.Total > 0) ?? List.FirstOrDefault();
            Chosen = who == null ? 0 : who.Id;
        }
        Shape = ShapeOf(all);

        Caption = PellenorLive.S("stand.title", "Vegetable Stand");
        // W is the dialog width; F is the height of a standard well row.
        int W = 700, F = 64;
        var tabs = new[] { PellenorLive.S("stand.tab.veg", "Vegetables"), PellenorLive.S("stand.tab.fish", "Fish") };
        for (int t = 0; t < 2; t++)
        {
            bool f = t == 1;
            var b = PellenorUI.WordButton(tabs[t], 100, 26, null);
            b.Position = new Vector2(14 + t * 104, 38);
            b.Selected = Fish == f;
            // A click only acts when the product actually changes. The rebuild waits for the next
            // update and is skipped if this dialog is no longer Open; the new dialog reads the
            // static Fish.
            b.OnButtonClick += (e) => { if (Fish != f) { Fish = f; GameThread.NextUpdate(x => { try { if (Open == this) Rebuild(); } catch { } }); } };
            Add(b);
        }
        Ty = 76;
        if (Home)
        {
            // what you buy, and your own stall
            var act = new[] { PellenorLive.S("stand.tab.buy", "Buy"), PellenorLive.S("stand.tab.mine", "My stall") };
            var icons = new[] { "basket", "building-store" };
            for (int i = 0; i < act.Length; i++)
            {
                int tt = i;
                var b = PellenorUI.WordButton(act[i], ColW, 26, icons[i]);
                // Centres the two 120-wide buttons around the middle: x = 226 and 354 for W = 700.
                b.Position = new Vector2(W / 2 - 124 + i * 128, 38);
                b.Selected = Tab == i;
                b.OnButtonClick += (e) => { if (Tab != tt) { Tab = tt; GameThread.NextUpdate(x => { try { if (Open == this) Rebuild(); } catch { } }); } };
                Add(b);
            }
        }

        // gy is the first well row, below the 56-pixel picture well and the name label at Ty + 60.
        // With Ty 76 this gives gy 162, and hy is 234 (162 + 64 + 8). On the fish Buy tab there is
        // no seed row, so the seller box moves up to gy.
        float gy = Ty + 86;
        float hy = Fish && Tab == 0 ? gy : gy + F + 8;

        // a picture and a name for each kind, one column each
        for (int c = 0; c < Cols; c++)
        {
            Well(ColX(c) + 32, Ty, 56, 56, 9);
            Pic[c] = new UIImage(); Add(Pic[c]);
            Label(ColX(c), Ty + 60, 120, PellenorLive.S("stand.kind." + (FirstKind + c), VMNetPellenorStandCmd.Kinds[FirstKind + c]), "text", 10, true);
        }

        float bottom;
        if (Tab == 0)
        {
            // Header of 30, 28 per seller row, 6 of padding, and at least F. For example, three
            // sellers give 120, and payY centres the 64-high buy controls at hy + 28.
            var box = Math.Max(F, 30 + List.Count * 28 + 6);
            Well(10, hy, W - 20, box);
            if (!Fish)
            {
                Well(10, gy, W - 20, F);
                Icon(22, gy + 12, "seedling", "accent");
                Label(50, gy + 11, 120, PellenorLive.S("stand.head.seeds", "Seeds"));
                SeedSub = Label(50, gy + 33, 120, "", "dim", 9);
            }
            Icon(22, hy + 8, "building-store", "accent");
            Label(50, hy + 7, 120, Fish ? PellenorLive.S("stand.head.fish", "Fish") : PellenorLive.S("stand.head.stock", "Vegetables"));
            for (int s = 0; s < List.Count; s++)
            {
                var who = List[s]; uint id = who.Id;
                var row = PellenorUI.WordButton(RowText(who), 150, 24, null);
                row.Position = new Vector2(18, hy + 32 + s * 28);
                // A selection that rests on a disabled row still stands until the player picks
                // another.
                row.Selected = id == Chosen;
                // a seller out of this product
                row.Disabled = who.TotalOf(Fish) <= 0;
                row.OnButtonClick += (e) =>
                {
                    if (Chosen == id) return;
                    Chosen = id;
                    GameThread.NextUpdate(x => { try { if (Open == this) Rebuild(); } catch { } });
                };
                // The tooltip price uses the first kind of the current product at star 0.
                row.Tooltip = string.Format(PellenorLive.S("stand.tip.seller", "{0} sells at {1} each"), NameOf(id), Money(who.Cost(Vm, FirstKind, 0)));
                Add(row);
            }
            float payY = hy + (box - F) / 2f;

            // 504 pixels spans all four column widths, 4 * 128 - 8.
            SellerHead = Label(ColX(0), hy + 4, 504, "", "dim", 9, true);
            for (int i = 0; i < Cols; i++)
            {
                // k is copied per iteration so each button's action keeps its own kind.
                int k = FirstKind + i;
                float cx = ColX(i);
                if (!Fish)
                {
                    SeedInfo[i] = Label(cx, gy + 6, 120, "", "text", 10, true);
                    Seed1[i] = Button(cx, gy + 32, 56, "+1", null, () => Send(VMNetPellenorStandCmd.BuySeeds, k, 1));
                    Seed5[i] = Button(cx + 64, gy + 32, 56, "+5", null, () => Send(VMNetPellenorStandCmd.BuySeeds, k, 5));
                }
                // Stock controls exist only when there are sellers; Refresh skips columns whose
                // StockInfo is null.
                if (List.Count > 0)
                {
                    StockInfo[i] = Label(cx, payY + 10, 88, "", "text", 10, true);
                    StarBtn[i] = Button(cx + 120 - 30, payY + 8, 30, "★", null, () => CycleStar(k));
                    CropA[i] = Button(cx, payY + 34, 56, "+1", null, () => Send(VMNetPellenorStandCmd.BuyCrops, k, 1, BuyStar[k]));
                    // The count is read at click time as the chosen seller's stock at the chosen
                    // star, capped at 5. A stock of 0 gives count 0, which Send drops.
                    CropB[i] = Button(cx + 64, payY + 34, 56, "+5", null, () => Send(VMNetPellenorStandCmd.BuyCrops, k, Math.Min(5, Stock(k, BuyStar[k])), BuyStar[k]));
                }
            }
            bottom = hy + box;
        }
        else
        {
            // Y of the markup row below the two F-high wells, e.g. 306 when hy is 234.
            float at = hy + F + 8;
            Well(10, gy, W - 20, F);
            Well(10, hy, W - 20, F);
            Well(10, at, W - 20, 44);
            Icon(22, gy + 12, "building-store", "accent");
            Label(50, gy + 11, 120, PellenorLive.S("stand.head.onstand", "On the stand"));
            StockSub = Label(50, gy + 33, 124, "", "dim", 9);
            Icon(22, hy + 12, "basket", "accent");
            Label(50, hy + 11, 120, Fish ? PellenorLive.S("stand.head.minefish", "Your catch") : PellenorLive.S("stand.head.mine", "Your harvest"));
            MineSub = Label(50, hy + 33, 124, "", "dim", 9);

            for (int i = 0; i < Cols; i++)
            {
                int k = FirstKind + i;
                float cx = ColX(i);
                // what is on the stand, with put and take
                StockInfo[i] = Label(cx, gy + 6, 120, "", "text", 10, true);
                // Put and Take send one command per star, using the player's carried count or
                // stall count for that star. Stars with a count of 0 send nothing, so carrying 5
                // plain and 2 at star 2 sends two commands.
                CropA[i] = Button(cx, gy + 32, 56, PellenorLive.S("stand.put", "Put"), null, () => SendAll(VMNetPellenorStandCmd.Stock, k, st => MineStar(VMNetPellenorStandCmd.Crops[k], st)));
                CropB[i] = Button(cx + 64, gy + 32, 56, PellenorLive.S("stand.take", "Take"), null, () => SendAll(VMNetPellenorStandCmd.Unstock, k, st => MyStock(k, st)));
                // what you carry, sold to the game
                MineInfo[i] = Label(cx, hy + 6, 120, "", "text", 10, true);
                // The caption is left empty here and filled with the payout in Refresh.
                Sell[i] = Button(cx, hy + 32, ColW, "", "coin", () => SendAll(VMNetPellenorStandCmd.SellToGame, k, st => MineStar(VMNetPellenorStandCmd.Crops[k], st)));
            }
            // Covers the Put and Sell row. Refresh shows it and hides Put and Sell whenever IsPro
            // is false.
            NoProLine = Label(ColX(0), hy + 32, Cols * 128 - 8, NoPro(Fish), "dim", 10, true);
            NoProLine.Visible = false;

            // the markup, on your own goods and - for the owner - on the seeds
            Icon(22, at + 13, "percentage", "accent");
            PriceLabel = Label(50, at + 12, 230, "");
            // The markup changes in steps of 10 percent; Shares clamps the result.
            PriceLess = Button(286, at + 10, 28, "", "minus", () => Shares(0, -10));
            PriceMore = Button(318, at + 10, 28, "", "plus", () => Shares(0, 10));
            PriceLess.Tooltip = PriceMore.Tooltip = PellenorLive.S("stand.tip.share.crops", "What you add to the price of your vegetables");
            // The seed markup controls exist only for the stand's owner on the vegetable view.
            if (Owner && !Fish)
            {
                ShareSeeds = Label(420, at + 12, 150, "");
                SeedsLess = Button(594, at + 10, 28, "", "minus", () => Shares(-10, 0));
                SeedsMore = Button(626, at + 10, 28, "", "plus", () => Shares(10, 0));
                SeedsLess.Tooltip = SeedsMore.Tooltip = PellenorLive.S("stand.tip.share.seeds", "What visitors pay you on top of the seed price");
            }
            bottom = at + 44;
        }

        // Adds a 14-pixel bottom margin below the last row.
        SetSize(W, (int)(bottom + 14));
        CloseButton.OnButtonClick += (b) => Close();
        IconsFill();
        PicsFill();
        Refresh();
        // The My stall tab asks the stand for its prices when it opens.
        if (Tab == 1) AskPrices();
    }

    /// <summary>
    /// Does nothing in the preview.
    /// </summary>
    private void AskPrices()
    {
        if (Sample || Stand == null) return;
        Vm.SendCommand(new VMNetPellenorStandCmd { ObjectID = Stand.ObjectID, Action = VMNetPellenorStandCmd.PriceQuery });
    }

    /// <summary>
    /// Clears Open only if it still points here, so a newer dialog stays registered.
    /// </summary>
    private void Close()
    {
        if (Open == this) Open = null;
        try { UIScreen.RemoveDialog(this); } catch (Exception) { }
    }

    /// <summary>
    /// Show removes this dialog and opens a new one built from the current static tab, product and
    /// seller.
    /// </summary>
    private void Rebuild()
    {
        Show(Vm, Stand);
    }

    /// <summary>
    /// In the preview this depends on a live setting that defaults to not being the owner.
    /// Otherwise the player must have a nonzero UID equal to the stand's owner.
    /// </summary>
    private bool IsOwner
    {
        get
        {
            if (Sample) return PellenorLive.F("stand.sample.owner", 0f) > 0f;
            return Vm.MyUID != 0 && VMNetPellenorStandCmd.OwnerOf(Stand) == Vm.MyUID;
        }
    }

    /// <summary>
    /// In the preview this defaults to being a resident; otherwise it asks whether the player lives
    /// on this lot.
    /// </summary>
    private bool IsHome
    {
        get
        {
            if (Sample) return PellenorLive.F("stand.sample.home", 1f) > 0f;
            return VMNetPellenorStandCmd.Lives(Vm, Vm.MyUID);
        }
    }

    /// <summary>
    /// Preview ids map to fixed names. Otherwise it tries the avatar's name, then the name table,
    /// and falls back to a generic label; lookup failures also fall back.
    /// </summary>
    private string NameOf(uint id)
    {
        if (id == Me) return PellenorLive.S("stand.you", "You");
        if (Sample)
        {
            switch (id)
            {
                case 2: return "Bibi";
                case 3: return "Marko";
                default: return "Ana";
            }
        }
        string name = null;
        try
        {
            name = Vm.GetAvatarByPersist(id)?.Name;
            if (string.IsNullOrEmpty(name)) name = Vm.TSOState.Names.GetNameForID(Vm, id);
        }
        catch (Exception) { }
        return string.IsNullOrEmpty(name) ? PellenorLive.S("stand.someone", "A roommate") : name;
    }

    /// <summary>
    /// Names longer than 13 characters become their first 12 plus "..", so a 15-character name
    /// shows as 14 characters.
    /// </summary>
    private string RowText(VMNetPellenorStandCmd.SellerInfo s)
    {
        string name = NameOf(s.Id);
        if (name.Length > 13) name = name.Substring(0, 12) + "..";
        return name + "   " + Money(s.Cost(Vm, FirstKind, 0));
    }

    /// <summary>The sellers on the stand, the residents always among them: those with stock
    /// first, cheapest first, at most eight.</summary>
    private List<VMNetPellenorStandCmd.SellerInfo> SellerList()
    {
        var list = new List<VMNetPellenorStandCmd.SellerInfo>();
        if (Sample)
        {
            list.Add(SampleSeller(2, 0, new[] { 12, 0, 8, 4 }));
            list.Add(SampleSeller(1, 50, new[] { 3, 5, 0, 0 }));
            list.Add(new VMNetPellenorStandCmd.SellerInfo { Id = 3 });
            if (!Home) list.RemoveAll(x => x.Id == 1);
        }
        else
        {
            // Residents are added with empty info if they have not stocked anything; other sellers
            // with no stock at all are removed.
            list = VMNetPellenorStandCmd.Sellers(Stand);
            var house = new List<uint>();
            try
            {
                if (Vm.TSOState.OwnerID != 0) house.Add(Vm.TSOState.OwnerID);
                foreach (var id in Vm.TSOState.Roommates.OrderBy(x => x))
                    if (!house.Contains(id)) house.Add(id);
            }
            catch (Exception) { }
            foreach (var id in house)
                if (!list.Any(x => x.Id == id)) list.Add(new VMNetPellenorStandCmd.SellerInfo { Id = id });
            list.RemoveAll(x => x.Total <= 0 && !house.Contains(x.Id));
        }
        // Groups sellers into those with stock of the current product, then the player without
        // such stock, then everyone else. Within a group it sorts by price, then by larger stock,
        // then by id, and keeps the first eight.
        return list
            .OrderBy(x => x.TotalOf(Fish) > 0 ? 0 : x.Id == Me ? 1 : 2)
            .ThenBy(x => x.Cost(Vm, FirstKind, 0))
            .ThenByDescending(x => x.TotalOf(Fish))
            .ThenBy(x => x.Id)
            .Take(8)
            .ToList();
    }

    /// <summary>
    /// Joins each seller's id, price, has-stock flag and name, then appends the role, tab, product
    /// and pro flags as text. Update rebuilds whenever this string changes.
    /// </summary>
    private string ShapeOf(List<VMNetPellenorStandCmd.SellerInfo> l)
    {
        return string.Join(",", l.Select(x => x.Id + ":" + x.Cost(Vm, FirstKind, 0) + ":" + (x.TotalOf(Fish) > 0 ? 1 : 0) + ":" + NameOf(x.Id)))
            + "|" + Owner + Home + Tab + Fish + IsPro;
    }

    /// <summary>
    /// Returns a fresh SellerInfo carrying the chosen id when the chosen seller is not listed, so
    /// callers never get null.
    /// </summary>
    private VMNetPellenorStandCmd.SellerInfo Sel
    {
        get
        {
            var sel = List.FirstOrDefault(x => x.Id == Chosen);
            if (sel == null)
            {
                sel = new VMNetPellenorStandCmd.SellerInfo();
                sel.Id = Chosen;
            }
            return sel;
        }
    }

    /// <summary>
    /// Always true in the preview or when farming is off. Otherwise it checks the Fisherman or
    /// Farmer role for the current product, and an exception counts as true.
    /// </summary>
    private bool IsPro
    {
        get
        {
            if (Sample) return true;
            try
            {
                var me = Vm.GetAvatarByPersist(Vm.MyUID);
                return !PellenorFarm.On(Vm) || (Fish ? PellenorFarm.IsFisherman(Vm, me) : PellenorFarm.IsFarmer(Vm, me));
            }
            catch (Exception)
            {
                return true;
            }
        }
    }

    /// <summary>
    /// Returns 7 in the preview, and 0 for an item that is missing or has no attributes.
    /// </summary>
    private int Mine(uint guid)
    {
        if (Sample) return 7;
        var item = Vm.MyInventory.FirstOrDefault(x => x.GUID == guid);
        if (item == null || item.Attributes == null || item.Attributes.Count == 0) return 0;
        // Items that are not crops, such as seeds, count from their first attribute, never below
        // zero. Crops go through PellenorFarm.Sum.
        if (Array.IndexOf(VMNetPellenorStandCmd.Crops, guid) < 0) return Math.Max(0, item.Attributes[0]);
        return PellenorFarm.Sum(item.Attributes);
    }

    /// <summary>
    /// Preview counts are 5 at star 0, 2 at star 2 and 0 elsewhere. Otherwise the count is read
    /// from the inventory item's attributes through PellenorFarm.At.
    /// </summary>
    private int MineStar(uint guid, int star)
    {
        if (Sample)
        {
            switch (star)
            {
                case 0: return 5;
                case 2: return 2;
                default: return 0;
            }
        }
        var item = Vm.MyInventory.FirstOrDefault(x => x.GUID == guid);
        return item == null ? 0 : PellenorFarm.At(item.Attributes, star);
    }

    /// <summary>
    /// Puts the given counts at star 0 for the four vegetable kinds. If kind 0 has more than 4,
    /// three move to star 2, so 12 becomes 9 plain and 3 at star 2. Recount runs after the star
    /// counts are set.
    /// </summary>
    private static VMNetPellenorStandCmd.SellerInfo SampleSeller(uint id, int share, int[] plain)
    {
        var seller = new VMNetPellenorStandCmd.SellerInfo { Id = id, Share = share };
        for (int k = 0; k < 4; k++) seller.Stars[k, 0] = plain[k];
        if (plain[0] > 4)
        {
            seller.Stars[0, 2] = 3;
            seller.Stars[0, 0] -= 3;
        }
        seller.Recount();
        return seller;
    }

    /// <summary>
    /// Reads the chosen seller's count for one kind and star.
    /// </summary>
    private int Stock(int kind, int star)
    {
        return Sel.Stars[kind, star];
    }

    /// <summary>
    /// In the preview this rebuilds the same id 1 seller that SellerList adds.
    /// </summary>
    private VMNetPellenorStandCmd.SellerInfo MineOnStand
    {
        get
        {
            if (Sample) return SampleSeller(1, 50, new[] { 3, 5, 0, 0 });
            return VMNetPellenorStandCmd.SellerOf(Stand, Me);
        }
    }

    private int MyStock(int kind, int star)
    {
        return MineOnStand.Stars[kind, star];
    }

    /// <summary>
    /// The plain count is shown bare and each star 1 to 3 that has a count shows its star text and
    /// count. For example, 4 plain and 2 at star 2 gives "4  &lt;star 2 text&gt; 2", and all zero
    /// gives an empty string.
    /// </summary>
    private static string StarLine(Func<int, int> at)
    {
        var parts = new List<string>();
        if (at(0) > 0) parts.Add(at(0).ToString());
        for (int st = 1; st < 4; st++)
            if (at(st) > 0) parts.Add(PellenorFarm.StarText(st) + " " + at(st));
        return string.Join("  ", parts);
    }

    /// <summary>
    /// True when any starred count (stars 1 to 3) is above zero; plain stock does not count.
    /// </summary>
    private bool HasStars(Func<int, int> at)
    {
        return at(1) + at(2) + at(3) > 0;
    }

    /// <summary>
    /// Moves to the next star with stock after the current one, wrapping at 4. For example, from
    /// star 1 with stock only at 0 and 3 it lands on 3. When only the current star has stock, step
    /// 4 returns to it, and with no stock it stays put.
    /// </summary>
    private void CycleStar(int kind)
    {
        var sel = Sel;
        for (int step = 1; step <= 4; step++)
        {
            int st = (BuyStar[kind] + step) % 4;
            if (sel.Stars[kind, st] > 0)
            {
                BuyStar[kind] = st;
                break;
            }
        }
        Refresh();
    }

    private void Send(int action, int kind, int count, int star = 0)
    {
        // The preview and counts below 1 send nothing.
        if (Sample || count < 1) return;
        // The star is clamped to 0–3 and the count capped at 500 per command. Only a buy from a
        // seller (BuyCrops) names the seller.
        Vm.SendCommand(new VMNetPellenorStandCmd
        {
            ObjectID = Stand.ObjectID,
            Action = (byte)action,
            Kind = (byte)kind,
            Star = (byte)Math.Max(0, Math.Min(3, star)),
            Count = Math.Min(500, count),
            Seller = action == VMNetPellenorStandCmd.BuyCrops ? Chosen : 0u
        });
    }

    /// <summary>
    /// Sends one command per star 0 to 3, with the count for each star taken from at.
    /// </summary>
    private void SendAll(int action, int kind, Func<int, int> at)
    {
        for (int st = 0; st < 4; st++) Send(action, kind, at(st), st);
    }

    /// <summary>
    /// Ignored in the preview and for non-residents. Both shares are computed from current values
    /// plus the deltas, clamped to 0..100 for seeds and 0..CropCap for crops, and sent together
    /// with Count holding the seed share and Value the crop share.
    /// </summary>
    private void Shares(int seeds, int crops)
    {
        if (Sample || !Home) return;
        int seedShare = Math.Max(0, Math.Min(100, VMNetPellenorStandCmd.SeedShare(Stand) + seeds));
        int cropShare = Math.Max(0, Math.Min(VMNetPellenorStandCmd.CropCap, VMNetPellenorStandCmd.SellerOf(Stand, Me).Share + crops));
        Vm.SendCommand(new VMNetPellenorStandCmd { ObjectID = Stand.ObjectID, Action = VMNetPellenorStandCmd.SetShares, Kind = 0, Count = seedShare, Value = cropShare });
    }

    /// <summary>
    /// Groups thousands with the invariant culture and then replaces commas with dots, so 1234567
    /// becomes "$1.234.567".
    /// </summary>
    private static string Money(int n)
    {
        return "$" + n.ToString("#,0", CultureInfo.InvariantCulture).Replace(",", ".");
    }

    /// <summary>
    /// Only updates captions, styles, tooltips and enabled states on controls the constructor
    /// created; it never adds controls.
    /// </summary>
    private void Refresh()
    {
        string each = PellenorLive.S("stand.each", "{0} each");
        string have = PellenorLive.S("stand.have", "you have {0}");
        string buy = PellenorLive.S("stand.tip.buy", "Buy {0} for {1}");
        if (Tab == 0)
        {
            int seedShare;
            // The preview uses a fixed seed cost of 7.
            int seedCost = Sample ? 7 : VMNetPellenorStandCmd.SeedCost(Stand, Owner, out seedShare);
            var sel = Sel;
            int cost = sel.Cost(Vm, FirstKind, 0);
            if (SeedSub != null) SeedSub.Caption = string.Format(each, Money(seedCost));
            SellerHead.Caption = List.Count == 0
                ? PellenorLive.S("stand.nobody", "Nobody else sells vegetables here yet")
                : string.Format(PellenorLive.S("stand.sel", "From {0}, {1} each"), NameOf(Chosen), Money(cost));
            for (int i = 0; i < Cols; i++)
            {
                int k = FirstKind + i;
                if (!Fish)
                {
                    int seeds = Mine(VMNetPellenorStandCmd.Seeds[k]);
                    SeedInfo[i].Caption = string.Format(have, seeds);
                    SeedInfo[i].CaptionStyle = Style(seeds <= 0 ? "dim" : "text", 10);
                    Seed1[i].Tooltip = string.Format(buy, 1, Money(seedCost));
                    Seed5[i].Tooltip = string.Format(buy, 5, Money(seedCost * 5));
                }
                if (StockInfo[i] == null) continue;
                // the chosen star ran out: take the first one there is
                if (sel.Stars[k, BuyStar[k]] <= 0 && sel.Stock[k] > 0)
                {
                    for (int st = 0; st < 4; st++)
                    {
                        if (sel.Stars[k, st] > 0)
                        {
                            BuyStar[k] = st;
                            break;
                        }
                    }
                }
                int star = BuyStar[k];
                int count = sel.Stars[k, star];
                int price = sel.Cost(Vm, k, star);
                bool none = sel.Stock[k] <= 0;
                // Plain stock shows just the count, and starred stock shows the star text before
                // the count.
                StockInfo[i].Caption = none ? PellenorLive.S("stand.none", "none") : PellenorFarm.StarText(star) + (star > 0 ? " " : "") + count;
                StockInfo[i].CaptionStyle = Style(none ? "dim" : "text", 10);
                StarBtn[i].Disabled = none;
                StarBtn[i].Visible = !none;
                StarBtn[i].Tooltip = none ? null : string.Format(PellenorLive.S("stand.tip.star", "Picks the star of the vegetable to buy. All: {0}"), StarLine(st => sel.Stars[k, st]));
                CropA[i].Disabled = count <= 0;
                CropB[i].Disabled = count <= 0;
                CropA[i].Tooltip = string.Format(buy, 1, Money(price));
                // The tooltip count matches what the +5 button would buy, with a minimum of 1:
                // stock 0 gives 1 (the button is disabled then), stock 3 gives 3 and stock 9 gives
                // 5.
                int five = Math.Min(5, Math.Max(1, count));
                CropB[i].Tooltip = string.Format(buy, five, Money(price * five));
            }
            return;
        }

        // The rest of this method fills the My stall tab from the player's own seller entry on the
        // stand.
        var me = MineOnStand;
        StockSub.Caption = string.Format(PellenorLive.S("stand.mine.each", "sells for {0} each"), Money(me.Cost(Vm, FirstKind, 0)));
        MineSub.Caption = Sample
            ? string.Format(PellenorLive.S("stand.game", "the game pays {0}"), Money(VMNetPellenorStandCmd.CropFloorOf(FirstKind)))
            : PellenorLive.S("stand.game.market", "the game's price today");
        bool pro = IsPro;
        if (NoProLine != null) NoProLine.Visible = !pro;
        for (int i = 0; i < Cols; i++)
        {
            int k = FirstKind + i;
            int floor = VMNetPellenorStandCmd.CropFloorOf(k);
            uint guid = VMNetPellenorStandCmd.Crops[k];
            int mine = Mine(guid);
            int onStand = me.Stock[k];
            bool standStars = HasStars(st => me.Stars[k, st]);
            StockInfo[i].Caption = onStand <= 0 ? PellenorLive.S("stand.none", "none") : standStars ? StarLine(st => me.Stars[k, st]) : onStand.ToString();
            StockInfo[i].CaptionStyle = Style(onStand <= 0 ? "dim" : "text", standStars ? 9 : 10);
            CropA[i].Disabled = mine <= 0;
            CropB[i].Disabled = onStand <= 0;
            CropA[i].Tooltip = string.Format(PellenorLive.S("stand.tip.put", "Put your {0} on the stand"), mine);
            CropB[i].Tooltip = string.Format(PellenorLive.S("stand.tip.take", "Take all {0} back"), onStand);
            bool mineStars = HasStars(st => MineStar(guid, st));
            MineInfo[i].Caption = mineStars ? StarLine(st => MineStar(guid, st)) : string.Format(have, mine);
            MineInfo[i].CaptionStyle = Style(mine <= 0 ? "dim" : "text", mineStars ? 9 : 10);
            // The preview pays the floor price; otherwise the stand's unit price for the kind is
            // multiplied by the carried count.
            int pay = Sample ? mine * floor : VMNetPellenorStandCmd.UnitPrice(k) * mine;
            Sell[i].Caption = string.Format(PellenorLive.S("stand.sell", "Sell {0}"), Money(pay));
            Sell[i].Disabled = mine <= 0 || pay <= 0;
            Sell[i].Tooltip = string.Format(PellenorLive.S("stand.tip.sell", "Sell all {0} to the game"), mine)
                + (Sample ? "" : "  " + string.Format(PellenorLive.S("stand.tip.market", "Today {0} each; the price falls the more the city sells."), Money(VMNetPellenorStandCmd.UnitPrice(k))));
            // Players without the required role cannot put or sell; NoProLine takes the place of
            // these buttons.
            CropA[i].Visible = pro;
            Sell[i].Visible = pro;
        }
        PriceLabel.Caption = string.Format(PellenorLive.S("stand.share.mine", "Your price  +{0} %  ({1} each)"), me.Share, Money(me.Cost(Vm, FirstKind, 0)));
        // Each button is disabled at the end of the range that Shares clamps to.
        PriceLess.Disabled = me.Share <= 0;
        PriceMore.Disabled = me.Share >= VMNetPellenorStandCmd.CropCap;
        if (Owner && ShareSeeds != null)
        {
            int seedShare = Sample ? 20 : VMNetPellenorStandCmd.SeedShare(Stand);
            ShareSeeds.Caption = string.Format(PellenorLive.S("stand.share.seeds", "Seeds  +{0} %"), seedShare);
            SeedsLess.Disabled = seedShare <= 0;
            SeedsMore.Disabled = seedShare >= 100;
        }
    }

    /// <summary>
    /// Closes when the stand is gone and otherwise polls the sellers and keeps icons and pictures
    /// loading.
    /// </summary>
    public override void Update(UpdateState state)
    {
        base.Update(state);
        try
        {
            // the stand is gone
            if (!Sample && (Stand == null || Stand.Dead || Vm.GetObjectById(Stand.ObjectID) != Stand))
            {
                Close();
                return;
            }
            // Post-increment makes Tick 0 (after PellenorDone or at creation) refresh at once,
            // then every 20 updates.
            if (Tick++ % 20 == 0)
            {
                var all = SellerList();
                // A changed role or seller shape needs a different layout, so the whole dialog is
                // rebuilt instead of refreshed.
                if (IsOwner != Owner || IsHome != Home || ShapeOf(all) != Shape)
                {
                    Rebuild();
                    return;
                }
                List = all.Where(x => x.Id != Me).ToList();
                Refresh();
            }
            // Every 60 updates it retries icons that failed and pictures that are still missing.
            if (Tick % 60 == 0)
            {
                if (Missing) IconsFill();
                PicsFill();
            }
        }
        catch (Exception) { }
    }

    /// <summary>The star picked to buy, per kind.</summary>
    private static int[] BuyStar = new int[7];
    /// <summary>
    /// Shared across all stand dialogs, keyed by GUID and render mode as built in PicsFill.
    /// </summary>
    private static Dictionary<ulong, Texture2D> Pics = new Dictionary<ulong, Texture2D>();
}
