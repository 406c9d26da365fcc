/*
 * Builds pie-menu entries for staff posts and kitchen surfaces on community lots, and opens the
 * cashier EOD panel. Entry and TableEntries return VMPieMenuInteraction objects with ID 255. Their
 * negative Param0 values, MenuParam or TableParam, tell the two kinds of entry apart. Open
 * switches the UI to the lot panel, stores the laptop in UICashierEOD.Laptop, and then passes an
 * "eod_enter" message to the lot's EOD controller.
 */
using CYVEFEN.Client.UI.Framework;
using CYVEFEN.Client.UI.Panels.EODs;
using CYVEFEN.Client.UI.Screens;
using CYVEFEN.Common.Utils;
using CYVEFEN.SimAntics;
using CYVEFEN.SimAntics.Engine;
using CYVEFEN.SimAntics.NetPlay.Model.Commands;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CYVEFEN.Client.UI.Panels
{
    public static class PellenorCashierPanel
    {
        public const short MenuParam = -31000;
        public const short TableParam = -31001;

        public static string MenuName
        {
            get { return PellenorLive.S("cashier.menu", "Cashier"); }
        }

        public static VMPieMenuInteraction Entry(VM vm, VMEntity obj)
        {
            // Returns null, so no menu entry, for any lot that is not a community lot and for any
            // object that is not a staff post.
            if (vm == null || vm.TSOState == null || !vm.TSOState.CommunityLot || !PellenorStaff.IsPost(obj))
                return null;
            // Checked in order (bin, flower, stove), so an object matching several gets the first
            // label; anything else gets the cashier name.
            string name = PellenorMaid.IsBin(obj) ? PellenorLive.S("maid.menu", "Maid") :
                PellenorMaid.IsFlower(obj) ? PellenorLive.S("gardener.menu", "Gardener") :
                PellenorChef.IsStove(obj) ? PellenorLive.S("chef.menu", "Chef") : MenuName;
            return new VMPieMenuInteraction
            {
                Name = name, ID = 255, Param0 = MenuParam, Callee = obj, Global = false
            };
        }

        public static List<VMPieMenuInteraction> TableEntries(VM vm, VMEntity obj)
        {
            var lst = new List<VMPieMenuInteraction>();
            try
            {
                if (vm == null || vm.TSOState == null || !vm.TSOState.CommunityLot)
                    return lst;
                if (!PellenorChef.IsSurface(obj) || PellenorStaff.IsPost(obj))
                    return lst;
                // Keeping only each group's base object lists a multitile stove once, and sorting
                // by ObjectID keeps the menu order stable.
                foreach (var stove in vm.Entities.Where(e => (e.MultitileGroup?.BaseObject ?? e) == e && PellenorChef.IsStove(e) && PellenorStaff.HasLook(e))
                    .OrderBy(e => e.ObjectID).ToList())
                {
                    // Prefers the name of the avatar assigned to this stove; with none, a name is
                    // built from the stove's stored look.
                    var ap = vm.Entities.FirstOrDefault(e => PellenorStaff.IsStaff(e) && ((VMAvatar)e).PellenorStaffOf == stove.ObjectID);
                    var whose = ap != null ? ap.Name : PellenorStaff.NameFor(stove, PellenorStaff.Read(stove));
                    // Trims a title suffix, so "X the Chef" becomes "X". A name starting with "
                    // the " gives index 0 and stays whole.
                    var lastIdx = (whose ?? "").IndexOf(" the ");
                    if (lastIdx > 0) whose = whose.Substring(0, lastIdx);
                    lst.Add(new VMPieMenuInteraction
                    {
                        Name = PellenorLive.S("chef.table", "Chef's table: ") + whose, ID = 255, Param0 = TableParam, Callee = stove, Global = false
                    });
                }
            }
            catch (Exception) { }
            // An exception partway through returns whatever entries were already added.
            return lst;
        }

        public static void Open(UILotControl lot, VMEntity laptop)
        {
            try
            {
                if (lot == null || lot.EODs == null || laptop == null) return;
                var eods = lot.EODs;
                // Any open EOD is closed first so the cashier EOD replaces it.
                if (eods.ActiveEOD != null) eods.CloseEOD();
                var core = UIScreen.Current as CoreGameScreen;
                if (core != null && core.ucp != null && core.ucp.CurrentPanel != 1)
                    core.ucp.SetPanel(1);
                // Set before the message is passed, so the EOD never sees the previous laptop.
                UICashierEOD.Laptop = laptop;
                eods.OnEODMessage(new VMNetEODMessageCmd
                {
                    EventName = "eod_enter",
                    PluginID = 118798892u,
                    Binary = false,
                    TextData = ""
                });
            }
            catch (Exception) { }
        }
    }
}
