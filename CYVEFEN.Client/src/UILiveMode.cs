using System;
using CYVEFEN.Client.UI.Controls;
using CYVEFEN.Client.UI.Framework;
using CYVEFEN.Client.UI.Panels.EODs;
using CYVEFEN.Common.Rendering.Framework.Model;
using Microsoft.Xna.Framework;

namespace CYVEFEN.Client.UI.Panels
{
    /// <summary>
    /// The live mode panel above the bottom bar (layout section livepanel1024): the place of the object windows.
    /// An open window (UIEODController) gets its area centred above the bar, in a box whose head line shows the
    /// object's message and timer and a close button (UIEOD.OnClose); the box takes the clicks that miss the window's
    /// parts.
    /// PellenorEodTop is the screen y of an open object window's top edge, stamped with PellenorEodTopTick
    /// (Environment.TickCount), which the trade panel keeps above.
    /// </summary>
    public class UILiveMode : UIContainer
    {
        public static float PellenorEodTop;
        public static int PellenorEodTopTick;

        /// <summary>The box's width (x 8..600 of the window's own units) and its head line above the window's top.</summary>
        private const int BoxX = 8, BoxW = 592, HeadH = 30;
        /// <summary>The box's bottom below the window's top: 10 under the last wells of a normal or tall window.</summary>
        private const int NormalBottom = 126, TallBottom = 173;
        /// <summary>The gap between the box and the bottom of the screen, as the buy and build panels keep.</summary>
        private const int BarGap = 54;

        private UIEOD EOD;
        private UIImage EODBox;
        private UILabel EODMessage, EODTime;
        private UIButton EODClose;
        private string BoxKey = "";

        public UILiveMode()
        {
            EODBox = new UIImage { Visible = false };
            EODBox.BlockInput();
            Add(EODBox);
            EODMessage = new UILabel { Visible = false, Alignment = TextAlignment.Left | TextAlignment.Middle };
            Add(EODMessage);
            EODTime = new UILabel { Visible = false, Alignment = TextAlignment.Right | TextAlignment.Middle };
            Add(EODTime);
            EODClose = new UIButton(PellenorUI.MakeButton(20, 20, 8, "x", 12)) { Tooltip = "Close", Visible = false };
            EODClose.OnButtonClick += b => EOD?.OnClose();
            Add(EODClose);
            PellenorUI.RegisterAs(this, "livepanel1024");
        }

        /// <summary>Shows the window in its area (or lays it out again after it asked for another).</summary>
        public void ShowEOD(UIEOD eod)
        {
            if (EOD != eod)
            {
                if (EOD != null) Remove(EOD);
                EOD = eod;
                Add(eod);
            }
            Place();
        }

        /// <summary>Takes the window away, with its box.</summary>
        public void HideEOD(UIEOD eod)
        {
            if (EOD != eod) return;
            Remove(eod);
            EOD = null;
            EODBox.Visible = EODMessage.Visible = EODTime.Visible = EODClose.Visible = false;
            PellenorEodTop = 0;
        }

        public override void Update(UpdateState state)
        {
            if (EOD != null) Place();
            base.Update(state);
        }

        /// <summary>Centres the box above the bar, the window inside it, and stamps the box's top.</summary>
        private void Place()
        {
            var screen = UIScreen.Current;
            if (screen == null || EOD == null) return;
            var mode = EOD.EODController.Mode;
            int bottom = mode != null && mode.Height == EODHeight.Tall ? TallBottom : NormalBottom;
            int h = HeadH + bottom;
            var top = new Vector2((float)Math.Floor((screen.ScreenWidth - BoxW) / 2f), screen.ScreenHeight - BarGap - h);
            // The window's own top left, in this panel's units.
            var origin = (top + new Vector2(-BoxX, HeadH) - LocalPoint(Vector2.Zero)) / ScreenScale;
            EOD.Position = origin;
            var box = origin + new Vector2(BoxX, -HeadH);
            EODBox.Position = box;
            string key = h + "/" + PellenorLive.Version + "/" + PellenorUI.Version;
            if (key != BoxKey)
            {
                BoxKey = key;
                float r = 10;
                PellenorSkin.Apply(EODBox, PellenorSkin.Panel(r, r, r, r, PellenorUI.Col("body", 0.92f), PellenorUI.Col("edge", 1f), 1f), r, BoxW, h);
                var style = TextStyle.DefaultLabel.Clone();
                style.Size = 9;
                style.Shadow = false;
                style.Color = PellenorSkin.Solid(PellenorUI.Col("text"));
                EODMessage.CaptionStyle = style;
                EODTime.CaptionStyle = style;
            }
            EODMessage.Position = box + new Vector2(18, 0);
            EODMessage.Size = new Vector2(BoxW - 36, HeadH);
            EODTime.Position = EODMessage.Position;
            EODTime.Size = EODMessage.Size - new Vector2(24, 0);
            EODClose.Position = box + new Vector2(BoxW - 28, (HeadH - 20) / 2);
            var ctl = EOD.EODController;
            if (EODMessage.Caption != ctl.EODMessage) EODMessage.Caption = ctl.EODMessage;
            if (EODTime.Caption != ctl.EODTime) EODTime.Caption = ctl.EODTime;
            EODBox.Visible = EODMessage.Visible = EODTime.Visible = EODClose.Visible = true;
            PellenorEodTop = top.Y;
            PellenorEodTopTick = Environment.TickCount;
        }
    }
}
