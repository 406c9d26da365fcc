using System.Collections.Generic;
using CYVEFEN.Client.UI.Controls;
using CYVEFEN.Client.UI.Controls.Catalog;
using CYVEFEN.Common.Rendering.Framework.Model;
using CYVEFEN.SimAntics.Model;
using CYVEFEN.Server.Protocol.Electron.Packets;
using Microsoft.Xna.Framework;
using Ninject;

namespace CYVEFEN.Client.UI.Panels
{
    /// <summary>
    /// The buy mode panel above the bottom bar (layout section buypanel1024): the catalogue by kind of thing, and the
    /// inventory tab. The inventory lists the player's objects held in the lot's inventory (a click takes one to place
    /// it back) and the item stacks the city keeps for the player, asked of the city server when the tab opens. While a
    /// placed object is held, the inventory button sends it to the inventory.
    /// </summary>
    public class UIBuyMode : UICatalogPanel
    {
        /// <summary>The inventory tab's number in Category (past the catalogue's 30).</summary>
        public const int InventoryTab = 30;

        public UIButton SeatingButton, SurfacesButton, DecorativeButton, ElectronicsButton, AppliancesButton, SkillButton,
            LightingButton, MiscButton, PetsButton, InventoryButton;
        public UIButton ProductCatalogPreviousPageButton { get { return PageBack; } }
        public UIButton ProductCatalogNextPageButton { get { return PageNext; } }
        public UISlider ProductCatalogSlider { get { return PageSlider; } }

        /// <summary>The item stacks of the city's last answer.</summary>
        public List<InventoryDisplayItem> Stacks = new List<InventoryDisplayItem>();
        private string Shown = "";

        public UIBuyMode(UIUCP ucp) : base(ucp)
        {
            SeatingButton = CategoryButton(12, "Seating", 12, 34);
            SurfacesButton = CategoryButton(13, "Surfaces", 52, 34);
            DecorativeButton = CategoryButton(14, "Decorative", 92, 34);
            ElectronicsButton = CategoryButton(15, "Electronics", 132, 34);
            AppliancesButton = CategoryButton(16, "Appliances", 12, 80);
            SkillButton = CategoryButton(17, "Skill", 52, 80);
            LightingButton = CategoryButton(18, "Lighting", 92, 80);
            MiscButton = CategoryButton(19, "Misc", 132, 80);
            PetsButton = CategoryButton(20, "Pets", 172, 34);
            InventoryButton = CategoryButton(InventoryTab, "Inv", 172, 80);
            InventoryButton.OnButtonClick += b => Ucp.Lot?.ObjectHolder?.SendToInventory();
            CYVEFENFacade.Kernel.Get<Network.Network>().OnInventoryResponse += Answered;
            PellenorUI.RegisterAs(this, "buypanel1024");
        }

        protected override bool HasTiles(int category)
        {
            return category == InventoryTab || base.HasTiles(category);
        }

        /// <summary>Shows a category, or the inventory tab (and asks the city for the player's item stacks).</summary>
        public override void ShowCategory(int category)
        {
            if (category != InventoryTab)
            {
                base.ShowCategory(category);
                return;
            }
            Category = InventoryTab;
            Shown = "";
            Catalog.Items = InventoryTiles();
            CYVEFENFacade.Kernel.Get<Network.Network>().CityClient.Write(new InventoryRequest { Type = InventoryRequestType.GET_ITEMS });
        }

        /// <summary>The city's answer: its item stacks as rows of the inventory (IconColor read as 0xRRGGBB, opaque).</summary>
        private void Answered(InventoryResponse response)
        {
            if (!response.Success) return;
            var stacks = new List<InventoryDisplayItem>();
            foreach (var i in response.Items)
            {
                var c = i.IconColor;
                var colour = new Color((byte)(c >> 16), (byte)(c >> 8), (byte)c);
                stacks.Add(new InventoryDisplayItem(i.Name ?? "", i.Quantity, i.Description ?? "", colour, i.IconText ?? "", i.Slot));
            }
            Stacks = stacks;
            Shown = "";
        }

        /// <summary>The objects of the lot's inventory, then the city's item stacks.</summary>
        private List<UIGridViewerItem> InventoryTiles()
        {
            var tiles = new List<UIGridViewerItem>();
            var vm = Ucp.Game.vm;
            foreach (var item in vm.MyInventory)
                // Seeds and produce (tokens, counted in attributes) are no objects to place.
                if (item.AttributeMode == 0) tiles.Add(new UIGridViewerItem { Data = item, Text = item.Name, Thumb = UICatalogItem.Thumbnail(item.GUID) });
            foreach (var stack in Stacks)
                tiles.Add(new UIGridViewerItem { Data = stack, Text = stack.Name, Swatch = stack.IconColor, IconText = stack.IconText, Count = stack.Count });
            Shown = Key();
            return tiles;
        }

        /// <summary>What the inventory tab shows, to see when it changed.</summary>
        private string Key()
        {
            var vm = Ucp.Game.vm;
            var key = new System.Text.StringBuilder();
            foreach (var item in vm.MyInventory) key.Append(item.ObjectPID).Append(',');
            key.Append('|');
            foreach (var s in Stacks) key.Append(s.Slot).Append(':').Append(s.Count).Append(',');
            return key.ToString();
        }

        protected override void Clicked(UIGridViewerItem item)
        {
            var placed = item.Data as VMInventoryItem;
            if (placed == null)
            {
                base.Clicked(item);
                return;
            }
            var lot = Ucp.Lot;
            if (lot == null) return;
            Ucp.PellenorUnpick();
            lot.ObjectHolder?.PlaceFromInventory(placed);
            Catalog.Selected = placed;
        }

        public override void Update(UpdateState state)
        {
            if (Category == InventoryTab && Shown != Key())
            {
                int page = Catalog.Page;
                Catalog.Items = InventoryTiles();
                Catalog.Page = page;
            }
            base.Update(state);
        }
    }
}
