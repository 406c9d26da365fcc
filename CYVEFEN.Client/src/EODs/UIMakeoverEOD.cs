/*
 * Snapshots the active sim's gender, skin, head, body and daywear, and builds a Look whose Head
 * and Body are indices into PellenorStaff's lists for the chosen sex. Button clicks change Look,
 * Try writes it straight onto the sim, and Refresh syncs button states and counters. PreDraw has
 * PellenorHeadRender prepare a whole-sim picture for the current ids, and Draw then fetches and
 * scales it. Both the close button and OnClose go through Leave, which calls Restore first;
 * Restore does nothing once Done is true.
 */
using System;
using CYVEFEN.Client.UI.Controls;
using CYVEFEN.Client.UI.Framework;
using CYVEFEN.Common.Rendering.Framework.Model;
using CYVEFEN.Common.Utils;
using CYVEFEN.HIT;
using CYVEFEN.Client.UI.Model;
using CYVEFEN.SimAntics;
using CYVEFEN.SimAntics.Engine;
using CYVEFEN.SimAntics.Model;
using CYVEFEN.SimAntics.NetPlay.Model.Commands;
using Microsoft.Xna.Framework;

namespace CYVEFEN.Client.UI.Panels.EODs
{
    /// <summary>
    /// The makeover mirror (plugin 118798891), open while the player sits in a makeover chair: sex,
    /// skin, head and outfit are tried on the player's own sim, and "Take this look" sends
    /// VMNetPellenorMakeoverCmd. Leaving without it puts the old look back (Restore).
    /// </summary>
    public class UIMakeoverEOD : UIEOD
    {
        public const uint PluginID = 118798891;

        private VM Vm;
        private VMAvatar Me;
        private PellenorStaff.Look Look;
        /// <summary>The look the sim had when the mirror opened.</summary>
        private short OldGender;
        private CYVEFEN.Vitaboy.AppearanceType OldSkin;
        /// <summary>
        /// Try never changes Daywear, but Restore still writes this saved value back.
        /// </summary>
        private VMOutfitReference OldHead, OldBody, OldDaywear;

        private UIButton Man, Woman, Accept, Close;
        /// <summary>
        /// Index i matches SkinCol[i], PellenorStaff.SkinNames[i] and Look.Skin == i.
        /// </summary>
        private UIButton[] Skins = new UIButton[3];
        private UILabel HeadLabel, BodyLabel;

        /// <summary>Set when the makeover went through: the new look stays.</summary>
        public bool Done { get; set; }

        /// <summary>
        /// The horizontal span the sim picture is centred in: a picture 70 wide starts at 118 + (76
        /// - 70) / 2 = 121.
        /// </summary>
        private const int ViewX = 118, ViewW = 76;

        private static readonly Color[] SkinCol = new Color[]
        {
            new Color(236, 196, 160),
            new Color(190, 136, 96),
            new Color(112, 74, 50),
        };

        private static TextStyle Style(string col, int size)
        {
            var s = TextStyle.DefaultLabel.Clone();
            s.Size = size; s.Shadow = false;
            s.Color = PellenorSkin.Solid(PellenorUI.Col(col));
            return s;
        }

        private UIButton Btn(UIButton b, float x, float y, string tip, Action click)
        {
            b.Position = new Vector2(x, y); b.Tooltip = tip;
            // Any exception from the action is swallowed here, so a failing click never escapes
            // the button event.
            b.OnButtonClick += delegate { try { click(); } catch (Exception) { } };
            Add(b);
            return b;
        }

        private void Well(float x, int w, string key)
        {
            var fill = PellenorUI.Col("inset", 0.55f);
            var clear = new Vector4(0, 0, 0, 0);
            // The key passed to MakeV combines the well name, its width and its fill, so wells
            // that differ in any of these get different keys.
            var img = new UIImage(PellenorSkin.MakeV(key + "/" + w + PellenorSkin.Key(fill), w, 157, buf =>
                PellenorSkin.Box(buf, w, 157, 0, 0, w, 157, 8, 8, 8, 8, fill, clear)));
            img.SetSize(w, 157);
            img.Position = new Vector2(x, 6);
            Add(img);
        }

        private UILabel Label(float x, float y, float w)
        {
            var l = new UILabel { Position = new Vector2(x, y), Size = new Vector2(w, 18), CaptionStyle = Style("text", 9), Alignment = TextAlignment.Center | TextAlignment.Middle };
            Add(l);
            return l;
        }

        public UIMakeoverEOD(UIEODController controller) : base(controller)
        {
            // With no lot, Vm and Me stay null; Me is also null when the active entity is not an
            // avatar, and later steps check for that.
            Vm = controller.Lot?.vm;
            Me = controller.Lot?.ActiveEntity as VMAvatar;
            if (Me != null)
            {
                OldGender = Me.GetPersonData(VMPersonDataVariable.Gender);
                OldSkin = Me.SkinTone; OldHead = Me.HeadOutfit; OldBody = Me.BodyOutfit; OldDaywear = Me.DefaultSuits.Daywear;
                // Any nonzero gender value counts as female; Try writes back exactly 1 or 0.
                bool female = OldGender != 0;
                Look = new PellenorStaff.Look
                {
                    Female = female, Skin = (int)OldSkin,
                    Head = Math.Max(0, Array.IndexOf(PellenorStaff.Heads(female), OldHead?.ID ?? 0UL)),
                    Body = Math.Max(0, Array.IndexOf(PellenorStaff.Bodies(female), OldBody?.ID ?? 0UL)),
                };
                // If the look built from the sim is still not valid, the default look is used
                // instead.
                if (!PellenorStaff.Valid(Look)) Look = default(PellenorStaff.Look);
            }

            Well(18, 84, "mirrorwell1");
            Man = Btn(new UIButton(PellenorUI.FlatButton(32, 26, 6, "gender-male", 18)), 26, 14, PellenorLive.S("cashier.man", "Man"), delegate { SetGender(false); });
            Woman = Btn(new UIButton(PellenorUI.FlatButton(32, 26, 6, "gender-female", 18)), 62, 14, PellenorLive.S("cashier.woman", "Woman"), delegate { SetGender(true); });
            for (int i = 0; i < 3; i++)
            {
                // A separate copy of i for each delegate: a for-loop variable is shared, so
                // without k every click would see the final value 3.
                int k = i;
                Skins[i] = Btn(new UIButton(PellenorUI.FlatButton(22, 26, 6, null, 0)), 26 + i * 25, 45, PellenorStaff.SkinNames[i], delegate { Look.Skin = k; Try(); });
            }

            // the mirror: the whole sim in the middle, a row of arrows for the head and one for the outfit
            Well(110, 384, "mirrorwell2");
            Btn(new UIButton(PellenorUI.FlatButton(24, 26, 6, "chevron-left", 16)), 220, 30, PellenorLive.S("cashier.head", "Heads"), delegate { Step(true, -1); });
            HeadLabel = Label(248, 34, 200);
            Btn(new UIButton(PellenorUI.FlatButton(24, 26, 6, "chevron-right", 16)), 452, 30, PellenorLive.S("cashier.head", "Heads"), delegate { Step(true, 1); });
            Btn(new UIButton(PellenorUI.FlatButton(24, 26, 6, "chevron-left", 16)), 220, 90, PellenorLive.S("cashier.wear", "Outfits"), delegate { Step(false, -1); });
            BodyLabel = Label(248, 94, 200);
            Btn(new UIButton(PellenorUI.FlatButton(24, 26, 6, "chevron-right", 16)), 452, 90, PellenorLive.S("cashier.wear", "Outfits"), delegate { Step(false, 1); });

            Accept = Btn(PellenorUI.WordButton(PellenorLive.S("makeover.accept", "Done"), 88, 28, "check"), 502, 14,
                PellenorLive.S("makeover.accept.tip", "Keep this look"), Send);
            Close = Btn(PellenorUI.WordButton(PellenorLive.S("makeover.close", "Close"), 88, 28, "x"), 502, 50,
                PellenorLive.S("makeover.close.tip", "Keep your old look"), Leave);

            // Clears the controller's time and message text, then opens a tall, full-length panel
            // with no tips, timer or buttons of its own.
            controller.EODTime = "";
            controller.EODMessage = "";
            controller.ShowEODMode(new EODLiveModeOpt
            {
                Height = EODHeight.Tall, Length = EODLength.Full,
                Tips = EODTextTips.None, Timer = EODTimer.None, Buttons = EODButtons.None,
                Expandable = false, Expanded = false,
            });
            // Sets the initial selection and counters from the Look built above.
            Refresh();
        }

        /// <summary>
        /// These index the list for the current sex, so Head and Body must be in range; SetGender
        /// resets them and Step wraps them for that reason.
        /// </summary>
        private ulong HeadId { get { return PellenorStaff.Heads(Look.Female)[Look.Head]; } }
        private ulong BodyId { get { return PellenorStaff.Bodies(Look.Female)[Look.Body]; } }

        private void SetGender(bool female)
        {
            if (Look.Female == female) return;
            Look.Female = female;
            // The other sex's lists may be shorter, so both indices go back to the first entry.
            Look.Head = 0; Look.Body = 0;
            Try();
        }

        /// <summary>The next or previous head or outfit, round the list.</summary>
        private void Step(bool head, int by)
        {
            int n = head ? PellenorStaff.Heads(Look.Female).Length : PellenorStaff.Bodies(Look.Female).Length;
            // Adding n keeps the left operand non-negative, because C# % keeps the sign of the
            // dividend: with n = 5, Head 0 stepped by -1 gives (0 - 1 + 5) % 5 = 4, and Head 4
            // stepped by 1 gives 0.
            if (head) Look.Head = (Look.Head + by + n) % n; else Look.Body = (Look.Body + by + n) % n;
            Try();
        }

        /// <summary>Puts the picked look on the sim: the mirror shows the player as they would be.</summary>
        private void Try()
        {
            try { HITVM.Get().PlaySoundEvent(UISounds.Click); } catch (Exception) { }
            // In preview mode, or with no sim or an invalid look, the sim is left unchanged, but
            // the labels still refresh.
            if (Me != null && !EODController.PellenorPreview && PellenorStaff.Valid(Look))
            {
                Me.SetPersonData(VMPersonDataVariable.Gender, (short)(Look.Female ? 1 : 0));
                Me.SkinTone = (CYVEFEN.Vitaboy.AppearanceType)Look.Skin;
                Me.BodyOutfit = new VMOutfitReference(BodyId);
                Me.HeadOutfit = new VMOutfitReference(HeadId);
            }
            Refresh();
        }

        /// <summary>Puts back the look the sim had when the mirror opened, unless the makeover went through.</summary>
        public void Restore()
        {
            // After a completed makeover, or with no sim, the current look is kept.
            if (Done || Me == null) return;
            Me.SetPersonData(VMPersonDataVariable.Gender, OldGender);
            Me.SkinTone = OldSkin; Me.HeadOutfit = OldHead; Me.BodyOutfit = OldBody; Me.DefaultSuits.Daywear = OldDaywear;
        }

        private void Send()
        {
            // Returns silently in these cases. A valid look is sent as the two encoded values
            // LookA and LookB; this neither sets Done nor closes the panel.
            if (Vm == null || Me == null || EODController.PellenorPreview || !PellenorStaff.Valid(Look)) return;
            Vm.SendCommand(new VMNetPellenorMakeoverCmd { LookA = PellenorStaff.EncodeA(Look), LookB = PellenorStaff.EncodeB(Look) });
        }

        public override void OnClose()
        {
            // Closing from the controller's side also runs Restore and Dismiss.
            Leave();
        }

        /// <summary>The player closes the mirror: the old look back, and it stays shut while they sit.</summary>
        private void Leave()
        {
            // The old look has to go back on before the panel shuts, while Me and the saved values
            // are still at hand.
            Restore();
            PellenorMakeoverPanel.Dismiss();
            EODController.CloseEOD();
        }

        private void Refresh()
        {
            Man.Selected = !Look.Female; Woman.Selected = Look.Female;
            for (int i = 0; i < 3; i++) Skins[i].Selected = Look.Skin == i;
            // Counters are one-based: index 0 of a six-entry list shows "Heads 1/6".
            HeadLabel.Caption = PellenorLive.S("cashier.head", "Heads") + " " + (Look.Head + 1) + "/" + PellenorStaff.Heads(Look.Female).Length;
            BodyLabel.Caption = PellenorLive.S("cashier.wear", "Outfits") + " " + (Look.Body + 1) + "/" + PellenorStaff.Bodies(Look.Female).Length;
            // Without a sim there is nothing to send, so the accept button is disabled.
            Accept.Disabled = Me == null;
            EODController.EODMessage = "";
        }

        public override void PreDraw(UISpriteBatch batch)
        {
            base.PreDraw(batch);
            if (!Visible) return;
            // The picture must be prepared here, before Draw asks GetWhole for it; failures only
            // leave the mirror empty.
            try { PellenorHeadRender.EnsureWhole(batch, HeadId, BodyId, Look.Skin); }
            catch (Exception) { }
        }

        public override void Draw(UISpriteBatch batch)
        {
            base.Draw(batch);
            if (!Visible) return;
            try
            {
                var px = TextureGenerator.GetPxWhite(batch.GraphicsDevice);
                for (int i = 0; i < 3; i++)
                    DrawLocalTexture(batch, px, null, Skins[i].Position + new Vector2(4, 6), new Vector2(14, 14), SkinCol[i]);
                var whole = PellenorHeadRender.GetWhole(HeadId, BodyId, Look.Skin);
                if (whole != null)
                {
                    // The height is fixed at 140 and the width follows the picture's aspect: a
                    // 100×200 picture gives w = 70. The scale is passed as target size over
                    // texture size.
                    float h = 140f, w = h * whole.Width / whole.Height;
                    DrawLocalTexture(batch, whole, null, new Vector2(ViewX + (ViewW - w) / 2, 14), new Vector2(w / whole.Width, h / whole.Height));
                }
            }
            catch (Exception) { }
        }
    }
}
