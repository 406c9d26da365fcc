using CYVEFEN.Client.UI.Controls;
using CYVEFEN.Client.UI.Framework;
using CYVEFEN.Common.Rendering.Framework.Model;
using CYVEFEN.SimAntics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CYVEFEN.Client.UI.Panels
{
    /// <summary>
    /// Pellenor-only panel: which furniture is hidden here. Sits above the bottom panel.
    /// Two ways to mark, neither one a text field:
    ///   Kinds    : tick whole categories.
    ///   This lot : a list of what is here, one kind at a time. Picking in the world also
    ///              marks the picked thing, so you do not have to come to a list to say so.
    /// A row's switch flips when the row is clicked anywhere.
    /// </summary>
    public class PellenorHidePanel : UIContainer
    {
        /// <summary>A tab is one bit of the object's FunctionFlags; tab 0 holds the ones with none.</summary>
        private static bool InTab(VMEntity e, int tab)
        {
            int flags = PellenorHide.DefOf(e)?.FunctionFlags ?? 0;
            if (tab == 0) return flags == 0;
            return (flags & tab) != 0;
        }

        // The side tabs: 0 Kinds, 1 This lot.
        public static int Page = 0;
        // Which kind is shown on This lot, by bit. 0 is the uncategorised ones.
        public static int Tab = 128;
        /// <summary>
        /// Index i here matches TabNames[i]. The trailing 0 is the "Other" tab for objects with no
        /// FunctionFlags. An object with several bits appears under each of them.
        /// </summary>
        private static readonly int[] TabBits = new int[] { 1 << 0, 1 << 1, 1 << 2, 1 << 3, 1 << 4, 1 << 5, 1 << 6, 1 << 7, 0 };
        private static readonly string[] TabNames = new string[] { "Seating", "Surfaces", "Appliances", "Electronics", "Plumbing", "Decor", "Misc", "Lighting", "Other" };

        private List<UIElement> Made = new List<UIElement>();
        private VM vm;
        private UIImage Bg;
        // The state the panel was last built for, so it is only rebuilt when something in it changes.
        private string Key = "";
        // A thing this client chose to hide stays in the list for the session, even after
        // it is switched back on, so it does not vanish from under the reader.
        private HashSet<uint> Kept = new HashSet<uint>();
        private int Tick;
        private int Box_W, Box_H;
        private PellenorRows WallRows, CeilRows, List;
        private bool PicsPending;
        private int PicBudget;

        public PellenorHidePanel(VM vm)
        {
            this.vm = vm;
            // Kept off screen until the first Build sets Box_W and PlaceAbove moves it; until then
            // Box_W is 0 and placement and hover are skipped.
            Position = new Vector2(-30000, -30000);
            Bg = new UIImage();
            Bg.BlockInput();
            Add(Bg);
        }

        static float LF(string key, float def) { return PellenorLive.F(key, def); }

        // A switch: a coloured track with a light knob.
        internal static Texture2D Switch(bool on)
        {
            var acc = PellenorUI.Col("accent", 1f);
            var off = PellenorUI.Col("button.over", 1f);
            var knob = PellenorUI.Col("text", 1f);
            // The colours are part of the cache key, so a colour change makes a new texture rather
            // than reusing the old one.
            return PellenorSkin.MakeV("hsw/" + on + PellenorSkin.Key(acc) + PellenorSkin.Key(off) + PellenorSkin.Key(knob), 30, 16, buf =>
                {
                    PellenorSkin.Box(buf, 30, 16, 0, 0, 30, 16, 8, on ? acc : off);
                    // The 12 px knob sits 2 px in from the left when off, and at 16 when on, which
                    // leaves 2 px on the right of the 30 px track.
                    PellenorSkin.Box(buf, 30, 16, on ? 16 : 2, 2, 12, 12, 6, knob);
                }, 1);
        }

        // The same switch four times across one texture, one for each of a button's states.
        static Texture2D SwitchBtn(bool on)
        {
            var acc = PellenorUI.Col("accent", 1f);
            var off = PellenorUI.Col("button.over", 1f);
            var knob = PellenorUI.Col("text", 1f);
            return PellenorSkin.MakeV("hsw4/" + on + PellenorSkin.Key(acc) + PellenorSkin.Key(off) + PellenorSkin.Key(knob), 120, 16, buf =>
            {
                for (int i = 0; i < 4; i++)
                {
                    PellenorSkin.Box(buf, 120, 16, i * 30, 0, 30, 16, 8, on ? acc : off);
                    PellenorSkin.Box(buf, 120, 16, i * 30 + (on ? 16 : 2), 2, 12, 12, 6, knob);
                }
            }, 4);
        }

        static PellenorRowItem Item(uint id, string name, string sub, bool on, Texture2D pic = null)
        {
            var it = new PellenorRowItem { Id = id, Name = name, Sub = sub, Pic = pic };
            // The switch goes through Extras (element, width, height) so the row lays it out.
            var sw = new UIImage(Switch(on));
            sw.SetSize(30, 16);
            it.Extras.Add(Tuple.Create((UIElement)sw, 30, 16));
            return it;
        }

        static TextStyle Style(string col, int size)
        {
            var t = TextStyle.DefaultLabel.Clone();
            t.Size = size;
            t.Shadow = false;
            t.Color = PellenorSkin.Solid(PellenorUI.Col(col, 1f));
            return t;
        }

        UILabel Label(string text, TextStyle style, float x, float y, float w, float h, TextAlignment align = TextAlignment.Left | TextAlignment.Middle)
        {
            var t = new UILabel();
            t.CaptionStyle = style;
            // One line. A text that does not fit ends in .. rather than running off the panel.
            t.Caption = style.TruncateToWidth(text ?? "", (int)Math.Max(4, w), "..");
            t.Alignment = align;
            t.Position = new Vector2(x, y);
            t.Size = new Vector2(w, h);
            Add(t);
            Made.Add(t);
            return t;
        }

        /// <summary>A rounded inset box behind a card or a list.</summary>
        void Well(float x, float y, int w, int h, float r)
        {
            var fill = PellenorUI.Col("inset", 0.9f);
            var edge = PellenorUI.Col("edge", 1f);
            var well = new UIImage(PellenorSkin.MakeV(
                "hidewell/" + w + "/" + h + "/" + r + PellenorSkin.Key(fill) + PellenorSkin.Key(edge), w, h,
                buf => PellenorSkin.Box(buf, w, h, 0, 0, w, h, r, r, r, r, fill, edge, 1f), 1));
            well.SetSize(w, h);
            well.Position = new Vector2(x, y);
            Add(well);
            Made.Add(well);
        }

        /// <summary>Makes the rows the first time, then lays them out again.</summary>
        PellenorRows MakeRows(PellenorRows r, float x, float y, int w, int rowH, int shown, Action<uint> click)
        {
            // NoFaces: these rows show objects, not Sims.
            if (r == null) { r = new PellenorRows { NoFaces = true }; Add(r); }
            r.W = w;
            r.RowH = rowH;
            r.Shown = shown;
            // The kind rows at 26 px are drawn small; the 44 px lot rows are not.
            r.Small = rowH < 30;
            r.OnClick = click;
            r.Visible = true;
            r.Position = new Vector2(x, y);
            return r;
        }

        // How low the panel may reach: just above the bottom panel when it is there, else a
        // margin above the bottom of the screen.
        float Room(UIScreen screen)
        {
            int screenH = screen != null ? screen.ScreenHeight : GlobalSettings.Default.GraphicsHeight;
            Rectangle up;
            if (PellenorUI.FrameUnion("ucp", new[] { "side" }, out up))
            {
                // The extra 6 pairs with the shrink loop in Build: keeping Box_H within this room
                // leaves the panel's top at least 6 px below the top of the screen once PlaceAbove
                // puts its bottom at up.Y minus the gap. Below three rows it may still overflow.
                return up.Y - LF("hidepanel.gap", 6f) - 6;
            }
            return screenH - LF("hidepanel.bottom", 120f) - 6;
        }

        public override void Update(UpdateState state)
        {
            base.Update(state);
            try
            {
                if (Box_W > 0)
                {
                    PlaceAbove(UIScreen.Current);
                    // The same hover rule as the other panels: a mouse resting over the
                    // panel counts as hovering.
                    var m = GetMousePosition(state.MouseState);
                    if (m.X >= 0 && m.Y >= 0 && m.X < Box_W && m.Y < Box_H)
                    {
                        PellenorPeoplePanel.HoverTick = System.Environment.TickCount;
                    }
                }
                // Only every 15th update checks for a rebuild; placement and hover above still run
                // every frame. Handlers set Tick to 0, so the next update (0 % 15 == 0) checks at
                // once.
                if ((Tick++ % 15) != 0) return;
                if (vm == null || !vm.Ready) return;

                // What is worth listing: candidates this client has an override for, plus
                // anything it already chose to hide this session.
                var here = new Dictionary<uint, VMEntity>();
                // ToList iterates over a snapshot of the entity list taken now.
                foreach (var e in vm.Entities.ToList())
                {
                    if (!PellenorHide.Candidate(e)) continue;
                    uint g = PellenorHide.GuidOf(e);
                    // The first candidate seen per GUID stands for all copies, so each object type
                    // gets one row.
                    if (here.ContainsKey(g)) continue;
                    // Kept only grows. A GUID seen once with an override stays listed even after
                    // its override is gone.
                    if (PellenorHide.HasOverride(g)) Kept.Add(g);
                    else if (!Kept.Contains(g)) continue;
                    here[g] = e;
                }
                // Sorted case-blind, and then by GUID so the same name always sits in the same place.
                var ents = here.Select(kv => new { Guid = kv.Key, Ent = kv.Value, Name = PellenorHide.NameOf(kv.Value) })
                    .OrderBy(x => x.Name, StringComparer.OrdinalIgnoreCase).ThenBy(x => x.Guid).ToList();
                var screen = UIScreen.Current;
                var picking = PickingNow();
                // Anything that changes what is drawn must be in this key, or the panel goes
                // stale: versions, the hiding switch, picking, tab, page, the room height and each
                // listed object's GUID, mark and name. A change to any of them rebuilds everything
                // in Made.
                var k = PellenorLive.Version + "/" + PellenorUI.Version + "/" + PellenorHide.Version + "/" + GlobalSettings.Default.PellenorHideHung + "/" + picking
                    + "/" + Tab + "/" + Page + "/" + (int)Room(screen)
                    + "/" + string.Join(",", ents.Select(x => x.Guid.ToString("X8") + (PellenorHide.Marked(x.Ent) ? "1" : "0") + x.Name));
                if (k == Key) return;
                Key = k;
                Build(screen, ents.Select(x => x.Ent).ToList(), picking);
                // Build hands out only PicBudget fresh thumbnails, so clearing the key forces
                // another build at the next check, and thumbnails fill in four per pass.
                if (PicsPending) Key = ""; // re-check until thumbs are ready for all rows
            }
            catch (Exception) { }
        }

        // The lot's picker; make creates one if there is none yet.
        static CYVEFEN.Client.UI.Panels.LotControls.PellenorEyedropper LotPick(bool make)
        {
            try
            {
                var lot = (CYVEFEN.Client.GameFacade.Screens.CurrentUIScreen as CYVEFEN.Client.UI.Screens.CoreGameScreen)?.LotControl;
                if (lot == null) return null;
                if (lot.PellenorPick == null && make) lot.PellenorPick = new CYVEFEN.Client.UI.Panels.LotControls.PellenorEyedropper(lot);
                return lot.PellenorPick;
            }
            catch (Exception) { return null; }
        }

        static bool PickingNow()
        {
            try { return (CYVEFEN.Client.GameFacade.Screens.CurrentUIScreen as CYVEFEN.Client.UI.Screens.CoreGameScreen)?.LotControl?.PellenorPick?.PickingForHide == true; }
            catch (Exception) { return false; }
        }

        void PickClick()
        {
            try
            {
                var lot = (CYVEFEN.Client.GameFacade.Screens.CurrentUIScreen as CYVEFEN.Client.UI.Screens.CoreGameScreen)?.LotControl;
                if (lot == null) return;
                if (lot.PellenorPick == null) lot.PellenorPick = new CYVEFEN.Client.UI.Panels.LotControls.PellenorEyedropper(lot);
                if (lot.PellenorPick.PickingForHide) lot.PellenorPick.Stop();
                else lot.PellenorPick.StartWith(OnPicked);
            }
            catch (Exception) { }
            finally { Key = ""; Tick = 0; }
        }

        void ClosePanel()
        {
            // The picker lives on the lot, not the panel, so it is stopped here or it would keep
            // picking with the panel closed.
            try { var e = LotPick(false); if (e != null && e.PickingForHide) e.Stop(); } catch (Exception) { }
            PellenorUI.HidePanelOpen = false;
        }

        void OnPicked(VMEntity ent)
        {
            // Objects that are not candidates are neither kept nor toggled.
            if (!PellenorHide.Candidate(ent)) { PellenorUI.Toast(PellenorLive.S("hide.pick.cant", "That can't be hidden"), true); return; }
            // Kept either way, for as long as the object is here, so a picked thing does
            // not vanish from the list.
            try { Kept.Add(PellenorHide.GuidOf(ent)); Key = ""; } catch (Exception) { }
            bool hide = !PellenorHide.Marked(ent);
            PellenorHide.SetMarked(ent, hide);
            PellenorUI.Toast(PellenorHide.NameOf(ent) + (hide ? (PellenorHide.HowOf(ent) == 1 ? " will hide where its wall is down" : " will hide") : " will show")
                + (CYVEFEN.Client.GlobalSettings.Default.PellenorHideHung ? "" : " (hiding is off: press H)"), false);
        }

        // ---- Thumbnails for the lot list, one per GUID, made on demand and cached ----
        static Dictionary<uint, Texture2D> Pics = new Dictionary<uint, Texture2D>();
        static HashSet<uint> NoPic = new HashSet<uint>();

        Texture2D PicOf(uint guid)
        {
            Texture2D t;
            // A cached texture that has since been disposed is made again rather than returned.
            if (Pics.TryGetValue(guid, out t) && t != null && !t.IsDisposed) return t;
            // NoPic is static and never cleared, so a GUID that once failed is never rendered
            // again while the process runs.
            if (NoPic.Contains(guid)) return null;
            var world = (CYVEFEN.Client.GameFacade.Screens.CurrentUIScreen as CYVEFEN.Client.UI.Screens.CoreGameScreen)?.LotControl?.World;
            // Not ready (no lot, or no world behind it): do NOT mark NoPic, try again later.
            if (world == null || PicBudget <= 0) { PicsPending = true; return null; }
            PicBudget--; // cap fresh thumbs per build; cached ones return above
            t = null;
            try
            {
                // A render of the object first; else the catalogue picture, cut out, or
                // failing that the left half of it.
                var obj = CYVEFEN.Content.Content.Get().WorldObjects.Get(guid);
                if (obj != null) t = CYVEFEN.Client.UI.Controls.Catalog.UICatalog.PellenorRender(obj, world);
                if (t == null && obj != null)
                {
                    var bmp = obj.Resource.Get<CYVEFEN.Files.Formats.IFF.Chunks.BMP>(obj.OBJ.CatalogStringsID);
                    var raw = bmp == null ? null : bmp.GetTexture(CYVEFEN.Client.GameFacade.GraphicsDevice);
                    var cut = raw == null ? null : CYVEFEN.Client.UI.Controls.Catalog.UICatalogItem.PellenorCutOut(raw);
                    if (cut != null)
                    {
                        var px0 = new Color[cut.Width * cut.Height];
                        cut.GetData(px0);
                        t = new Texture2D(CYVEFEN.Client.GameFacade.GraphicsDevice, cut.Width, cut.Height);
                        t.SetData(px0);
                    }
                    else if (raw != null)
                    {
                        // Integer halving: a 137-wide picture keeps 68 columns. For an 80x40
                        // picture, row r is copied from offset r*80 into offset r*40, giving a
                        // 40x40 texture.
                        int half = raw.Width / 2, ch = raw.Height;
                        var px = new Color[raw.Width * ch];
                        raw.GetData(px);
                        var one = new Color[half * ch];
                        for (int r = 0; r < ch; r++) Array.Copy(px, r * raw.Width, one, r * half, half);
                        t = new Texture2D(CYVEFEN.Client.GameFacade.GraphicsDevice, half, ch);
                        t.SetData(one);
                    }
                }
            }
            catch (Exception) { t = null; }
            // Any failure, a thrown one included, lands in NoPic.
            if (t != null) Pics[guid] = t; else NoPic.Add(guid);
            return t;
        }

        // ---- One card per group of kinds: a heading and a row per kind ----
        private float KindCard(ref PellenorRows rows, string heading, int from, int count, int pad, float y, int iw, int kinds, int rowK)
        {
            // A 20 px heading, one row per kind, 6 px at the bottom: the Wall card's 4 rows give
            // 20+104+6 = 130.
            int h = 20 + count * rowK + 6;
            Well(pad, y, iw, h, 8);
            Label(heading, Style("dim", 9), pad + 12, y + 6, iw - 24, 14);
            rows = MakeRows(rows, pad + 6, y + 6 + 14, iw - 12, rowK, count, id => { PellenorHide.ToggleKind((int)id); });
            var items = new List<PellenorRowItem>();
            for (int b = from; b < from + count; b++)
            {
                // The kind's bit is both the row id, cast back for ToggleKind, and the mask tested
                // against the current kinds.
                items.Add(Item((uint)PellenorHide.Bits[b], PellenorHide.Names[b], null, (kinds & PellenorHide.Bits[b]) != 0));
            }
            rows.SetItems(items);
            return y + h;
        }

        void Build(UIScreen screen, List<VMEntity> here, bool picking)
        {
            // Only per-build pieces are in Made. Bg and the three PellenorRows persist across builds
            // and are hidden or laid out again, never removed here.
            foreach (var el in Made) Remove(el);
            Made.Clear();

            PicsPending = false;
            PicBudget = 4;
            int ctx = (int)LF("hidepanel.pad", 10);
            int w = (int)LF("hidepanel.w", 290);
            int iw = w - ctx * 2;
            int r = (int)LF("people.r", 10);
            int rowH = (int)LF("hidepanel.rowL", 44);
            int shown = (int)LF("hidepanel.rows", 5);
            int rowK = 26;    // kind rows: stay compact

            int tabsY = 62;
            int kindsH = 20 + 4 * rowK + 6;            // the Wall card
            int othersH = 20 + 2 * rowK + 6;           // the Ceiling card
            int kindsNeed = kindsH + 6 + 6 + othersH + 6 + 44;  // both cards and the note
            int listNeed = 72;                         // the pick button, the kind line and the well's padding
            // Fewer rows on a small screen, but never fewer than three.
            float shrinkRoom = Room(screen);
            while (shown > 3 && tabsY + Math.Max(kindsNeed, listNeed + shown * rowH) + ctx > shrinkRoom) shown--;
            // The height is the larger of what the Kinds page needs and what the list needs, so
            // both pages keep the same size and switching tabs does not move the panel. With the
            // defaults, kinds need 130+6+6+78+6+44 = 270 and the list needs 72+5*44 = 292, so
            // listH is 292 and Box_H is 62+292+10 = 364.
            int listH = Math.Max(kindsNeed, listNeed + shown * rowH);

            // ---- Header: a title, the hiding switch, and an x that closes the panel ----
            float xRight = w - ctx - 20;
            // Laid out from the right: the x at xRight (20 wide), 6 px, the 30-wide switch, 4 px,
            // then the 12-wide H. For w 290 and pad 10: xRight 260, swX 224, hX 208, title width
            // 194.
            float swX = xRight - 6 - 30;     // a 30x16 switch, same as the lists use
            float hX = swX - 4 - 12;
            float titleW = Math.Max(20, hX - ctx - 4);
            Label("Hide things", Style("text", 11), ctx, 0, titleW, 28);
            Label("H", Style("dim", 9), hX, 0, 12, 28, TextAlignment.Middle | TextAlignment.Right);
            var swT = new UIButton(SwitchBtn(GlobalSettings.Default.PellenorHideHung));
            swT.Position = new Vector2(swX, 6);
            // Clearing the key and Tick makes the next update rebuild, so the switch texture
            // follows the new state.
            swT.OnButtonClick += (b) => { PellenorUI.HideHungToggle(); Key = ""; Tick = 0; };
            Add(swT);
            Made.Add(swT);
            var xb = new UIButton(PellenorUI.MakeButton(20, 20, 8, "x", 12));
            xb.Position = new Vector2(xRight, 4);
            xb.OnButtonClick += (b) => { ClosePanel(); };
            Add(xb);
            Made.Add(xb);

            // ---- How to mark: kinds, or a thing at a time ----
            var tabLabs = new[] { "Kinds", "This lot" };
            // Two tabs with a 6 px gap between them: an inner width of 270 gives 132 each.
            int bw = (iw - 6) / 2;
            // One texture shared by both tab buttons.
            var tabTex = PellenorUI.PlateTexture(24, 12);
            for (int i = 0; i < 2; i++)
            {
                // The handler captures idx, a copy made each pass; capturing i would leave both
                // tabs seeing its final value, 2.
                int idx = i;
                var tb = new UIButton(tabTex); tb.Width = bw; tb.Caption = tabLabs[i]; tb.CaptionStyle = PellenorUI.TabTextStyle(9);
                tb.Position = new Vector2(ctx + i * (bw + 6), 30);
                tb.Selected = Page == i;
                tb.OnButtonClick += (b) => { Page = idx; Key = ""; Tick = 0; };
                Add(tb);
                Made.Add(tb);
            }

            // ---- Kinds ----
            float listTop = tabsY;
            if (Page == 0)
            {
                if (List != null) List.Visible = false;
                int kindsIs = PellenorHide.Kinds;
                listTop = KindCard(ref WallRows, "Wall", 0, 4, ctx, listTop, iw, kindsIs, rowK) + 6;
                listTop = KindCard(ref CeilRows, "Ceiling", 4, 2, ctx, listTop, iw, kindsIs, rowK) + 6;
                var note = new UILabel();
                note.CaptionStyle = Style("dim", 8);
                note.Caption = "Wall things hide while their wall is down. Ceiling things and things you pick hide with H. Broken things always show. Only you see this; it is the same on every lot.";
                note.Wrapped = true; note.MaxLines = 4;
                note.Alignment = TextAlignment.Left | TextAlignment.Top;
                note.Position = new Vector2(ctx + 2, listTop);
                note.Size = new Vector2(iw - 4, 44);
                Add(note);
                Made.Add(note);
                // The rows were added in an earlier build, so the wells and labels added since
                // would draw over them; bringing them to the front keeps them visible.
                if (WallRows != null) SendToFront(WallRows);
                if (CeilRows != null) SendToFront(CeilRows);
            }
            else
            {
                if (WallRows != null) WallRows.Visible = false;
                if (CeilRows != null) CeilRows.Visible = false;
                // ---- One thing at a time ----
                // The way in is the in-world picker.
                var pick = PellenorUI.WordButton("Pick an object", iw, 24, "color-picker");
                pick.Position = new Vector2(ctx, listTop);
                pick.Selected = picking;
                pick.OnButtonClick += (b) => { PickClick(); };
                Add(pick);
                Made.Add(pick);
                listTop += 30;
                // What is here is shown one kind at a time. A kind with nothing is skipped, and
                // if the chosen one is empty the first kind that has something is shown.
                var counts = TabBits.Select(bit => here.Count(e => InTab(e, bit))).ToArray();
                int ti = Array.IndexOf(TabBits, Tab);
                // Tab is public and static, so a value that is not one of TabBits falls back to
                // 128.
                if (ti < 0) { Tab = 128; ti = Array.IndexOf(TabBits, Tab); }
                // If every kind is empty, FindIndex gives -1, Tab stays as it is, and the list
                // shows its Empty text.
                if (counts[ti] == 0)
                {
                    int first = Array.FindIndex(counts, c => c > 0);
                    if (first >= 0) { Tab = TabBits[first]; ti = first; }
                }
                var have = new List<int>();
                for (int i = 0; i < counts.Length; i++) if (counts[i] > 0) have.Add(i);
                Action<int> step = dir =>
                {
                    // With fewer than two kinds that have anything, the arrows are disabled and
                    // stepping does nothing.
                    if (have.Count < 2) return;
                    int k = have.IndexOf(Array.IndexOf(TabBits, Tab));
                    // Wraps both ways. With three kinds at position 0, dir -1 gives (0-1+3)%3 = 2.
                    // A current tab not found among them counts as position 0.
                    k = ((k < 0 ? 0 : k) + dir + have.Count) % have.Count;
                    Tab = TabBits[have[k]];
                    if (List != null) List.ToTop();
                    Key = "";
                    Tick = 0; // rebuild on the next update
                };
                var prev = new UIButton(PellenorUI.FlatButton(24, 24, 8, "chevron-left", 16));
                prev.Position = new Vector2(ctx, listTop); prev.Disabled = have.Count < 2;
                prev.OnButtonClick += (b) => { step(-1); };
                Add(prev);
                Made.Add(prev);
                var next = new UIButton(PellenorUI.FlatButton(24, 24, 8, "chevron-right", 16));
                next.Position = new Vector2(ctx + iw - 24, listTop); next.Disabled = have.Count < 2;
                next.OnButtonClick += (b) => { step(1); };
                Add(next);
                Made.Add(next);
                Label(TabNames[ti] + " (" + counts[ti] + ")", Style("text", 10), ctx + 28, listTop, iw - 56, 24,
                    TextAlignment.Middle | TextAlignment.Center);
                listTop += 30;
                Well(ctx, listTop, iw, 6 + shown * rowH + 6, 8);
                List = MakeRows(List, ctx + 6, listTop + 6, iw - 12, rowH, shown, id =>
                {
                    // The row id is the GUID, so the click acts on the first current candidate
                    // with that GUID, looked up fresh because entities may have changed since the
                    // build. The key is not cleared here; the changed mark shows up in the next
                    // key check.
                    var e = vm.Entities.ToList().FirstOrDefault(x => PellenorHide.Candidate(x) && PellenorHide.GuidOf(x) == id);
                    if (e != null) PellenorHide.SetMarked(e, !PellenorHide.Marked(e));
                });
                List.Empty = "Nothing picked or changed here yet";
                var items = new List<PellenorRowItem>();
                foreach (var e in here)
                {
                    if (!InTab(e, Tab)) continue;
                    uint g = PellenorHide.GuidOf(e);
                    int kk = PellenorHide.KindOf(e);
                    // The sub-line shows the kind name if the object has a kind; otherwise it says
                    // "picked" when there is an override, and is blank when there is none.
                    items.Add(Item(g, PellenorHide.NameOf(e), kk != 0 ? PellenorHide.KindName(kk) : (PellenorHide.HasOverride(g) ? "picked" : ""),
                        PellenorHide.Marked(e), PicOf(g)));
                }
                List.SetItems(items);
                SendToFront(List);
            }

            Box_W = w;
            Box_H = tabsY + listH + ctx;
            PellenorSkin.Apply(Bg, PellenorSkin.Panel(r, r, r, r, PellenorUI.Col("body", LF("people.a", 0.92f)), PellenorUI.Col("edge", 1f), 1f), r, Box_W, Box_H);
            PlaceAbove(screen);
        }

        // Over the button that opened us, above the bottom panel.
        void PlaceAbove(UIScreen screen)
        {
            if (Box_W <= 0) return;
            float screenW = screen != null ? screen.ScreenWidth : GlobalSettings.Default.GraphicsWidth;
            float screenH = screen != null ? screen.ScreenHeight : GlobalSettings.Default.GraphicsHeight;
            Rectangle up;
            if (PellenorUI.FrameUnion("ucp", new[] { "side" }, out up))
            {
                // This centres the panel on a point btnx px right of the frame's left edge, then
                // clamps it 6 px inside the screen. With up.X 0 and Box_W 290, x = 129 - 145 =
                // -16, which clamps to 6.
                float x = up.X + LF("hidepanel.btnx", 129) - Box_W / 2f;
                x = Math.Max(6, Math.Min(x, screenW - Box_W - 6));
                float above = up.Y - LF("hidepanel.gap", 6) - Box_H;
                Position = new Vector2((int)x, (int)above);
            }
            else
            {
                Position = new Vector2(LF("hidepanel.left", 8), screenH - Box_H - LF("hidepanel.bottom", 120));
            }
        }
    }
}
