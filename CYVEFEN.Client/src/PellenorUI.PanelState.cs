using System;
using System.Collections.Generic;
using System.Reflection;
using CYVEFEN.Client.UI.Controls;
using CYVEFEN.Client.UI.Framework;
using Microsoft.Xna.Framework;

namespace CYVEFEN.Client.UI.Panels
{
    public static partial class PellenorUI
    {
        /// <summary>
        /// A registered game panel (held weakly) under its section name, and everything the layout made or changed on
        /// it, so the next build can restore it first.
        /// </summary>
        public class PanelState
        {
            public WeakReference Ref;
            public string Name;
            public Dictionary<string, Box> Frames = new Dictionary<string, Box>(StringComparer.OrdinalIgnoreCase);
            public Dictionary<UIElement, Snap> Snaps = new Dictionary<UIElement, Snap>();
            public List<UIElement> Made = new List<UIElement>();
            public List<Placed> Places = new List<Placed>();
            public List<Proxy> Proxies = new List<Proxy>();
            public List<KeyValuePair<UIElement, MemberInfo>> With = new List<KeyValuePair<UIElement, MemberInfo>>();
            public List<KeyValuePair<UILabel, string>> Live = new List<KeyValuePair<UILabel, string>>();
            public List<Box> MenuRects = new List<Box>();
            public Dictionary<string, Vector2> Flow = new Dictionary<string, Vector2>(StringComparer.OrdinalIgnoreCase);
            public List<Line> FlowLines = new List<Line>();
            public string FlowKey = "";
            public List<string> Notes = new List<string>();
            public List<KeyValuePair<MemberInfo, bool>> Alts = new List<KeyValuePair<MemberInfo, bool>>();
            public bool SelfSnapped, MoveSelf, CanvasScreen, Dirty;
            public Vector2 SelfOrig, SelfSize, OverlayOrig, BaseOffset;
            public string AtX, AtY;
            public Point Screen;
            /// <summary>The layout Version last built for this panel; -1 until its first build.</summary>
            public int Applied = -1;
        }
    }
}
