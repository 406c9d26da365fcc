using System;
using CYVEFEN.Client.UI.Model;
using CYVEFEN.Client.UI.Screens;
using CYVEFEN.Common.Rendering.Framework.Model;
using CYVEFEN.HIT;
using CYVEFEN.LotView.Components;
using CYVEFEN.LotView.Model;
using CYVEFEN.SimAntics;
using CYVEFEN.SimAntics.Model;
using CYVEFEN.SimAntics.Model.Platform;
using CYVEFEN.SimAntics.Model.TSOPlatform;
using CYVEFEN.SimAntics.NetPlay.Model.Commands;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace CYVEFEN.Client.UI.Panels
{
    /// <summary>
    /// Buy mode's hand, fed the lot's mouse by the lot control: it holds a catalogue item to buy, an object of the
    /// inventory to place, or a placed object picked up to move, as a see-through ghost under the mouse (the tile under
    /// it, turned with , and .), and puts it down with a click (VMNetBuyObjectCmd, VMNetPlaceInventoryCmd,
    /// VMNetMoveObjectCmd). A picked-up object can be sold instead (Delete: VMNetDeleteObjectCmd) or sent to the inventory
    /// (VMNetSendToInventoryCmd); Escape lets go. In buy mode, a click on an object of the lot picks it up.
    /// </summary>
    public class UIObjectHolder
    {
        /// <summary>The ghost under the mouse, or null when nothing is held.</summary>
        public VMMultitileGroup Holding;

        private VM vm;
        private UILotControl Parent;
        private uint GUID;
        /// <summary>The placed object being moved, or null.</summary>
        private VMEntity Moving;
        /// <summary>The inventory object being placed, or null.</summary>
        private VMInventoryItem FromInventory;
        private Direction Dir = Direction.NORTH;
        private LotTilePos Spot = LotTilePos.OUT_OF_WORLD;

        public UIObjectHolder(VM vm, LotView.World world, UILotControl parent)
        {
            this.vm = vm;
            Parent = parent;
        }

        /// <summary>What the player buys is given to the lot's owner when the lot is someone else's.</summary>
        public bool DonateMode
        {
            get { return vm.TSOState.OwnerID != 0 && vm.TSOState.OwnerID != vm.MyUID; }
        }

        /// <summary>Holds a new object of the catalogue, to buy where it is put down.</summary>
        public void BuyNew(uint guid)
        {
            PellenorDrop();
            Hold(guid, Direction.NORTH);
        }

        /// <summary>Holds an object of the player's inventory, to place where it is put down.</summary>
        public void PlaceFromInventory(VMInventoryItem item)
        {
            PellenorDrop();
            if (Hold(item.GUID, Direction.NORTH)) FromInventory = item;
        }

        /// <summary>Picks up a placed object to move it: the real one is not drawn while it is held ("hold.hide").</summary>
        public void PickUp(VMEntity obj)
        {
            PellenorDrop();
            var lead = obj.MultitileGroup?.BaseObject ?? obj;
            if (!Hold(lead.Object.OBJ.GUID, lead.Direction)) return;
            Moving = lead;
            Spot = lead.Position;
            HideReal(PellenorLive.F("hold.hide", 1f) > 0f);
        }

        /// <summary>Lets go of what is held, doing nothing with it.</summary>
        public void PellenorDrop()
        {
            HideReal(false);
            if (Holding != null)
            {
                try { Holding.Delete(vm.Context); } catch (Exception) { }
            }
            Holding = null;
            Moving = null;
            FromInventory = null;
            Spot = LotTilePos.OUT_OF_WORLD;
        }

        /// <summary>Sells the object picked up: it is deleted from the lot.</summary>
        public void Sell()
        {
            if (Moving == null) return;
            var obj = Moving;
            PellenorDrop();
            vm.SendCommand(new VMNetDeleteObjectCmd { ObjectID = obj.ObjectID, ObjectPID = obj.PersistID, CleanupAll = true, PellenorRow = PellenorPlantFence.IsBox(obj) });
        }

        /// <summary>
        /// Sends the object picked up to the player's inventory (only the player's own objects go there); false when no
        /// placed object is held.
        /// </summary>
        public bool SendToInventory()
        {
            if (Moving == null) return false;
            var obj = Moving;
            if (obj.PersistID == 0 || (obj.PlatformState as VMTSOObjectState)?.OwnerID != vm.MyUID)
            {
                Refuse(PellenorLive.S("hold.note.notyours", "Only your own things go to your inventory"));
                return true;
            }
            PellenorDrop();
            vm.SendCommand(new VMNetSendToInventoryCmd { ObjectPID = obj.PersistID });
            return true;
        }

        public void MouseDown(UpdateState state)
        {
            if (Holding == null)
            {
                var ucp = (GameFacade.Screens?.CurrentUIScreen as CoreGameScreen)?.ucp;
                if (ucp == null || ucp.CurrentPanel != 2) return;
                var obj = ObjectAt(state);
                if (obj != null) PickUp(obj);
                return;
            }
            Aim(state);
            PutDown();
        }

        public void MouseUp(UpdateState state)
        {
        }

        public void Update(UpdateState state, bool scrolled)
        {
            if (Holding == null) return;
            if (Moving != null && Moving.Dead) { PellenorDrop(); return; }
            if (state.NewKeys.Contains(Keys.Escape)) { PellenorDrop(); return; }
            if (state.NewKeys.Contains(Keys.Delete) && Moving != null) { Sell(); return; }
            if (state.NewKeys.Contains(Keys.OemComma)) Dir = Turn(Dir, -1);
            if (state.NewKeys.Contains(Keys.OemPeriod)) Dir = Turn(Dir, 1);
            Aim(state);
        }

        /// <summary>Makes the ghost of an object; false (nothing held) when the content has no such object.</summary>
        private bool Hold(uint guid, Direction dir)
        {
            var ghost = vm.Context.CreateObjectInstance(guid, LotTilePos.OUT_OF_WORLD, dir, true);
            if (ghost == null) return false;
            foreach (var o in ghost.Objects)
            {
                if (o.WorldUI is ObjectComponent c) c.ForceDynamic = true;
            }
            GUID = guid;
            Dir = dir;
            Holding = ghost;
            return true;
        }

        /// <summary>The middle of the tile under the mouse, on the level in view; the ghost goes there.</summary>
        private void Aim(UpdateState state)
        {
            var world = Parent.World;
            if (world == null) return;
            var tile = world.EstTileAtPosWithScroll(Parent.GetScaledPoint(state.MouseState.Position).ToVector2());
            var level = world.State.Level;
            Spot = LotTilePos.FromBigTile((short)Math.Floor(tile.X), (short)Math.Floor(tile.Y), level);
            Holding.SetVisualPosition(new Vector3(Spot.x / 16f, Spot.y / 16f, (level - 1) * 2.95f), Dir, vm.Context);
        }

        /// <summary>Buys, places or moves what is held to its spot, and lets go of it.</summary>
        private void PutDown()
        {
            var arch = vm.Context.Architecture;
            if (Spot.TileX < 0 || Spot.TileY < 0 || Spot.TileX >= arch.Width || Spot.TileY >= arch.Height) return;
            var mode = DonateMode ? PurchaseMode.DonateMoney : PurchaseMode.NormalBuy;
            if (Moving != null)
            {
                var obj = Moving;
                var to = Spot;
                PellenorDrop();
                vm.SendCommand(new VMNetMoveObjectCmd { ObjectID = obj.ObjectID, x = to.x, y = to.y, level = to.Level, dir = Dir, PellenorRow = PellenorPlantFence.IsBox(obj) });
            }
            else if (FromInventory != null)
            {
                var item = FromInventory;
                var to = Spot;
                PellenorDrop();
                vm.SendCommand(new VMNetPlaceInventoryCmd { ObjectPID = item.ObjectPID, x = to.x, y = to.y, level = to.Level, dir = Dir, Mode = mode });
            }
            else
            {
                var buy = new VMNetBuyObjectCmd { GUID = GUID, x = Spot.x, y = Spot.y, level = Spot.Level, dir = Dir, Mode = mode };
                var me = vm.GetAvatarByPersist(vm.MyUID);
                int price = buy.Price(vm);
                if (me == null || price < 0 || price > me.TSOState.Budget.Value)
                {
                    Refuse(PellenorLive.S("hold.note.money", "You don't have the money for that"));
                    return;
                }
                PellenorDrop();
                vm.SendCommand(buy);
            }
        }

        /// <summary>The object under the mouse that the player may move, or null.</summary>
        private VMEntity ObjectAt(UpdateState state)
        {
            var world = Parent.World;
            var me = vm.GetAvatarByPersist(vm.MyUID);
            if (world == null || me == null || me.AvatarState.Permissions < VMTSOAvatarPermissions.BuildBuyRoommate) return null;
            var pt = Parent.GetScaledPoint(state.MouseState.Position);
            var id = world.GetObjectIDAtScreenPos(pt.X, pt.Y, GameFacade.GraphicsDevice);
            var obj = id > 0 ? vm.GetObjectById(id) : null;
            if (obj == null || obj is VMAvatar || obj.Dead || obj.GhostImage || obj.Container != null) return null;
            return obj;
        }

        /// <summary>Shows or hides the real object being moved.</summary>
        private void HideReal(bool hide)
        {
            if (Moving?.MultitileGroup == null) return;
            foreach (var o in Moving.MultitileGroup.Objects)
            {
                if (o.WorldUI is ObjectComponent c) c.PellenorHeldHide = hide;
            }
        }

        private static void Refuse(string note)
        {
            PellenorUI.Toast(note, true);
            HITVM.Get().PlaySoundEvent(UISounds.Error);
        }

        /// <summary>A quarter turn left (-1) or right (1).</summary>
        private static Direction Turn(Direction dir, int way)
        {
            int step = (int)Math.Round(Math.Log((int)dir, 2));
            return (Direction)(1 << (((step + way * 2) % 8 + 8) % 8));
        }
    }
}
