using System.Collections.Generic;
using CYVEFEN.Client.UI.Controls;
using CYVEFEN.Client.UI.Framework;
using CYVEFEN.Common.Rendering.Framework.Model;
using CYVEFEN.SimAntics;
using CYVEFEN.SimAntics.Engine;
using CYVEFEN.SimAntics.NetPlay.Model.Commands;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace CYVEFEN.Client.UI.Panels
{
    /// <summary>
    /// The pie menu: what the player's sim is offered on an object or a sim (VMPieMenu.Build), a small list of buttons
    /// at the mouse under a line with the object's hover text (VMPieMenu.Hover) or its name. A pick sends it to the lot
    /// as a VMNetInteractionCmd, which the VM's driver runs at its next tick, and closes the menu; a click anywhere
    /// else closes it.
    /// </summary>
    public class UIPieMenu : UIContainer
    {
        private const int ItemWidth = 170, ItemHeight = 24, TitleHeight = 20;

        private UILotControl Lot;
        /// <summary>The object the menu is on.</summary>
        private VMEntity Obj;
        /// <summary>The line above the entries: the hover text, else the object's name.</summary>
        public string Title;
        public List<UIButton> Buttons = new List<UIButton>();
        private bool WasDown = true;

        public UIPieMenu(UILotControl lot, VMEntity obj, List<VMPieMenuInteraction> entries, string hover)
        {
            Lot = lot;
            Obj = obj;
            Title = hover ?? obj.Name;
            int y = TitleHeight + 2;
            foreach (var entry in entries)
            {
                var pick = entry;
                var button = PellenorUI.WordButton(entry.Name, ItemWidth, ItemHeight);
                button.Position = new Vector2(0, y);
                button.OnButtonClick += b => Pick(pick);
                Add(button);
                Buttons.Add(button);
                y += ItemHeight + 2;
            }
            float w = System.Math.Max(ItemWidth, TextStyle.DefaultLabel.MeasureString(Title).X + 10);
            Size = new Vector2(w, y);
        }

        /// <summary>Sends the pick for the player's sim and closes the menu.</summary>
        public void Pick(VMPieMenuInteraction entry)
        {
            // A bench's "Bring an object..." opens the crafter's dialog.
            if (entry.ID == 255 && entry.Param0 == PellenorCraft.BringParam)
            {
                var crafter = PellenorCraft.CrafterOnLot(Lot.vm);
                if (crafter != null) PellenorCraftDialog.Show(Lot.vm, crafter.PersistID);
                Lot.ClosePie();
                return;
            }
            // A post's "Cashier" (or Maid, Gardener, Chef) opens its hiring panel; a table's "Chef's table: ..."
            // gives that stove's chef this table.
            if (entry.ID == 255 && entry.Param0 == PellenorCashierPanel.MenuParam)
            {
                Lot.ClosePie();
                PellenorCashierPanel.Open(Lot, entry.Callee);
                return;
            }
            if (entry.ID == 255 && entry.Param0 == PellenorCashierPanel.TableParam)
            {
                Lot.vm.SendCommand(new VMNetPellenorChefTableCmd { Stove = entry.Callee.ObjectID, Surface = Obj.ObjectID });
                Lot.ClosePie();
                return;
            }
            Lot.vm.SendCommand(new VMNetInteractionCmd { ObjectID = entry.Callee.ObjectID, Interaction = entry.ID });
            Lot.ClosePie();
        }

        public override bool HitTest(Vector2 local)
        {
            return InSize(local);
        }

        public override void Update(UpdateState state)
        {
            base.Update(state);
            // A press anywhere but on the menu (on a panel, say) closes it.
            bool down = state.MouseState.LeftButton == ButtonState.Pressed;
            if (down && !WasDown && !InSize(GetMousePosition(state.MouseState))) Lot.ClosePie();
            WasDown = down;
        }

        public override void Draw(UISpriteBatch batch)
        {
            DrawLocalRect(batch, Vector2.Zero, new Vector2(Size.X, TitleHeight), new Color(0, 0, 0, 190));
            DrawLocalString(batch, Title, new Vector2(5, 3), TextStyle.DefaultLabel, Color.White);
            base.Draw(batch);
        }
    }
}
