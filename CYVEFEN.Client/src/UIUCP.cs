using System;
using System.Globalization;
using CYVEFEN.Client.UI.Controls;
using CYVEFEN.Client.UI.Controls.Catalog;
using CYVEFEN.Client.UI.Framework;
using CYVEFEN.Client.UI.Panels.LotControls;
using CYVEFEN.Client.UI.Screens;
using CYVEFEN.Common.Rendering.Framework.Model;
using CYVEFEN.LotView.Model;
using CYVEFEN.SimAntics;
using Microsoft.Xna.Framework;

namespace CYVEFEN.Client.UI.Panels
{
    /// <summary>
    /// The bottom bar (CoreGameScreen.ucp, layout section ucp): the live, buy and build mode buttons, each showing its
    /// mode's panel above the bar (in DynamicOverlay), the player's money and the game clock, and the bar's own
    /// actions the layout's buttons call: the wall mode, the eyedropper, undo and redo, and the lot's page. It keeps
    /// the game's title ("Lot name - N") current. (The keys the buttons' tips name are taken by the lot control.)
    /// </summary>
    public class UIUCP : UICachedContainer
    {
        public UIButton LiveModeButton, BuyModeButton, BuildModeButton;
        public UILabel MoneyText, TimeText;
        public UILiveMode LivePanel;
        public UIBuyMode BuyPanel;
        public UIBuildMode BuildPanel;
        /// <summary>The page of the lot, once opened.</summary>
        public UIHousePage LotPage;
        /// <summary>The mode shown: 0 none, 1 live, 2 buy, 3 build.</summary>
        public int CurrentPanel;

        /// <summary>The wall mode while there is no lot control to hold it: 0 down, 1 cutaway, 2 up, 3 roof.</summary>
        private int Walls = 1;

        public UIUCP(CoreGameScreen game)
        {
            Game = game;
            UICatalog.Init();
            float y = GlobalSettings.Default.GraphicsHeight - 44;
            LiveModeButton = ModeButton("Live", 1, 10, y);
            BuyModeButton = ModeButton("Buy", 2, 50, y);
            BuildModeButton = ModeButton("Build", 3, 90, y);
            MoneyText = new UILabel { Position = new Vector2(140, y + 8), Size = new Vector2(100, 20), Caption = "" };
            Add(MoneyText);
            TimeText = new UILabel { Position = new Vector2(240, y + 8), Size = new Vector2(80, 20), Caption = "" };
            Add(TimeText);
            LivePanel = new UILiveMode();
            BuyPanel = new UIBuyMode(this);
            BuildPanel = new UIBuildMode(this);
            foreach (var panel in new UIElement[] { LivePanel, BuyPanel, BuildPanel })
            {
                panel.Visible = false;
                DynamicOverlay.Add(panel);
            }
            PellenorUI.RegisterAs(this, "ucp");
            SetPanel(1);
        }

        public CoreGameScreen Game { get; private set; }

        /// <summary>The lot's control, once the screen has one.</summary>
        public UILotControl Lot
        {
            get { return Game?.LotControl; }
        }

        private UIButton ModeButton(string caption, int mode, float x, float y)
        {
            // The layout hides the caption and draws an icon: the name stays as the tooltip.
            var b = new UIButton(PellenorUI.FlatButton(36, 36, 8, null, 18)) { Caption = caption, Tooltip = caption, Position = new Vector2(x, y) };
            b.OnButtonClick += e => SetPanel(mode);
            Add(b);
            return b;
        }

        /// <summary>
        /// Shows a mode's panel above the bar and hides the others. Leaving buy or build mode lets go of what the hand or
        /// a tool held.
        /// </summary>
        public void SetPanel(int mode)
        {
            if (mode != CurrentPanel && (CurrentPanel == 2 || CurrentPanel == 3)) PellenorUnpick();
            CurrentPanel = mode;
            LivePanel.Visible = mode == 1;
            BuyPanel.Visible = mode == 2;
            BuildPanel.Visible = mode == 3;
            if (mode == 2 && BuyPanel.Category < 0) BuyPanel.ShowCategory(BuyPanel.FirstShown());
            if (mode == 3 && BuildPanel.Category < 0) BuildPanel.ShowCategory(BuildPanel.FirstShown());
            LiveModeButton.Selected = mode == 1;
            BuyModeButton.Selected = mode == 2;
            BuildModeButton.Selected = mode == 3;
        }

        /// <summary>The wall mode: -1 outside a lot, else 0 down, 1 cutaway, 2 up, 3 roof.</summary>
        public int PellenorWalls
        {
            get
            {
                if (Game?.vm == null) return -1;
                return Lot != null ? Lot.WallsMode : Walls;
            }
        }

        public void PellenorSetWalls(int mode)
        {
            Walls = Math.Max(0, Math.Min(3, mode));
            if (Lot != null) Lot.WallsMode = Walls;
        }

        /// <summary>Whether the eyedropper is waiting for a click on the lot.</summary>
        public bool PellenorPicking
        {
            get { return Lot?.PellenorPick?.Active == true; }
        }

        public void PellenorPickToggle()
        {
            Lot?.PellenorPick?.Toggle();
        }

        public void PellenorPickStop()
        {
            Lot?.PellenorPick?.Stop();
        }

        /// <summary>Lets go of what is in hand: the held object, the tool, and the catalogue tile chosen for them.</summary>
        public void PellenorUnpick()
        {
            var lot = Lot;
            if (lot?.ObjectHolder?.Holding != null) lot.ObjectHolder.PellenorDrop();
            if (lot?.CustomControl != null)
            {
                lot.CustomControl.Release();
                lot.CustomControl = null;
            }
            BuyPanel.Catalog.Selected = null;
            BuildPanel.Catalog.Selected = null;
        }

        /// <summary>
        /// Opens buy (2) or build (3) mode at the category and page of the first tile that matches, and chooses it; false
        /// when nothing matches.
        /// </summary>
        public bool PellenorShowInCatalogue(int mode, int category, Predicate<UICatalogElement> match)
        {
            if (mode != 2 && mode != 3) return false;
            SetPanel(mode);
            return mode == 2 ? BuyPanel.ShowInCatalogue(category, match) : BuildPanel.ShowInCatalogue(category, match);
        }

        /// <summary>Whether there is a step to undo (or do again): only in buy and build mode.</summary>
        public bool PellenorCanUndo
        {
            get { return (CurrentPanel == 2 || CurrentPanel == 3) && PellenorUndo.CanUndo; }
        }

        public bool PellenorCanRedo
        {
            get { return (CurrentPanel == 2 || CurrentPanel == 3) && PellenorUndo.CanRedo; }
        }

        /// <summary>Undoes (or does again) the player's last step in buy or build mode, letting go of what is in hand first.</summary>
        public void PellenorUndoClick(bool redo)
        {
            if (CurrentPanel != 2 && CurrentPanel != 3 || Game?.vm == null) return;
            PellenorUnpick();
            if (redo) PellenorUndo.Redo(Game.vm);
            else PellenorUndo.Undo(Game.vm);
        }

        /// <summary>The id of the lot you are on (0 outside a lot).</summary>
        public uint PellenorLotId
        {
            get { return Game?.vm?.TSOState.LotID ?? 0; }
        }

        /// <summary>Whether the lot's view is shown.</summary>
        public bool PellenorLotView
        {
            get { return Lot != null && Lot.Visible; }
        }

        /// <summary>Opens the page of the lot you are on.</summary>
        public void PellenorLotPage()
        {
            if (LotPage == null)
            {
                LotPage = new UIHousePage(this);
                (Parent ?? this).Add(LotPage);
            }
            LotPage.Visible = true;
        }

        /// <summary>The people on the lot: the sims that are players (staff are not counted).</summary>
        public static int PeopleHere(VM vm)
        {
            int n = 0;
            foreach (var e in vm.Entities)
            {
                if (e is VMAvatar && !e.Dead && e.PersistID != 0 && e.Position != LotTilePos.OUT_OF_WORLD) n++;
            }
            return n;
        }

        public override void Update(UpdateState state)
        {
            base.Update(state);
            var vm = Game?.vm;
            if (vm == null) return;
            var me = vm.GetAvatarByPersist(vm.MyUID);
            Set(MoneyText, "$" + (me?.TSOState.Budget.Value ?? 0).ToString("N0", CultureInfo.InvariantCulture));
            int minute = vm.Context.Clock.Minutes % 1440;
            Set(TimeText, (minute / 60).ToString("00") + ":" + (minute % 60).ToString("00"));
            UIGameTitle.PellenorTitle = vm.TSOState.Name + " - " + PeopleHere(vm);
        }

        private static void Set(UILabel label, string text)
        {
            if (label.Caption != text) label.Caption = text;
        }
    }
}
