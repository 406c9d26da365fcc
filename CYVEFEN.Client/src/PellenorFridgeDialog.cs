using CYVEFEN.Client.UI.Controls;
using CYVEFEN.Client.UI.Framework;
using CYVEFEN.Common.Utils;
using CYVEFEN.Common.Rendering.Framework.Model;
using CYVEFEN.SimAntics;
using CYVEFEN.SimAntics.Engine;
using CYVEFEN.SimAntics.Model;
using CYVEFEN.SimAntics.NetPlay.Model.Commands;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CYVEFEN.Client.UI.Panels
{
    /// <summary>
    /// The screen that opens when a Sim restocks the fridge.
    ///
    /// Shows how much food is in the fridge and offers to fill it up with money, or with the
    /// vegetables and fish the player holds, paying only the shortfall in money.
    ///
    /// Raised through UIScreen.GlobalShowDialog, so it shows above whatever else is on screen.
    /// </summary>
    public class PellenorFridgeDialog : UIDialog
    {
        /// <summary>
        /// Null only in sample mode; every fridge read below goes through Max/Stock unless Sample
        /// is set.
        /// </summary>
        private VM Vm;
        private VMEntity Fridge;
        private bool Sample;                // no fridge: shows made-up numbers

        private UILabel StockLabel, Note;
        private UIButton GoMoney, GoVeg;
        private UIImage Bar, BarAdd;
        /// <summary>
        /// Last width each bar was drawn at; -1 forces the first SetBar call to build a texture.
        /// </summary>
        private int BarW = -1, BarAddW = -1;

        /// <summary>
        /// Each entry holds the image, the icon name and the colour name, so IconsFill can retry
        /// failed icons later.
        /// </summary>
        private List<Tuple<UIImage, string, string>> Icons = new List<Tuple<UIImage, string, string>>();
        private bool Missing;
        private int Tick;

        private const int W = 380;
        private const int BarX = 22;
        private const int BarFull = 336;

        // ------------------------------------------------------------------------------ bridge

        private static PellenorFridgeDialog Open;
        /// <summary>
        /// PellenorOpen is assigned but PellenorDone and PellenorRefused are added to, so this flag keeps a
        /// second Hook call from doubling those handlers.
        /// </summary>
        private static bool Hooked;
        private int[] Plan(bool useVeg, out int money)
        {
            // Index kind * 4 + star covers 7 kinds and 4 stars, so 28 slots.
            int need = Math.Max(0, Max - Stock);
            int[] v = new int[28];
            if (useVeg)
            {
                int left = need;           // food still to cover; best stars first, most-held kinds first
                for (int star = 3; star >= 0; star--)
                    foreach (int kind in Enumerable.Range(0, 7).OrderByDescending(k => Mine(k)))
                    {
                        // Integer division never takes more than the remaining need. With left 10,
                        // FoodOf 3 and 5 held, use is 3 and left becomes 1.
                        int use = Math.Min(left / FoodOf(kind), MineStar(kind, star));
                        v[kind * 4 + star] = use;
                        left -= use * FoodOf(kind);
                    }
            }
            int covered = 0;                                 // money only pays what the produce does not
            for (int i = 0; i < v.Length; i++) covered += v[i] * FoodOf(i / 4);
            // Capped by the wallet, so the money part can fall short of the full need.
            money = Math.Max(0, Math.Min(Budget, need - covered));
            return v;
        }

        /// <summary>Connects the fridge command's callbacks to this dialog. Safe to call more than once.</summary>
        public static void Hook()
        {
            if (Hooked) return; Hooked = true;
            // The dialog is built on the game thread at the next update. A failure becomes a toast
            // naming the exception type.
            VMNetPellenorFridgeCmd.PellenorOpen = (vm, obj) => GameThread.NextUpdate(x => { try { Show(vm, obj); } catch (Exception e) { PellenorUI.Toast("The restock window could not open: " + e.GetType().Name, true); } });
            // Resetting Tick makes the next Update refresh at once, because 0 % 20 == 0.
            VMNetPellenorFridgeCmd.PellenorDone += (vm, cmd) => { var d = Open; if (d != null) d.Tick = 0; };
            // The refusal code picks the localized key "fridge.note.<code>", and the English text
            // is the fallback.
            VMNetPellenorFridgeCmd.PellenorRefused += why => PellenorUI.Toast(PellenorLive.S("fridge.note." + why, why == 4 ? "The fridge is full" : why == 3 ? "Only those who live here restock the fridge" : why == 1 ? "Not enough of that" : why == 0 ? "Not enough money" : "That did not work"), true);
        }

        public static PellenorFridgeDialog Show(VM vm, VMEntity fridge)
        {
            // Only one restock dialog exists at a time, so an older one is removed first.
            if (Open != null) { try { UIScreen.RemoveDialog(Open); } catch (Exception) { } Open = null; }
            var d = new PellenorFridgeDialog(vm, fridge); Open = d;
            UIScreen.GlobalShowDialog(d, false);
            return d;
        }

        // ------------------------------------------------------------------------------ build

        private static TextStyle Style(string col, int size)
        {
            var st = TextStyle.DefaultLabel.Clone(); st.Size = size; st.Shadow = false;
            st.Color = PellenorSkin.Solid(PellenorUI.Col(col));
            return st;
        }

        private UILabel Label(float x, float y, float w, string text, string col = "text", int size = 10, bool centre = false)
        {
            var l = new UILabel { Caption = text, Position = new Vector2(x, y), Size = new Vector2(w, 20), CaptionStyle = Style(col, size), Alignment = (centre ? TextAlignment.Center : TextAlignment.Left) | TextAlignment.Middle };
            Add(l);
            return l;
        }

        /// <summary>A filled box. Keyed by size, fill and edge together, so a different box can
        /// never be drawn from someone else's cache even if the two happen to be the same size.</summary>
        private UIImage Box(float x, float y, int w, int h, float r, Vector4 fill, Vector4 edge, string key)
        {
            var img = new UIImage(PellenorSkin.MakeV(key + "/" + w + "/" + h + "/" + r + PellenorSkin.Key(fill) + PellenorSkin.Key(edge), w, h,
                buf => PellenorSkin.Box(buf, w, h, 0, 0, w, h, r, r, r, r, fill, edge), 1));
            img.SetSize(w, h); img.Position = new Vector2(x, y); Add(img);
            return img;
        }

        private UIImage Icon(float x, float y, string name, string colour)
        {
            var img = new UIImage(); img.Position = new Vector2(x, y); Add(img);
            Icons.Add(Tuple.Create(img, name, colour));
            return img;
        }

        /// <summary>Fills the icons in their colours, and is tried again later if any icon was not
        /// available yet.</summary>
        private void IconsFill()
        {
            Missing = false;
            foreach (var g in Icons)
            {
                var c = PellenorUI.Col(g.Item3);
                // Colour channels in 0..1 become an RRGGBB hex string, e.g. (1, .5, 0) gives
                // "FF7F00".
                string col = ((int)(c.X * 255)).ToString("X2") + ((int)(c.Y * 255)).ToString("X2") + ((int)(c.Z * 255)).ToString("X2");
                var t = PellenorUI.IconColour(g.Item2, 18, col);
                g.Item1.Texture = t;
                // A null texture marks the set as Missing, and Update retries every 60 ticks.
                if (t != null) g.Item1.SetSize(t.Width, t.Height); else Missing = true;
            }
        }

        /// <summary>How many the fridge can hold.</summary>
        private int Max { get { return Sample ? 500 : VMNetPellenorFridgeCmd.Max(Fridge); } }

        /// <summary>How many are in there.</summary>
        private int Stock { get { return Sample ? 120 : VMNetPellenorFridgeCmd.Stock(Fridge); } }

        /// <summary>The food value of a crop, as the fridge command counts it.</summary>
        private int Food { get { return VMNetPellenorFridgeCmd.CropFood; } }

        /// <summary>Food one unit of a kind is worth.</summary>
        private static int FoodOf(int kind) { return VMNetPellenorFridgeCmd.FoodOf(kind); }

        /// <summary>How many units in a spend are fish (or not fish), out of four numbers per kind.</summary>
        private static int Count(int[] plan, bool fish)
        {
            int n = 0;
            for (int i = 0; i < plan.Length; i++)
                if (VMNetPellenorStandCmd.IsFish(i / 4) == fish) n += plan[i];
            return n;
        }

        /// <summary>What the client can actually spend: the Sim's wallet.</summary>
        private int Budget
        {
            get
            {
                if (Sample) return 100000;
                // Clamped to int.MaxValue. Any failure reads as 0, which disables the money
                // button.
                try { return (int)Math.Min(int.MaxValue, Vm.GetAvatarByPersist(Vm.MyUID).TSOState.Budget.Value); }
                catch (Exception) { return 0; }
            }
        }

        /// <summary>How many of one quality star the client has in their inventory.</summary>
        private int MineStar(int kind, int star)
        {
            // Sample inventory: kind 0 has 5 at star 0, kind 2 has 7 at star 0 and 3 at star 2,
            // kind 4 has 4 at star 0, and every other slot is 0.
            if (Sample) return kind <= 3 ? new[] { 5, 0, 7, 0 }[kind] * (star == 0 ? 1 : 0) + (star == 2 && kind == 2 ? 3 : 0)
                : kind == 4 && star == 0 ? 4 : 0;
            // Only the first inventory entry whose GUID matches the crop is read.
            var it = Vm.MyInventory.FirstOrDefault(x => x.GUID == VMNetPellenorStandCmd.Crops[kind]);
            return it == null ? 0 : PellenorFarm.At(it.Attributes, star);
        }

        private int Mine(int kind) { int n = 0; for (int star = 0; star < 4; star++) n += MineStar(kind, star); return n; }

        private int VegHave { get { int n = 0; for (int k = 0; k < 7; k++) n += Mine(k); return n; } }

        // ------------------------------------------------------------------------------ ctor

        public PellenorFridgeDialog(VM vm, VMEntity fridge) : base(UIDialogStyle.Close, true)
        {
            Vm = vm; Fridge = fridge; Sample = fridge == null;
            Caption = PellenorLive.S("fridge.title", "Restock the Fridge");

            Icon(BarX, 42, "fridge", "accent");
            Label(48, 41, 160, PellenorLive.S("fridge.food", "Food in the fridge"));
            StockLabel = Label(238, 41, 120, "", "text", 10);
            StockLabel.Alignment = TextAlignment.Right | TextAlignment.Middle;

            Box(BarX, 68, BarFull, 12, 6, PellenorUI.Col("inset"), PellenorUI.Col("edge"), "fridgebarback");
            BarAdd = new UIImage(); BarAdd.Position = new Vector2(BarX, 68); Add(BarAdd);
            Bar = new UIImage(); Bar.Position = new Vector2(BarX, 68); Add(Bar);

            GoMoney = PellenorUI.WordButton("", BarFull, 34, "coin");
            GoMoney.Position = new Vector2(22, 96);
            GoMoney.OnButtonClick += b => { try { Send(false); } catch (Exception) { } };
            Add(GoMoney);

            GoVeg = PellenorUI.WordButton("", BarFull, 34, "carrot");
            GoVeg.Position = new Vector2(22, 138);
            GoVeg.OnButtonClick += b => { try { Send(true); } catch (Exception) { } };
            Add(GoVeg);

            Note = Label(22, 178, BarFull, "", "dim", 9, true);

            // The taller size makes room for the produce button and note. It is chosen once, from
            // what is held at opening.
            SetSize(W, VegHave > 0 ? 212 : 150);
            CloseButton.OnButtonClick += b => Close();
            IconsFill();
            Refresh();
        }

        private void Close()
        {
            // Open is cleared only if it still points here, so a dialog that was already replaced
            // leaves the newer one registered.
            if (Open == this) Open = null;
            try { UIScreen.RemoveDialog(this); } catch (Exception) { }
        }

        /// <summary>
        /// Thousands are separated with dots, e.g. 12345 gives "$12.345".
        /// </summary>
        private static string Mon(int n) { return "$" + n.ToString("#,0", System.Globalization.CultureInfo.InvariantCulture).Replace(",", "."); }

        // ------------------------------------------------------------------------------ send

        private void Send(bool useVeg)
        {
            // The plan is recomputed at click time, so it uses the current stock and wallet.
            int money; var plan = Plan(useVeg, out money);
            // Nothing is sent in sample mode or when both money and produce are zero.
            if (Sample || money + plan.Sum() <= 0) return;
            Vm.SendCommand(new VMNetPellenorFridgeCmd { ObjectID = Fridge.ObjectID, Money = money, Veg = plan });
            // The result comes back through PellenorDone or PellenorRefused, after the dialog has closed.
            Close();
        }

        // ------------------------------------------------------------------------------ refresh

        /// <summary>One bar, cached by width. Anything under eight pixels gets no texture at all.</summary>
        private void SetBar(UIImage img, ref int was, int w, Vector4 col, string key)
        {
            w = Math.Max(0, Math.Min(BarFull, w));
            // An unchanged width skips rebuilding the texture.
            if (w == was) return;
            was = w;
            if (w < 8) { img.Texture = null; return; }
            int ww = w;
            // The cache key holds the width and colour, so each distinct bar gets its own texture.
            img.Texture = PellenorSkin.MakeV(key + "/" + ww + PellenorSkin.Key(col), ww, 12,
                buf => PellenorSkin.Box(buf, ww, 12, 0, 0, ww, 12, 6, 6, 6, 6, col, col, 0), 1);
            img.SetSize(ww, 12);
        }

        private void Refresh()
        {
            // max is at least 1, so the bar width division never divides by zero.
            int max = Math.Max(1, Max), stock = Stock, need = Math.Max(0, max - stock), mine = VegHave;
            int money; var veg = Plan(false, out money);
            int dummy;
            // The money-only plan fills the first button. This plan, produce first, fills the
            // second, and its leftover money is shown as "+ $x".
            var vg = Plan(true, out dummy);
            int vgFood = vg.Sum();
            int vgVeg = Count(vg, false), vgFish = Count(vg, true);

            StockLabel.Caption = stock + " / " + max;
            SetBar(BarAdd, ref BarAddW, 0, PellenorUI.Col("accent", .4f), "fridgebaradd");
            // The long cast keeps stock * 336 from overflowing. Stock 120 of 500 gives 80 pixels.
            SetBar(Bar, ref BarW, (int)((long)stock * BarFull / max), PellenorUI.Col("accent"), "fridgebar");

            if (need <= 0)
            {
                GoMoney.Caption = PellenorLive.S("fridge.full", "The fridge is full");
                GoMoney.Disabled = true; GoVeg.Visible = false; Note.Caption = "";
                return;
            }

            GoMoney.Caption = money <= 0 ? PellenorLive.S("fridge.nomoney", "Not enough money") : string.Format(PellenorLive.S("fridge.go.money", "Fill up with money:  {0}"), Mon(money));
            GoMoney.Disabled = money <= 0;
            GoVeg.Visible = mine > 0;
            if (mine > 0)
            {
                var parts = new List<string>();
                if (vgVeg > 0) parts.Add(string.Format(PellenorLive.S("fridge.part.veg", "{0} vegetables"), vgVeg));
                if (vgFish > 0) parts.Add(string.Format(PellenorLive.S("fridge.part.fish", "{0} fish"), vgFish));
                if (dummy > 0) parts.Add(Mon(dummy));
                GoVeg.Caption = string.Format(PellenorLive.S("fridge.go.with", "Fill up with {0}"), string.Join(" + ", parts));
                GoVeg.Disabled = vgFood <= 0;
            }
            Note.Caption = mine > 0 ? PellenorLive.S("fridge.hint.save", "Vegetables and fish save you money.") : "";
        }

        public override void Update(UpdateState state)
        {
            base.Update(state);
            try
            {
                // Closes when the fridge is gone, or when its object ID now resolves to a
                // different entity.
                if (!Sample && (Fridge == null || Fridge.Dead || Vm.GetObjectById(Fridge.ObjectID) != Fridge)) { Close(); return; }
                // Refreshes every 20 updates.
                if (Tick++ % 20 == 0) Refresh();
                if (Tick % 60 == 0 && Missing) IconsFill();
            }
            catch (Exception) { }
        }
    }
}
