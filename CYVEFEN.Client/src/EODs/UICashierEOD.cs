using System;
using System.Collections.Generic;
using CYVEFEN.Client.UI.Controls;
using CYVEFEN.Client.UI.Framework;
using CYVEFEN.Client.UI.Model;
using CYVEFEN.Common.Rendering.Framework.Model;
using CYVEFEN.Common.Utils;
using CYVEFEN.Content;
using CYVEFEN.Content.Framework;
using CYVEFEN.Content.Model;
using CYVEFEN.HIT;
using CYVEFEN.SimAntics;
using CYVEFEN.SimAntics.Engine;
using CYVEFEN.SimAntics.NetPlay.Model.Commands;
using CYVEFEN.Vitaboy;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CYVEFEN.Client.UI.Panels.EODs
{
    /// <summary>
    /// Hire a cashier (object: worker laptop), or a maid, gardener or chef at
    /// their post: choose head and outfit, male or female, a skin, and a name
    /// drawn from the registry.
    /// </summary>
    public class UICashierEOD : UIEOD
    {
        public const uint PluginID = 118798892;

        /// <summary>The dialog's laptop, set before it opens.</summary>
        public static VMEntity Laptop;

        private VM Vm;
        /// <summary>The laptop this dialog edits.</summary>
        private VMEntity Lap;
        /// <summary>Maid / gardener posts and the stove's chef: the same board, its own words.</summary>
        private bool IsMaid, IsGardener, IsChef;

        /// <summary>The drawn name's place in the registry: a tick of the dice moves it on.</summary>
        private int NameIdx;

        private UIButton Dice;
        private PellenorStaff.Look Look;
        private bool HeadsTab = true;

        private UIButton Accept, Remove, Prev, Next, Man, Woman;
        private UIButton HeadTab, WearTab;
        private UILabel NameLabel;
        private UIImage SelBox;
        private int LookSeen = -1;

        // the grid: 8 head tiles or 5 tall outfit tiles in the same place,
        // and one swatch per skin
        private UIButton[] Tiles = new UIButton[8], WTiles = new UIButton[5], Skins = new UIButton[3];
        /// <summary>Head grid: columns, rows, cell pitch and tile size.</summary>
        private const int Cols = 4, Rows = 2, Cell = 58, Tile = 54;
        /// <summary>Outfit tiles: count, pitch, width and height.</summary>
        private const int WCols = 5, WCell = 46, WTileW = 44, WTileH = 112;
        /// <summary>The wells' top and height.</summary>
        private const int WellY = 6, WellH = 157;
        /// <summary>The left and middle wells.</summary>
        private const int LeftX = 18, LeftW = 84, MidX = 110, MidW = 384;
        /// <summary>The back arrow, the grid's origin, the button column and the preview.</summary>
        private const int PrevX = 202, GridX = 226, GridY = 14, RightX = 502, ViewX = 118, ViewW = 76;
        private int Page;
        private UISlider Slider;
        private bool SliderSync;

        /// <summary>The picked head and body.</summary>
        private ulong HeadId { get { return PellenorStaff.Heads(Look.Female)[Look.Head]; } }
        private ulong BodyId { get { return PellenorStaff.Bodies(Look.Female)[Look.Body]; } }

        /// <summary>One colour per skin on its button.</summary>
        private static readonly Color[] SkinCol = new Color[]
        {
            new Color(236, 196, 160),
            new Color(190, 136, 96),
            new Color(112, 74, 50),
        };

        // outfit thumbnails by outfit + skin: loaded and cut out
        // once, then every page change is a lookup
        private static Dictionary<string, Texture2D> Thumbs = new Dictionary<string, Texture2D>();

        /// <summary>The tab now open: heads or bodies.</summary>
        private ulong[] List { get { return HeadsTab ? PellenorStaff.Heads(Look.Female) : PellenorStaff.Bodies(Look.Female); } }
        private int Picked { get { return HeadsTab ? Look.Head : Look.Body; } }
        private int PerPage { get { return HeadsTab ? 8 : 5; } }
        private UIButton[] Cur { get { return HeadsTab ? Tiles : WTiles; } }
        /// <summary>
        /// Ceiling division, never below one page. With 13 heads at 8 per page, (13+7)/8 = 2. An
        /// empty list still gives 1.
        /// </summary>
        private int Pages { get { return Math.Max(1, (List.Length + PerPage - 1) / PerPage); } }

        private static TextStyle Style(string col, int size)
        {
            var s = TextStyle.DefaultLabel.Clone();
            s.Size = size; s.Shadow = false;
            s.Color = PellenorSkin.Solid(PellenorUI.Col(col));
            return s;
        }

        /// <summary>A flat-filled, edged box: a rounded corner is a texture, so
        /// one per size and colours, cached on the key.</summary>
        private UIImage Box(float x, float y, int w, int h, float r, Vector4 fill, Vector4 edge, string key)
        {
            // The key holds size, radius and both colours, so differently sized or tinted boxes
            // never share a texture.
            var img = new UIImage(PellenorSkin.MakeV(key + "/" + w + "/" + h + "/" + r + PellenorSkin.Key(fill) + PellenorSkin.Key(edge), w, h, buf =>
                PellenorSkin.Box(buf, w, h, 0, 0, w, h, r, r, r, r, fill, edge)));
            img.SetSize(w, h);
            img.Position = new Vector2(x, y);
            Add(img);
            return img;
        }

        private UIButton Btn(UIButton b, float x, float y, string tip, Action click)
        {
            b.Position = new Vector2(x, y); b.Tooltip = tip;
            // An exception in any click handler is swallowed, so one failing action leaves the
            // dialog open.
            b.OnButtonClick += delegate { try { click(); } catch (Exception) { } };
            Add(b);
            return b;
        }

        public UICashierEOD(UIEODController controller) : base(controller)
        {
            var lot = controller.Lot;
            Vm = (lot != null) ? lot.vm : null;
            Lap = Laptop;
            IsMaid = PellenorMaid.IsHelperPost(Lap);
            IsChef = IsMaid && PellenorChef.IsStove(Lap);
            // A gardener is a helper post that is neither a stove nor a bin.
            IsGardener = IsMaid && !IsChef && !PellenorMaid.IsBin(Lap);
            Look = (Lap != null && PellenorStaff.HasLook(Lap)) ? PellenorStaff.Read(Lap) : new PellenorStaff.Look { Female = false, Skin = 0, Head = 0, Body = 0 };
            // A stored look that fails validation falls back to the all-zero default, male with
            // the first skin, head and body.
            if (!PellenorStaff.Valid(Look)) Look = default(PellenorStaff.Look);

            // left: gender, skin and tab buttons; middle: the preview and the tiles
            var well = PellenorUI.Col("inset", 0.55f);
            var clear = new Vector4(0, 0, 0, 0);
            Box(LeftX, WellY, LeftW, WellH, 8, well, clear, "cashwell1");
            Man = Btn(new UIButton(PellenorUI.FlatButton(32, 26, 6, "gender-male", 18)), LeftX + 8, 14, PellenorLive.S("cashier.man", "Man"), delegate { SetGender(false); });
            Woman = Btn(new UIButton(PellenorUI.FlatButton(32, 26, 6, "gender-female", 18)), LeftX + 44, 14, PellenorLive.S("cashier.woman", "Woman"), delegate { SetGender(true); });
            for (int i = 0; i < 3; i++)
            {
                int k = i;
                Skins[i] = Btn(new UIButton(PellenorUI.FlatButton(22, 26, 6, null, 0)), 26 + i * 25, 45, PellenorStaff.SkinNames[i], delegate { Look.Skin = k; Refresh(); });
            }
            // The tab opens on the page holding its pick. Body 7 at 5 per page opens page 1.
            HeadTab = Btn(new UIButton(PellenorUI.FlatButton(32, 26, 6, "user", 18)), 26, 76, PellenorLive.S("cashier.head", "Heads"), delegate { HeadsTab = true; Page = Picked / PerPage; Refresh(); });
            WearTab = Btn(new UIButton(PellenorUI.FlatButton(32, 26, 6, "shirt", 18)), 62, 76, PellenorLive.S("cashier.wear", "Outfits"), delegate { HeadsTab = false; Page = Picked / PerPage; Refresh(); });

            Box(MidX, WellY, MidW, WellH, 8, well, clear, "cashwell2");

            // the name under the preview, with a dice to draw another
            NameLabel = new UILabel { Position = new Vector2(ViewX, 139), Size = new Vector2(ViewW, 18), CaptionStyle = Style("text", 9), Alignment = TextAlignment.Center | TextAlignment.Middle };
            Add(NameLabel);
            Dice = Btn(new UIButton(PellenorUI.FlatButton(20, 18, 5, "dice-5", 12)), 170, 139, PellenorLive.S("cashier.dice", "Another name"), Reroll);
            // A stored name index that is negative or fails to read leaves -1. The next line then
            // draws a random name from the pool.
            try { NameIdx = (Lap != null && PellenorStaff.HasLook(Lap)) ? PellenorStaff.NameIndex(Lap, Look) : -1; }
            catch (Exception) { NameIdx = -1; }
            if (NameIdx < 0) NameIdx = new Random().Next(PellenorStaff.Names(Look.Female).Length);

            // the arrows turn a page
            Prev = Btn(new UIButton(PellenorUI.FlatButton(20, 112, 6, "chevron-left", 18)), PrevX, 14, null, delegate { Turn(-1); });
            Next = Btn(new UIButton(PellenorUI.FlatButton(20, 112, 6, "chevron-right", 18)), RightX - 44, 14, null, delegate { Turn(1); });
            SelBox = Box(0, 0, 60, 60, 9, PellenorUI.Col("accent", 0.35f), PellenorUI.Col("accent"), "cashsel");
            for (int i = 0; i < Tiles.Length; i++)
            {
                int k = i;
                Tiles[i] = Btn(new UIButton(PellenorUI.TileButton(Tile, Tile)), GridX + i % Cols * Cell, GridY + i / Cols * Cell, null, delegate { Pick(k); });
            }
            for (int i = 0; i < WTiles.Length; i++)
            {
                int k = i;
                WTiles[i] = Btn(new UIButton(PellenorUI.TileButton(WTileW, WTileH)), GridX + i * WCell, 14, null, delegate { Pick(k); });
            }
            // one slider does both tabs: the whole chooser is a book
            // of pages, the arrows turn a page the same way
            Slider = new UISlider(); Slider.Orientation = 0;
            Slider.Texture = PellenorSkin.SliderH(14, 4f, PellenorUI.Col("text", 0.18f), PellenorUI.Col("text"), PellenorUI.Col("accent"));
            {
                // The rail is 4*58-4 = 228 wide and the slider 200, centred 14 px in at x 240.
                float rail = Cols * Cell - 4, grab = Math.Min(200, rail);
                Slider.SetSize(grab, 14);
                Slider.Position = new Vector2(GridX + (rail - grab) / 2, 141);
            }
            Slider.MinValue = 0; Slider.MaxValue = Math.Max(0, Pages - 1);
            // The slider value is turned into a page delta, so a drag and an arrow both go through
            // Turn and its clamp.
            Slider.OnChange += delegate { if (!SliderSync) Turn((int)Slider.Value - Page); };
            Add(Slider);
            Accept = Btn(PellenorUI.WordButton(PellenorLive.S("cashier.accept", "Accept"), 88, 28, "check"),
                RightX, 14, IsChef ? PellenorLive.S("chef.accept.tip", "This chef cooks for the lot at this stove from now on") : IsGardener ? PellenorLive.S("gardener.accept.tip", "This gardener looks after the lot's plants from this flower from now on") : IsMaid ? PellenorLive.S("maid.accept.tip", "This maid keeps the lot clean from this bin from now on") : PellenorLive.S("cashier.accept.tip", "This cashier works at this laptop from now on"), Send);
            Remove = Btn(PellenorUI.WordButton(PellenorLive.S("cashier.remove", "Remove"), 88, 28, "trash"),
                RightX, 50, IsChef ? PellenorLive.S("chef.remove.tip", "No chef at this stove any more") : IsGardener ? PellenorLive.S("gardener.remove.tip", "No gardener at this flower any more") : IsMaid ? PellenorLive.S("maid.remove.tip", "No maid at this bin any more") : PellenorLive.S("cashier.remove.tip", "Free this laptop: no cashier, everyone can use it"), Free);

            Page = Picked / PerPage;
            controller.EODTime = "";
            controller.EODMessage = "";
            controller.ShowEODMode(new EODLiveModeOpt
            {
                Height = EODHeight.Tall, Length = EODLength.Full,
                Tips = EODTextTips.None, Timer = EODTimer.None, Buttons = EODButtons.None,
                Expandable = false, Expanded = false,
            });
            Refresh();
        }

        private void Reroll()
        {
            // Draws from one fewer than the pool and steps over the current name, so every other
            // name is equally likely and the same one never comes up twice. With a pool of 5 and
            // NameIdx 2, the roll is 0..3, and 2 or 3 become 3 or 4. An empty pool makes Next(-1)
            // throw, and the button wrapper swallows it.
            int pool = PellenorStaff.Names(Look.Female).Length, roll = new Random().Next(pool - 1);
            if (roll >= NameIdx % pool) roll++;            // and never the same one twice
            NameIdx = roll;
            try { HITVM.Get().PlaySoundEvent(UISounds.Click); } catch (Exception) { }
            Refresh();
        }

        private void SetGender(bool female)
        {
            if (Look.Female == female) return;
            Look.Female = female;
            // Heads and bodies are separate lists per sex, so indices are reset to 0 to stay in
            // range, and the page goes back to the first.
            Look.Head = 0; Look.Body = 0;      // a body of one name missing from the other sex is no body
            Page = 0;
            Refresh();
        }

        /// <summary>Turns the page of the tab that's open.</summary>
        private void Turn(int by)
        {
            // Clamped to 0..Pages-1. A turn past either end changes nothing and skips the repaint.
            int to = Math.Max(0, Math.Min(Pages - 1, Page + by));
            if (to == Page) return;
            Page = to;
            Refresh();
        }

        private void Pick(int tile)
        {
            int i = Page * PerPage + tile;
            // Tiles past the list end are hidden, and this check also keeps Look's indices inside
            // the list.
            if (i < 0 || i >= List.Length) return;
            if (HeadsTab) Look.Head = i; else Look.Body = i;
            try { HITVM.Get().PlaySoundEvent(UISounds.Click); } catch (Exception) { }
            Refresh();
        }

        private void Send()
        {
            // Send does nothing without a VM or laptop, in preview, or with an invalid look, and
            // the dialog stays open.
            if (Vm == null || Lap == null || EODController.PellenorPreview || !PellenorStaff.Valid(Look)) return;
            // NameIdx is kept across a gender switch, so it may be past the end of the new pool;
            // the modulo wraps it, and the +1 sends it 1-based. With a pool of 40 and NameIdx 41,
            // the command carries 2.
            Vm.SendCommand(new VMNetPellenorCashierCmd
            {
                Laptop = Lap.ObjectID,
                LookA = PellenorStaff.EncodeA(Look), LookB = PellenorStaff.EncodeB(Look),
                NameIdx = (short)((NameIdx % PellenorStaff.Names(Look.Female).Length) + 1),
            });
            var line = IsChef ? PellenorLive.S("chef.done", "The chef is at work. Shift + click a table or counter to give him his table")
                : IsGardener ? PellenorLive.S("gardener.done", "The gardener is at work")
                : IsMaid ? PellenorLive.S("maid.done", "The maid is at work")
                : PellenorLive.S("cashier.done", "The cashier is at work");
            PellenorUI.Toast(line, false);
            EODController.CloseEOD();
        }

        private void Free()
        {
            // Free has the same guards as Send, except the look, which clearing does not need.
            if (Vm == null || Lap == null || EODController.PellenorPreview) return;
            Vm.SendCommand(new VMNetPellenorCashierCmd { Laptop = Lap.ObjectID, Clear = true });
            var line = IsChef ? PellenorLive.S("chef.freed", "The chef has gone")
                : IsGardener ? PellenorLive.S("gardener.freed", "The gardener has gone")
                : IsMaid ? PellenorLive.S("maid.freed", "The maid has gone")
                : PellenorLive.S("cashier.freed", "The laptop is free for everyone again");
            PellenorUI.Toast(line, false);
            EODController.CloseEOD();
        }

        /// <summary>The paint: the toggles, the skin row, the open tab's page
        /// of tiles with the picked one boxed, the slider and the name.</summary>
        private void Refresh()
        {
            Man.Selected = !Look.Female; Woman.Selected = Look.Female;
            for (int i = 0; i < 3; i++) Skins[i].Selected = Look.Skin == i;
            HeadTab.Selected = HeadsTab; WearTab.Selected = !HeadsTab;

            // the grid: every tile shows its slot of the open tab, clear
            // for the empty ones after the page's last head or outfit
            for (int i = 0; i < Tiles.Length; i++) Tiles[i].Visible = HeadsTab && (Page * PerPage + i < List.Length);
            for (int i = 0; i < WTiles.Length; i++) WTiles[i].Visible = !HeadsTab && (Page * PerPage + i < List.Length);

            // the selection box behind the picked tile
            int sel = Picked - Page * PerPage;
            // The box shows only when the pick is on the open page. sel is negative or past the
            // tiles otherwise.
            SelBox.Visible = sel >= 0 && sel < Cur.Length;
            if (SelBox.Visible)
            {
                var tile = Cur[sel];
                int bw = (int)tile.Size.X + 6, bh = (int)tile.Size.Y + 6;
                // The head box is 60x60 (54+6), and the outfit box is 50x118 (44+6 by 112+6). It
                // is rebuilt only when the tab changes which size it needs.
                if (SelBox.Size.X != bw || SelBox.Size.Y != bh)
                {
                    // the box sizes with the tile under it: rebuilt (cached
                    // texture) and back behind the tiles
                    base.Remove(SelBox);
                    SelBox = Box(0, 0, bw, bh, 9, PellenorUI.Col("accent", 0.35f), PellenorUI.Col("accent"), "cashsel");
                    // Box adds the new image on top, so it is put back at the first head tile's
                    // index to draw beneath the tiles. Math.Max covers an index of -1.
                    AddAt(Math.Max(0, GetChildren().IndexOf(Tiles[0])), SelBox);
                }
                // The 3 px offset is half of the 6 px the box is larger than its tile.
                SelBox.Position = tile.Position - new Vector2(3, 3);
            }

            Prev.Disabled = Page <= 0; Next.Disabled = Page >= Pages - 1;
            // Setting Slider.Value below raises OnChange; this flag stops that from feeding back
            // into Turn. The finally clears it even if a setter throws.
            SliderSync = true;
            try
            {
                Slider.MaxValue = Math.Max(0, Pages - 1);
                Slider.Value = Page;
                // one page and the rail goes: it would be a track with no thumb
                Slider.Visible = Pages > 1;
            }
            finally { SliderSync = false; }

            // Remove is enabled only when the laptop already has a stored look.
            Remove.Disabled = Lap == null || !PellenorStaff.HasLook(Lap);
            // the drawn name
            try { string[] pool = PellenorStaff.Names(Look.Female); NameLabel.Caption = pool[NameIdx % pool.Length]; }
            catch (Exception) { NameLabel.Caption = ""; }
            EODController.EODMessage = "";
        }

        /// <summary>One outfit's thumbnail at a skin: loaded, cut out and
        /// cached.</summary>
        private Texture2D OutfitThumb(ulong outfit, int skin)
        {
            string key = outfit + "/" + skin;
            Texture2D tex;
            if (Thumbs.TryGetValue(key, out tex)) return tex;
            tex = null;
            try
            {
                var content = CYVEFEN.Content.Content.Get();
                var oft = content.AvatarOutfits.Get(outfit);
                var ap = (oft != null) ? content.AvatarAppearances.Get(oft.GetAppearance((AppearanceType)skin)) : null;
                if (ap != null) tex = content.AvatarThumbnails.Get(ap.ThumbnailID)?.Get(CYVEFEN.Client.GameFacade.GraphicsDevice);
                // The cut-out applies only when grid.cut is above zero.
                if (tex != null && PellenorLive.F("grid.cut", 22f) > 0f) tex = PellenorSkin.CutOut(tex, (int)PellenorLive.F("grid.cut", 22f));
            }
            catch (Exception) { }
            // A failed or missing thumbnail is cached as null too, so it is not loaded again every
            // frame. Draw skips null entries.
            Thumbs[key] = tex;
            return tex;
        }

        public override void Update(CYVEFEN.Common.Rendering.Framework.Model.UpdateState state)
        {
            base.Update(state);
            try
            {
                // the laptop went: the whole chooser with it
                if ((Lap == null || Lap.Dead) && !EODController.PellenorPreview) { EODController.CloseEOD(); return; }
                // the colours, retuned live: the slider is rebuilt
                int ls = PellenorLive.Version * 7919 + PellenorUI.Version;
                if (ls != LookSeen)
                {
                    LookSeen = ls;
                    Slider.Texture = PellenorSkin.SliderH(14, 4f, PellenorUI.Col("text", 0.18f), PellenorUI.Col("text"), PellenorUI.Col("accent"));
                    float rail = Cols * Cell - 4, grab = Math.Min(200, rail);
                    Slider.SetSize(grab, 14);
                }
                // the wheel over the chooser turns the page of the open
                // tab - one page a notch, in whole pages
                int wv = state.MouseState.ScrollWheelValue;
                // The wheel area runs from the left well (x 18) to the right edge of the buttons
                // (502 + 88 = 590), over the wells' height.
                var panel = LocalRect(LeftX, 6, 572, 157);
                bool over = Visible && panel.Contains(state.MouseState.Position);
                if (over) PellenorPeoplePanel.HoverTick = Environment.TickCount;
                // The first frame only records a baseline. A jump of 2000 or more is ignored. Any
                // other change turns exactly one page, with wheel-up going back.
                if (WheelKnown && over && wv != WheelWas && Math.Abs(wv - WheelWas) < 2000)
                    Turn(-Math.Sign(wv - WheelWas));
                // The baseline is updated even when the pointer is elsewhere, so scrolling outside
                // the panel never piles up into a turn on entering it.
                WheelWas = wv; WheelKnown = true;
                // Every 30th update repaints, so outside changes show up, such as the laptop
                // gaining a look and enabling Remove.
                if (Tick_++ % 30 == 0) Refresh();
            }
            catch (Exception) { }
        }

        private int Tick_; private int WheelWas; private bool WheelKnown;

        public override void PreDraw(UISpriteBatch batch)
        {
            base.PreDraw(batch);
            if (!Visible) return;
            try
            {
                int built = 0;
                // the selection's head first: never clear while the rest load
                if (PellenorHeadRender.EnsureWhole(batch, HeadId, BodyId, Look.Skin)) built++;
                // The outfit tab draws OutfitThumb textures, so no head renders beyond the preview
                // are built there.
                if (!HeadsTab) return;       // the tiles are the outfits: their thumbnails load lazily
                var heads = List;
                // At most two head renders are built per frame, and the whole-body preview counts
                // as one. The page's heads fill in over a few frames.
                for (int t = 0; t < Tiles.Length && built < 2; t++)
                {
                    int i = Page * PerPage + t;
                    if (i >= heads.Length) break;
                    if (PellenorHeadRender.Ensure(batch, heads[i], BodyId, Look.Skin)) built++;
                }
            }
            catch (Exception) { }
        }

        public override void Draw(UISpriteBatch batch)
        {
            base.Draw(batch);
            if (!Visible) return;
            try
            {
                var px = TextureGenerator.GetPxWhite(batch.GraphicsDevice);
                // the skin swatches
                for (int i = 0; i < 3; i++)
                    DrawLocalTexture(batch, px, null, Skins[i].Position + new Vector2(4, 6), new Vector2(14, 14), SkinCol[i]);
                // head and body whole in the preview: one tall thumb
                var whole = PellenorHeadRender.GetWhole(HeadId, BodyId, Look.Skin);
                if (whole != null)
                {
                    // The preview is always 119 px tall, and its width follows the aspect ratio. A
                    // 60x120 render becomes 59.5 wide, centred in the 76 px view.
                    float h = 119f, w = h * whole.Width / whole.Height;
                    DrawLocalTexture(batch, whole, null, new Vector2(ViewX + (ViewW - w) / 2, 14), new Vector2(w / whole.Width, h / whole.Height));
                }
                var heads = List;
                var cur = Cur;
                for (int t = 0; t < cur.Length; t++)
                {
                    int i = Page * PerPage + t;
                    if (i >= heads.Length) break;
                    var body = HeadsTab ? PellenorHeadRender.Get(heads[i], BodyId, Look.Skin) : OutfitThumb(heads[i], Look.Skin);
                    if (body == null) continue;
                    float sz = cur[t].Size.X;
                    // fit the tile, outfits capped at a set scale
                    float s = Math.Min((sz - 6) / body.Width, (cur[t].Size.Y - 6) / body.Height);
                    // Outfit thumbs are also capped at the grid.fit scale, default 3.
                    if (!HeadsTab) s = Math.Min(s, PellenorLive.F("grid.fit", 3f));
                    float ow = body.Width * s, oh = body.Height * s;
                    DrawLocalTexture(batch, body, null, cur[t].Position + new Vector2((float)Math.Round((sz - ow) / 2), (float)Math.Round((cur[t].Size.Y - oh) / 2)), new Vector2(s, s));
                }
            }
            catch (Exception) { }
        }
    }
}
