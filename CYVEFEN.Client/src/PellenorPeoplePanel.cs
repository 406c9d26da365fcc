using System;
using System.Collections.Generic;
using System.Linq;
using CYVEFEN.Client.UI.Controls;
using CYVEFEN.Client.UI.Framework;
using CYVEFEN.Common.DataService;
using CYVEFEN.Common.DataService.Model;
using CYVEFEN.Common.Rendering.Framework.Model;
using CYVEFEN.LotView.Model;
using CYVEFEN.Server.DataService.Model;
using CYVEFEN.SimAntics;
using CYVEFEN.SimAntics.Engine;
using Microsoft.Xna.Framework;
using Ninject;

namespace CYVEFEN.Client.UI.Panels
{
    /// <summary>
    /// The people here: every sim on the lot as a row with its portrait, an online or away dot and the staff badge,
    /// above the bar's people button while PellenorUI.PeopleOpen. A click on a player's row opens that sim's page.
    /// </summary>
    public class PellenorPeoplePanel : UIContainer
    {
        /// <summary>Environment.TickCount when the mouse last rested over a list.</summary>
        public static int HoverTick;

        /// <summary>A worker has no persist id: its row is keyed by this bit and its object id, and opens no page.</summary>
        public const uint StaffRow = 0x80000000u;

        private const int W = 280, Pad = 10, Head = 26, RowH = 40, Shown = 6;
        private const int H = Pad + Head + RowH * Shown + Pad;

        private VM Vm;
        private UIImage Bg;
        private UILabel Title;
        public PellenorRows List;
        private string Key = "";
        private string SkinKey = "";
        private int Tick;
        /// <summary>The city's avatars of the players here, for their dots; asked again every ten seconds.</summary>
        private Dictionary<uint, Avatar> Known = new Dictionary<uint, Avatar>();
        private int AskedAt;

        public PellenorPeoplePanel(VM vm, Action<uint> openPage)
        {
            Vm = vm;
            Bg = new UIImage();
            Bg.BlockInput();
            Add(Bg);
            var style = TextStyle.DefaultLabel.Clone();
            style.Size = 10; style.Shadow = false;
            style.Color = PellenorSkin.Solid(PellenorUI.Col("text", 1f));
            Title = new UILabel { Position = new Vector2(Pad + 4, Pad), Size = new Vector2(W - Pad * 2, 20), CaptionStyle = style, Alignment = TextAlignment.Left | TextAlignment.Middle };
            Add(Title);
            List = new PellenorRows { W = W - Pad * 2, RowH = RowH, Shown = Shown, NoFaces = true, Empty = "Nobody is here." };
            List.Position = new Vector2(Pad, Pad + Head);
            List.OnClick = id => { if ((id & StaffRow) == 0) openPage(id); };
            Add(List);
        }

        /// <summary>The sims on the lot.</summary>
        public List<VMAvatar> Here()
        {
            return Vm.Entities.OfType<VMAvatar>().Where(a => !a.Dead && a.Position != LotTilePos.OUT_OF_WORLD).ToList();
        }

        public static uint RowId(VMAvatar a)
        {
            return a.PersistID != 0 ? a.PersistID : StaffRow | (ushort)a.ObjectID;
        }

        public override void Update(UpdateState state)
        {
            base.Update(state);
            if (!Visible) return;
            try
            {
                Place();
                var m = GetMousePosition(state.MouseState);
                if (m.X >= 0 && m.Y >= 0 && m.X < W && m.Y < H) HoverTick = Environment.TickCount;
                // The list is looked at four times a second.
                if (Tick++ % 15 == 0) Refresh();
            }
            catch (Exception) { }
        }

        /// <summary>Above the bar's side frame, where the people button is.</summary>
        private void Place()
        {
            var screen = UIScreen.Current;
            float screenW = screen != null ? screen.ScreenWidth : GlobalSettings.Default.GraphicsWidth;
            float screenH = screen != null ? screen.ScreenHeight : GlobalSettings.Default.GraphicsHeight;
            Rectangle up;
            if (PellenorUI.FrameUnion("ucp", new[] { "side" }, out up))
                Position = new Vector2((int)Math.Max(6, Math.Min(up.X, screenW - W - 6)), (int)(up.Y - PellenorLive.F("hidepanel.gap", 6f) - H));
            else
                Position = new Vector2(8, screenH - H - PellenorLive.F("people.bottom", 250f));
        }

        private void Refresh()
        {
            var skin = PellenorLive.Version + "/" + PellenorUI.Version;
            if (skin != SkinKey)
            {
                SkinKey = skin;
                float r = PellenorLive.F("people.r", 10f);
                PellenorSkin.Apply(Bg, PellenorSkin.Panel(r, r, r, r, PellenorUI.Col("body", 0.96f), PellenorUI.Col("edge", 1f), 1f), r, W, H);
            }

            var here = Here();
            Ask(here);
            var items = new List<PellenorRowItem>();
            var key = new System.Text.StringBuilder();
            foreach (var a in here.OrderBy(x => x.PersistID != Vm.MyUID).ThenBy(x => x.PersistID == 0).ThenBy(x => x.Name))
            {
                var id = RowId(a);
                Avatar city = null;
                if (a.PersistID != 0) lock (Known) Known.TryGetValue(a.PersistID, out city);
                int status = PellenorUI.AvaStatus(city);
                bool badge = a.PersistID != 0 && PellenorUI.StaffShown(a.PersistID);
                var pic = PellenorHeadRender.Get(a);
                var it = new PellenorRowItem
                {
                    Id = id, Name = a.Name, Pic = pic,
                    Sub = a.PersistID == Vm.MyUID ? "You" : a.PersistID == 0 ? "Works here" : status == 2 ? "Away" : null
                };
                if (badge)
                {
                    var star = new UIImage(PellenorUI.IconColour("star-filled", 12, "accent"));
                    star.SetSize(12, 12);
                    it.Extras.Add(Tuple.Create((UIElement)star, 12, 12));
                }
                var dot = PellenorUI.StatusDot(status, 8);
                if (dot != null)
                {
                    var img = new UIImage(dot);
                    img.SetSize(8, 8);
                    it.Extras.Add(Tuple.Create((UIElement)img, 8, 8));
                }
                items.Add(it);
                key.Append(id).Append(a.Name).Append(status).Append(badge).Append(pic == null ? 0 : System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(pic)).Append(it.Sub).Append('|');
            }
            Title.Caption = "People here (" + items.Count + ")";
            if (key.ToString() != Key)
            {
                Key = key.ToString();
                List.SetItems(items);
            }
        }

        /// <summary>The players' city avatars: fetched once, their online and away state asked again every ten seconds.</summary>
        private void Ask(List<VMAvatar> here)
        {
            bool again = Math.Abs(Environment.TickCount - AskedAt) > 10000;
            if (again) AskedAt = Environment.TickCount;
            var svc = CYVEFENFacade.Kernel.Get<IClientDataService>();
            foreach (var a in here)
            {
                uint pid = a.PersistID;
                if (pid == 0) continue;
                bool known;
                lock (Known) known = Known.ContainsKey(pid);
                if (!known) svc.Get<Avatar>(pid).ContinueWith(t => { try { lock (Known) Known[pid] = t.Result; } catch (Exception) { } });
                else if (again) svc.Request(MaskedStruct.AVATAR_SHOW, pid);
            }
        }

        /// <summary>The portraits are rendered here, two a frame, and the rows pick them up at their next look.</summary>
        public override void PreDraw(UISpriteBatch batch)
        {
            base.PreDraw(batch);
            if (!Visible) return;
            try
            {
                int built = 0;
                foreach (var a in Here())
                {
                    if (built >= 2) break;
                    if (PellenorHeadRender.Ensure(batch, a)) built++;
                }
            }
            catch (Exception) { }
        }
    }
}
