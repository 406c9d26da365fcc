using System;
using System.Collections.Generic;
using CYVEFEN.Client.UI.Screens;
using CYVEFEN.SimAntics.NetPlay.Model.Commands;

namespace CYVEFEN.Client.UI.Panels.EODs
{
    /// <summary>
    /// The lot's object windows (UILotControl.EODs): an "eod_enter" message opens the panel its plugin id names, one
    /// at a time. The panel asks for its area with ShowEODMode; the live mode panel shows it there, above the bottom
    /// bar, with the head line (EODMessage, EODTime). Each panel registers with PellenorUI under "eod_" and its short
    /// name, so a layout section of that name restyles it.
    /// </summary>
    public class UIEODController
    {
        /// <summary>The panels by plugin id: the short name (the layout section is "eod_" + it) and the maker.</summary>
        private static readonly Dictionary<uint, Tuple<string, Func<UIEODController, UIEOD>>> Plugins =
            new Dictionary<uint, Tuple<string, Func<UIEODController, UIEOD>>>
        {
            { UICashierEOD.PluginID, Tuple.Create("cashier", (Func<UIEODController, UIEOD>)(c => new UICashierEOD(c))) },
            { 118798891u, Tuple.Create("makeover", (Func<UIEODController, UIEOD>)(c => new UIMakeoverEOD(c))) },
        };

        public UILotControl Lot { get; private set; }

        /// <summary>The open panel, or null.</summary>
        public UIEOD ActiveEOD { get; private set; }

        /// <summary>What the open panel asked for (ShowEODMode), or null before it asks.</summary>
        public EODLiveModeOpt Mode { get; private set; }

        /// <summary>The line of text from the object and the timer, shown in the head of the box.</summary>
        public string EODMessage { get; set; }
        public string EODTime { get; set; }

        /// <summary>Whether the open panel is a design preview with sample data: never here (the preview stays out).</summary>
        public bool PellenorPreview { get; private set; }

        public UIEODController(UILotControl lot)
        {
            Lot = lot;
            EODMessage = "";
            EODTime = "";
        }

        /// <summary>The live mode panel that shows the windows.</summary>
        private UILiveMode Host
        {
            get { return (Lot?.Parent as CoreGameScreen)?.ucp?.LivePanel; }
        }

        /// <summary>
        /// An object's message to its window. "eod_enter" opens the panel of the plugin id (while none is open); an
        /// id with no panel is turned away.
        /// </summary>
        public void OnEODMessage(VMNetEODMessageCmd msg)
        {
            if (msg == null || msg.EventName != "eod_enter" || ActiveEOD != null) return;
            Tuple<string, Func<UIEODController, UIEOD>> plugin;
            if (!Plugins.TryGetValue(msg.PluginID, out plugin)) return;
            Mode = null;
            var eod = plugin.Item2(this);
            ActiveEOD = eod;
            PellenorUI.RegisterAs(eod, "eod_" + plugin.Item1);
            Host?.ShowEOD(eod);
        }

        /// <summary>The open panel's area and head: the live panel lays the window out by it.</summary>
        public void ShowEODMode(EODLiveModeOpt opt)
        {
            Mode = opt;
            if (ActiveEOD != null) Host?.ShowEOD(ActiveEOD);
        }

        /// <summary>Closes the open panel, if any.</summary>
        public void CloseEOD()
        {
            var eod = ActiveEOD;
            ActiveEOD = null;
            Mode = null;
            EODMessage = "";
            EODTime = "";
            if (eod != null) Host?.HideEOD(eod);
        }
    }
}
