/*
 * Holds the shared static state of a partial static UI class, plus two string helpers. The state
 * covers earlier key, mouse and wheel readings, timestamps that start at DateTime.MinValue,
 * performance counters and maxima, and the pieces of a toast label. Fill expands brace
 * placeholders from the current game title. Tokens splits a command-like string into words.
 */
using CYVEFEN.Client.UI.Controls;
using CYVEFEN.Client.UI.Framework;
using CYVEFEN.Client.Utils;
using CYVEFEN.Common.Rendering.Framework.IO;
using CYVEFEN.Common.Rendering.Framework.Model;
using CYVEFEN.Common.Utils;
using CYVEFEN.Files.RC;
using CYVEFEN.LotView;
using CYVEFEN.LotView.Components;
using CYVEFEN.LotView.Model;
using CYVEFEN.LotView.Utils;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;

namespace CYVEFEN.Client.UI.Panels
{
    public static partial class PellenorUI
    {
        static string LastText = null;
        public static int Version = 0;
        public static bool HideTitle = false;

        static Dictionary<string, string> Views = null;

        public static bool HidePanelOpen = false;

        static bool F9Was = false;
        static bool MouseWas = false;
        static DateTime DesignAuto = DateTime.MinValue;
        static DateTime VersionAsk = DateTime.MinValue;
        static DateTime ScaleAsk = DateTime.MinValue;
        static DateTime AwaySent = DateTime.MinValue;
        static uint AwayFor = 0;

        static int WheelWas = 0;
        static bool WheelKnown = false;
        static UpdateState TickState = null;
        static bool Reloading = false;
        public static bool DesignOn = false;
        static DateTime DesignNext = DateTime.MinValue;
        static long PerfWindow = 0;
        static int PerfFrames = 0;
        static int PerfLong25 = 0, PerfLong50 = 0, PerfLong100 = 0;
        static int PerfUpdates = 0;
        static int PerfG0 = 0, PerfG1 = 0, PerfG2 = 0;
        static double PerfMax = 0;
        public static long PerfMaxUpdate = 0, PerfMaxDraw = 0, PerfMaxVm = 0, PerfDrawSum = 0, PerfMaxSound = 0;
        static object PellenorAckSeen1 = null, PellenorAckSeen2 = null;
        static int SweepPhase = 0;
        static int SweepMapWas = 0;
        static int SweepFrames = 0;
        static UILabel ToastLabel = null;
        static UIImage ToastBack = null;
        static int ToastLeft = 0;
        static string ToastText = null;
        static bool ToastBad = false;

        /// <summary>
        /// Returns t unchanged when it contains no '{'. Otherwise a null title counts as empty. The
        /// title is split at its last " - " only when that occurs past the first character and the
        /// rest parses as an integer. For example, "Pool Party - 12" gives {lot} "Pool Party",
        /// {count} "12" and {here} "12 here". Without such a suffix, {lot} is the whole title and
        /// {count} and {here} become empty.
        /// </summary>
        static string Fill(string t)
        {
            if (t.IndexOf('{') < 0) { return t; }
            var title = UIGameTitle.PellenorTitle ?? "";
            var lot = title;
            var here = "";
            int sep = title.LastIndexOf(" - ");
            int n;
            if (sep > 0 && int.TryParse(title.Substring(sep + 3), out n))
            {
                lot = title.Substring(0, sep);
                here = n.ToString();
            }
            return t.Replace("{title}", title).Replace("{lot}", lot).Replace("{count}", here)
                .Replace("{here}", here.Length > 0 ? here + " here" : "");
        }
        /// <summary>
        /// Splits on whitespace outside double quotes. Quote characters toggle quoted mode and are
        /// dropped, so a "b c" d yields a, b c and d. Empty quotes add no token. An unclosed quote
        /// keeps whitespace to the end. Runs of whitespace never produce empty tokens.
        /// </summary>
        static List<string> Tokens(string s)
        {
            var toks = new List<string>();
            var cur = new StringBuilder();
            bool inQ = false;
            foreach (char c in s)
            {
                if (c == '"') { inQ = !inQ; continue; }
                if (!inQ && char.IsWhiteSpace(c)) { if (cur.Length > 0) { toks.Add(cur.ToString()); cur.Clear(); } continue; }
                cur.Append(c);
            }
            if (cur.Length > 0) { toks.Add(cur.ToString()); }
            return toks;
        }

    }
}
