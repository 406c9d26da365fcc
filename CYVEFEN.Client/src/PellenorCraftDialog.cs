/*
 * Lists the inventory objects that have at least one crafter job on offer and sends the chosen job
 * as a VMNetPellenorCraftCmd. The constructor gathers the rows and three quotes per object from
 * PellenorCraft.Quote, and Build lays out one page of at most seven rows, adding a pager when
 * there is more than one page. Changing page goes through Redo, which opens a fresh dialog via
 * Show on the next update at the same position. Show keeps at most one dialog on screen through
 * the static Open field. Hook wires toast messages to the command's refusal, completion and fee
 * events on its first call only.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using CYVEFEN.Client.UI.Controls;
using CYVEFEN.Client.UI.Framework;
using CYVEFEN.Common.Utils;
using CYVEFEN.Content;
using CYVEFEN.Content.Interfaces;
using CYVEFEN.Files.Formats.IFF.Chunks;
using CYVEFEN.SimAntics;
using CYVEFEN.SimAntics.Engine;
using CYVEFEN.SimAntics.Model;
using CYVEFEN.SimAntics.NetPlay.Model.Commands;
using Microsoft.Xna.Framework;

namespace CYVEFEN.Client.UI.Panels
{
    /// <summary>
    /// "Bring an object": lists the objects in the player's inventory that a crafter can
    /// repair, upgrade or give a crafter level, with each job's price including the
    /// crafter's fee.
    /// </summary>
    public class PellenorCraftDialog : UIDialog
    {
        private static PellenorCraftDialog Open;
        private static bool Hooked;

        private const int W = 620;
        private const int RowH = 40;
        private const int PerPage = 7;
        private const int Top = 44;

        public static void Hook()
        {
            if (Hooked) return;
            Hooked = true;
            // Reasons 1, 3, 4 and 5 have their own default text and every other reason gets the
            // generic one; each can be overridden by its own string key.
            VMNetPellenorCraftCmd.PellenorRefused += delegate(int why)
            {
                string key = "craft.refused." + why, text;
                switch (why)
                {
                    case 1: text = "Not enough money for that job"; break;
                    case 5: text = "Nothing to repair"; break;
                    case 4: text = "The crafter is not here"; break;
                    case 3: text = "The job costs more now: look again"; break;
                    default: text = "That did not work"; break;
                }
                PellenorUI.Toast(PellenorLive.S(key, text), true);
            };
            // Mode 0 is a repair, 1 an upgrade and any other value a crafter level, matching the
            // index order of Row.Quote.
            VMNetPellenorCraftCmd.PellenorDone += delegate(int mode, int paid, string who)
            {
                string key = "craft.done." + mode, text;
                switch (mode)
                {
                    case 0: text = "Repaired for {0}"; break;
                    case 1: text = "Upgraded for {0}"; break;
                    default: text = "Made a Crafter level for {0}"; break;
                }
                PellenorUI.Toast(PellenorLive.S(key, text).Replace("{0}", Money(paid)), false);
            };
            VMNetPellenorCraftCmd.PellenorEarned += delegate(int mode, int fee, string who)
            {
                // Fills {0} with the formatted fee and {1} with the payer's name.
                PellenorUI.Toast(PellenorLive.S("craft.earned", "{1} paid you {0} for a job").Replace("{0}", Money(fee)).Replace("{1}", who), false);
            };
        }

        public static PellenorCraftDialog Show(VM vm, uint crafterPid, int page = 0, Vector2? at = null)
        {
            if (Open != null) { try { UIScreen.RemoveDialog(Open); } catch (Exception) { } Open = null; }
            var d = new PellenorCraftDialog(vm, crafterPid, page);
            Open = d;
            UIScreen.GlobalShowDialog(d, false);
            // The position is set after the dialog is shown, so a position given by the caller
            // overrides wherever the dialog was first placed.
            if (at != null) d.Position = at.Value;
            return d;
        }

        private static string Money(int n)
        {
            // Uses a dot as the thousands separator, so 1234567 becomes "$1.234.567".
            return "$" + n.ToString("#,0", CultureInfo.InvariantCulture).Replace(",", ".");
        }

        /// <summary>The object's name as the catalogue spells it.</summary>
        private static string NameOf(VMInventoryItem it)
        {
            // The inventory entry's own name comes first, then the catalogue string table, then
            // the world catalogue; if all of them fail, the result is "?".
            if (!string.IsNullOrEmpty(it.Name)) return it.Name;
            try
            {
                var obj = Content.Content.Get().WorldObjects.Get(it.GUID);
                var str = obj == null ? null : obj.Resource.Get<CTSS>(obj.OBJ.CatalogStringsID) as STR;
                string nm = (str == null) ? null : str.GetString(0);
                if (!string.IsNullOrEmpty(nm)) return nm;
                var item = Content.Content.Get().WorldCatalog.GetItemByGUID(it.GUID);
                if (item.HasValue && !string.IsNullOrEmpty(item.Value.Name)) return item.Value.Name;
            }
            catch (Exception) { }
            return "?";
        }

        private static TextStyle Style(string col, int size)
        {
            var s = TextStyle.DefaultLabel.Clone();
            s.Size = size;
            s.Shadow = false;
            s.Color = PellenorSkin.Solid(PellenorUI.Col(col));
            return s;
        }

        /// <summary>
        /// Creates a label 20 pixels high, adds it to the dialog and returns it; the text is
        /// centred or left-aligned and always vertically centred.
        /// </summary>
        private UILabel Label(float x, float y, float w, string text, string col = "text", int size = 10, bool centre = false)
        {
            var l = new UILabel
            {
                Caption = text,
                Position = new Vector2(x, y),
                Size = new Vector2(w, 20),
                CaptionStyle = Style(col, size),
                Alignment = (centre ? TextAlignment.Center : TextAlignment.Left) | TextAlignment.Middle,
            };
            Add(l);
            return l;
        }

        private class Row
        {
            public VMInventoryItem Item;
            public string Name;
            /// <summary>
            /// Indexed by mode: 0 is repair, 1 upgrade and 2 crafter level.
            /// </summary>
            public PellenorCraftQuote[] Quote = new PellenorCraftQuote[3];
        }
        private List<Row> Rows = new List<Row>();

        private VM Vm;
        private uint CrafterPID;
        private int Page;

        private PellenorCraftDialog(VM vm, uint crafterPid, int page) : base(UIDialogStyle.Close, true)
        {
            Vm = vm;
            CrafterPID = crafterPid;
            Page = page;
            Caption = PellenorLive.S("craft.title", "Bring an object");

            // If no avatar has this persist id, crafter stays false. The quotes then come from
            // PellenorCraft.Quote with crafter set to false.
            var me = vm.GetObjectByPersist(crafterPid) as VMAvatar;
            // The fee percentage is read once and used for every quote in this dialog.
            float pct = PellenorCraft.FeePercent(vm);
            bool crafter = me != null && PellenorProfession.UsableStars(vm, me, 4) >= 1;

            foreach (VMInventoryItem it in vm.MyInventory)
            {
                // Skips items whose AttributeMode is non-zero, one specific GUID, and items with
                // ObjectPID 0; ObjectPID is the value Send puts into the command.
                if (it.AttributeMode != 0 || it.GUID == 732680892u || it.ObjectPID == 0) continue;
                var row = new Row { Item = it, Name = NameOf(it) };
                // The uint value is capped at 2147483647 before the cast, so a larger value cannot
                // turn negative.
                int paid = (int)Math.Min(2147483647u, it.Value);
                // cat never falls below paid. Paid 800 with a catalogue price of 1000 gives cat
                // 1000, so a repair may be offered; paid 1200 gives cat 1200, so repair is
                // switched off below.
                int cat = Math.Max(paid, PellenorArt.CataloguePrice(it.GUID));
                bool any = false;
                for (int m = 0; m < 3; m++)
                {
                    var q = PellenorCraft.Quote(m, it.GUID, it.UpgradeLevel, paid, cat, pct, crafter);
                    // No repair offered when the price paid already reaches the catalogue price.
                    if (m == 0 && paid >= cat) q.Ok = false;
                    row.Quote[m] = q;
                    any |= q.Ok;
                }
                // Only objects with at least one job on offer are listed.
                if (any) Rows.Add(row);
            }

            Build();
        }

        private void Build()
        {
            // Sixteen rows give pages = 3, and on Page 2 shown = min(7, 16 - 14) = 2. An empty
            // list still counts as one page and reserves one row for the notice.
            int pages = Math.Max(1, (Rows.Count + PerPage - 1) / PerPage);
            // Clamps the requested page into range, so Redo passing -1 or pages lands on the first
            // or last page.
            Page = Math.Max(0, Math.Min(pages - 1, Page));
            int shown = (Rows.Count == 0) ? 1 : Math.Min(PerPage, Rows.Count - Page * PerPage);

            if (Rows.Count == 0)
            {
                Label(14, Top + 8, W - 28, PellenorLive.S("craft.none", "Nothing in your inventory needs a crafter"), "dim", 10, true);
            }

            for (int r = 0; r < shown && Rows.Count > 0; r++)
            {
                var row = Rows[Page * PerPage + r];
                float y = Top + r * RowH;
                Label(14, y, 250, row.Name);
                if (row.Item.UpgradeLevel > 0) Label(14, y + 17, 250, string.Format(PellenorLive.S("craft.level", "Level {0}"), row.Item.UpgradeLevel), "dim", 9);

                string[] word = { PellenorLive.S("craft.repair", "Repair"), PellenorLive.S("craft.upgrade", "Upgrade"), PellenorLive.S("craft.crafter", "Crafter level") };
                string[] tip = { PellenorLive.S("craft.tip.repair", "The crafter makes it like new"), PellenorLive.S("craft.tip.upgrade", "The crafter upgrades it to the next level"), PellenorLive.S("craft.tip.crafter", "A level only a crafter can make") };
                // Each job keeps a fixed column at 270 + m * 114, so a job that is not offered
                // leaves a gap rather than shifting the others left.
                for (int m = 0; m < 3; m++)
                {
                    var q = row.Quote[m];
                    if (q == null || !q.Ok) continue;
                    // Copies to locals declared in the loop body because the for variable m is
                    // shared across iterations; capturing m itself would give every handler the
                    // value 3.
                    int mode = m;
                    var item = row.Item;
                    var qq = q;
                    var b = PellenorUI.WordButton(word[m] + " " + Money(q.Total), 108, 26);
                    b.Position = new Vector2(270 + m * 114, y + 4);
                    b.Tooltip = tip[m] + "  -  " + string.Format(PellenorLive.S("craft.tip.fee", "the crafter's fee {0}"), Money(q.Fee));
                    b.OnButtonClick += delegate(UIElement e) { Send(mode, item, qq); };
                    Add(b);
                }
            }

            if (pages > 1)
            {
                // The pager sits in the row after the last shown row, and shown is then increased
                // so the size set below includes it.
                float py = Top + shown * RowH + 4;
                var prev = PellenorUI.WordButton("<", RowH, 24);
                prev.Position = new Vector2(246, py);
                prev.Disabled = Page == 0;
                prev.OnButtonClick += delegate(UIElement e) { Redo(Page - 1); };
                Add(prev);
                Label(290, py, 40, (Page + 1) + "/" + pages, "dim", 9, true);
                var next = PellenorUI.WordButton(">", RowH, 24);
                next.Position = new Vector2(334, py);
                next.Disabled = Page >= pages - 1;
                next.OnButtonClick += delegate(UIElement e) { Redo(Page + 1); };
                Add(next);
                shown++;
            }

            // Seven rows plus the pager give a height of 44 + 8 * 40 + 20 = 384.
            SetSize(W, Top + shown * RowH + 20);
            CloseButton.OnButtonClick += delegate(UIElement b) { Close(); };
        }

        /// <summary>Repaginate. The dialog has no scroll, and is re-dealt rather than grown.</summary>
        private void Redo(int page)
        {
            // Copies the state before deferring. The new dialog is built on the next update, and
            // only if this one is still the open dialog, so a page click on a dialog closed in the
            // meantime does nothing.
            var vm = Vm;
            var pid = CrafterPID;
            var pos = Position;
            GameThread.NextUpdate(delegate(CYVEFEN.Common.Rendering.Framework.Model.UpdateState st)
            {
                try { if (Open == this) Show(vm, pid, page, pos); } catch (Exception) { }
            });
        }

        private void Send(int mode, VMInventoryItem item, PellenorCraftQuote q)
        {
            // A repair may cost up to ten percent (rounded up) more than quoted.
            int maxPay = (mode == 0)
                ? q.Total + ((q.Total + 9) / 10) : q.Total;
            // MaxPay carries that ceiling: a repair quoted at 95 allows 95 + 10 = 105, while
            // upgrades and crafter levels are capped at the exact quote.
            Vm.SendCommand(new VMNetPellenorCraftCmd
            {
                Mode = (byte)mode, ObjectPID = item.ObjectPID, CrafterPID = CrafterPID,
                Target = q.Target, MaxPay = maxPay
            });
            // The dialog closes right after sending, without waiting for the done or refused
            // event.
            Close();
        }

        private void Close()
        {
            // Clears Open only if it still refers to this dialog, so closing an older dialog does
            // not lose track of a newer one.
            if (Open == this) Open = null;
            try { UIScreen.RemoveDialog(this); } catch (Exception) { }
        }
    }
}
