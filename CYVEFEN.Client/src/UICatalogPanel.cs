using System;
using System.Collections.Generic;
using CYVEFEN.Client.UI.Controls;
using CYVEFEN.Client.UI.Controls.Catalog;
using CYVEFEN.Client.UI.Framework;
using CYVEFEN.Client.UI.Panels.LotControls;
using CYVEFEN.Common.Rendering.Framework.Model;
using CYVEFEN.LotView.Model;
using CYVEFEN.SimAntics;
using Microsoft.Xna.Framework;

namespace CYVEFEN.Client.UI.Panels
{
    /// <summary>
    /// What buy and build mode share: a row of category buttons (a category without tiles has its button hidden), the
    /// catalogue's grid (Catalog) with its page arrows and page slider, and ObjLimitLabel (how many objects the lot
    /// holds). Choosing a tile hands it to the lot control: an object to the hand (UILotControl.ObjectHolder), a tool
    /// as the lot control's CustomControl.
    /// </summary>
    public abstract class UICatalogPanel : UICachedContainer
    {
        public UIGridViewer Catalog;
        public UILabel ObjLimitLabel;
        /// <summary>The category shown, or -1.</summary>
        public int Category = -1;

        protected UIUCP Ucp;
        protected UIButton PageBack, PageNext;
        protected UISlider PageSlider;
        private List<KeyValuePair<UIButton, int>> Categories = new List<KeyValuePair<UIButton, int>>();
        private float SliderWas = -1;
        private int Objects = -1;

        protected UICatalogPanel(UIUCP ucp)
        {
            Ucp = ucp;
            Size = new Vector2(1010, 160);
            Catalog = new UIGridViewer { Position = new Vector2(262, 17) };
            Catalog.OnItemClick += Clicked;
            Add(Catalog);
            PageBack = Button("<", 224, 38, 28, 84);
            PageBack.OnButtonClick += b => Catalog.Page--;
            PageNext = Button(">", 964, 38, 28, 84);
            PageNext.OnButtonClick += b => Catalog.Page++;
            PageSlider = new UISlider { MaxValue = 0, Position = new Vector2(489, 141) };
            PageSlider.Texture = PellenorSkin.SliderH(12, 4f, PellenorUI.Col("text", 0.18f), PellenorUI.Col("text"), PellenorUI.Col("accent"));
            PageSlider.SetSize(32, 12);
            Add(PageSlider);
            ObjLimitLabel = new UILabel { Position = new Vector2(12, 136), Size = new Vector2(196, 14), Caption = "" };
            Add(ObjLimitLabel);
        }

        /// <summary>A plain button of this panel (the layout draws its own over it).</summary>
        protected UIButton Button(string caption, float x, float y, int w, int h)
        {
            var b = new UIButton(PellenorUI.FlatButton(w, h, 8, null, 18)) { Caption = caption, Position = new Vector2(x, y) };
            Add(b);
            return b;
        }

        /// <summary>The button that shows a category.</summary>
        protected UIButton CategoryButton(int category, string caption, float x, float y)
        {
            var b = Button(caption, x, y, 36, 36);
            // The layout hides the caption and draws an icon: the name stays as the tooltip.
            b.Tooltip = caption;
            b.OnButtonClick += e => ShowCategory(category);
            Categories.Add(new KeyValuePair<UIButton, int>(b, category));
            return b;
        }

        /// <summary>The first category of this panel that has tiles, or -1.</summary>
        public int FirstShown()
        {
            foreach (var c in Categories) if (HasTiles(c.Value)) return c.Value;
            return -1;
        }

        protected virtual bool HasTiles(int category)
        {
            var cat = UICatalog.Catalog;
            return category >= 0 && category < cat.Length && cat[category] != null && cat[category].Count > 0;
        }

        /// <summary>Shows a category's tiles from the first page.</summary>
        public virtual void ShowCategory(int category)
        {
            Category = category;
            var tiles = new List<UIGridViewerItem>();
            var cat = UICatalog.Catalog;
            if (category >= 0 && category < cat.Length && cat[category] != null)
            {
                foreach (var el in cat[category])
                {
                    var price = el.Item.Price > 0 ? "\n$" + el.Item.Price : "";
                    tiles.Add(new UIGridViewerItem
                    {
                        Data = el,
                        Text = el.Item.Name + price,
                        Thumb = el.Special == null ? UICatalogItem.Thumbnail(el.Item.GUID) : null
                    });
                }
            }
            Catalog.Items = tiles;
        }

        /// <summary>Opens the category at the page of the first tile that matches and chooses it; false if none does.</summary>
        public bool ShowInCatalogue(int category, Predicate<UICatalogElement> match)
        {
            var cat = UICatalog.Catalog;
            if (category < 0 || category >= cat.Length || cat[category] == null) return false;
            int at = cat[category].FindIndex(match);
            if (at < 0) return false;
            ShowCategory(category);
            Catalog.Page = at / Catalog.PerPage;
            Choose(cat[category][at]);
            return true;
        }

        protected virtual void Clicked(UIGridViewerItem item)
        {
            Choose(item.Data as UICatalogElement);
        }

        /// <summary>
        /// Hands a tile to the lot control, letting go of what it held: an object to buy to the hand, a tool as its
        /// CustomControl.
        /// </summary>
        public virtual void Choose(UICatalogElement el)
        {
            var lot = Ucp.Lot;
            if (el == null || lot == null) return;
            Ucp.PellenorUnpick();
            if (el.Special == null) lot.ObjectHolder?.BuyNew(el.Item.GUID);
            else if (el.Special.Control != null)
                lot.CustomControl = (UICustomLotControl)Activator.CreateInstance(el.Special.Control, lot.vm, lot.World, lot, el.Special.Parameters);
            Catalog.Selected = el;
        }

        /// <summary>A tile stays chosen while the hand or the tool it gave is still held.</summary>
        protected virtual bool StillChosen(object data)
        {
            var lot = Ucp.Lot;
            return lot?.ObjectHolder?.Holding != null || lot?.CustomControl != null;
        }

        public override void Update(UpdateState state)
        {
            base.Update(state);
            if (Catalog.Selected != null && !StillChosen(Catalog.Selected)) Catalog.Selected = null;
            foreach (var c in Categories)
            {
                bool show = HasTiles(c.Value), on = c.Value == Category;
                if (c.Key.Visible != show) c.Key.Visible = show;
                if (c.Key.Selected != on) c.Key.Selected = on;
            }
            // The slider follows the pages, and the pages a slider the player moved.
            if (PageSlider.MaxValue != Catalog.PageCount - 1) PageSlider.MaxValue = Catalog.PageCount - 1;
            if (PageSlider.Value != SliderWas) Catalog.Page = (int)Math.Round(PageSlider.Value);
            PageSlider.Value = Catalog.Page;
            SliderWas = PageSlider.Value;
            if (PageSlider.Visible != Catalog.PageCount > 1) PageSlider.Visible = Catalog.PageCount > 1;
            if (PageBack.Disabled != (Catalog.Page == 0)) PageBack.Disabled = Catalog.Page == 0;
            if (PageNext.Disabled != (Catalog.Page >= Catalog.PageCount - 1)) PageNext.Disabled = Catalog.Page >= Catalog.PageCount - 1;
            var vm = Ucp.Game?.vm;
            int n = vm == null ? 0 : CountObjects(vm);
            if (n != Objects)
            {
                Objects = n;
                ObjLimitLabel.Caption = n + (n == 1 ? " object" : " objects") + " on this lot";
            }
        }

        /// <summary>The objects standing on the lot (a multitile one once).</summary>
        private static int CountObjects(VM vm)
        {
            int n = 0;
            foreach (var e in vm.Entities)
            {
                if (e is VMAvatar || e.Dead || e.GhostImage || e.Position == LotTilePos.OUT_OF_WORLD) continue;
                if ((e.MultitileGroup?.BaseObject ?? e) == e) n++;
            }
            return n;
        }
    }
}
