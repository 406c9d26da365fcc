using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CYVEFEN.Client.UI.Framework;
using CYVEFEN.Client.UI.Controls;
using System.Globalization;
using System.IO;
using System.Linq;
using Ninject;
using CYVEFEN.Common.DataService;
using CYVEFEN.Common.DataService.Model;
using CYVEFEN.Server.DataService.Model;

namespace CYVEFEN.Client.UI.Panels
{
    /// <summary>
    /// The Pellenor UI layer: turns an .oui script into per-element changes.
    /// </summary>
    public static partial class PellenorUI
    {
        /// <summary>
        /// Reads a script into its sections. A `[a, b]` header starts the sections that the
        /// following lines belong to; `#` starts a comment. Returns false when the text is
        /// missing or unchanged.
        /// </summary>
        public static bool Load(string text)
        {
            // Text equal to the last accepted text is not parsed again, so the sections and
            // Version stay as they are.
            if (text == null || text == LastText) return false;
            var sections = new Dictionary<string, List<Line>>(StringComparer.OrdinalIgnoreCase);
            var current = new List<List<Line>>();
            int no = 0;
            bool hideTitle = false;
            foreach (string raw in text.Split('\n'))
            {
                // This is counted before the skip checks, so No is the 1-based line in the text,
                // blanks and comments included.
                no++;
                string t = raw.Trim();
                // Only a # at the start of the trimmed line makes a comment.
                if (t.Length == 0 || t[0] == '#') continue;
                if (t[0] == '[')
                {
                    // A header replaces the current sections rather than adding to them. A header
                    // with no names leaves none current, so the lines under it are skipped until
                    // the next header.
                    current.Clear();
                    foreach (string name in t.Trim('[', ']').Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        List<Line> list;
                        // A name from an earlier header reuses its list, so a section may be split
                        // across the script. Names match ignoring case.
                        if (!sections.TryGetValue(name, out list)) { list = new List<Line>(); sections[name] = list; }
                        current.Add(list);
                    }
                    continue;
                }
                List<string> tok = Tokens(t);
                if (tok.Count == 0 || current.Count == 0) continue;
                var line = new Line { Verb = tok[0].ToLowerInvariant(), No = no };
                for (int n = 1; n < tok.Count; n++)
                {
                    int eq = tok[n].IndexOf('=');
                    // A token with no '=' or with '=' first is a bare word. Only the first bare
                    // word becomes Target and later ones are dropped; a repeated key keeps its
                    // last value.
                    if (eq <= 0) { if (line.Target == null) line.Target = tok[n]; }
                    else line.Args[tok[n].Substring(0, eq)] = tok[n].Substring(eq + 1);
                }
                // One Line object is added to every section of the current header, so the sections
                // share it.
                foreach (var list in current) list.Add(line);
                // The last set line with gametitle decides. Any value but hide shows the title.
                if (line.Verb == "set" && line.A("gametitle") != null)
                    hideTitle = string.Equals(line.A("gametitle"), "hide", StringComparison.OrdinalIgnoreCase);
            }
            // Everything is built in locals and published only after the whole text is read.
            // Version goes up once for each accepted text.
            HideTitle = hideTitle;
            Sections = sections;
            LastText = text;
            Version++;
            if (DesignOn) ShotIn = 40;
            return true;
        }

        /// <summary>
        /// Remembers a panel under the file name of the script that built it.
        /// </summary>
        public static void Register(UIContainer panel, string script)
        {
            try
            {
                // A null script, or one with no file name, is not registered. The name is
                // lowercased without folder or extension, so ui/Foo.uis becomes foo.
                string name = Path.GetFileNameWithoutExtension(script ?? "").ToLowerInvariant();
                if (name.Length == 0) return;
                lock (Panels)
                {
                    // Dead entries are swept only once the list passes 300, and a panel registered
                    // twice stays listed twice.
                    if (Panels.Count > 300) Panels.RemoveAll(p => !p.Ref.IsAlive);
                    Panels.Add(new PanelState { Ref = new System.WeakReference(panel), Name = name });
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Declare `name` as a panel so a selector written for it reaches the container holding
        /// those boxes - for sprites like the notification card, whose container has no file name.
        /// </summary>
        public static void RegisterAs(UIContainer panel, string name)
        {
            try
            {
                if (panel == null || string.IsNullOrEmpty(name)) return;
                lock (Panels)
                {
                    // This also drops any earlier entry for this panel under another name, so
                    // afterwards it answers only to the new one.
                    Panels.RemoveAll(ps => !ps.Ref.IsAlive || ps.Ref.Target == panel);
                    Panels.Add(new PanelState { Ref = new System.WeakReference(panel), Name = name.ToLowerInvariant() });
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Union of the named frames on panel `panel`, in the container's own coordinates.
        /// </summary>
        public static bool FrameUnion(string panel, string[] frames, out Rectangle r)
        {
            r = Rectangle.Empty;
            try
            {
                PanelState ps = null;
                // Register appends, so when several live panels share a name, the earliest
                // registered one is used.
                lock (Panels) ps = Panels.FirstOrDefault(x => x.Ref.IsAlive && string.Equals(x.Name, panel, StringComparison.OrdinalIgnoreCase));
                var c = (ps != null ? ps.Ref.Target : null) as UIElement;
                // A hidden or detached panel gives no union.
                if (c == null || !c.Visible || c.Parent == null) return false;
                bool any = false; float x0 = 0, y0 = 0, x1 = 0, y1 = 0;
                foreach (string frame in frames)
                {
                    Box b;
                    if (!ps.Frames.TryGetValue(frame, out b)) continue;
                    // Frame corners go through LocalPoint. Names the panel has no frame for are
                    // skipped.
                    Vector2 p = c.LocalPoint(new Vector2(b.X, b.Y));
                    Vector2 q = c.LocalPoint(new Vector2(b.X + b.W, b.Y + b.H));
                    if (!any) { x0 = p.X; y0 = p.Y; x1 = q.X; y1 = q.Y; any = true; }
                    else { x0 = Math.Min(x0, p.X); y0 = Math.Min(y0, p.Y); x1 = Math.Max(x1, q.X); y1 = Math.Max(y1, q.Y); }
                }
                if (!any) return false;
                // The origin is truncated and the size rounded up. For example, x0 10.6 and x1
                // 20.2 give X 10 and width 10.
                r = new Rectangle((int)x0, (int)y0, (int)Math.Ceiling(x1 - x0), (int)Math.Ceiling(y1 - y0));
                return true;
            }
            catch (Exception) { return false; }
        }

        private static Point ScreenSize()
        {
            var screen = Framework.UIScreen.Current;
            // This falls back to the settings size when no screen is up or its width is not yet
            // known.
            if (screen != null && screen.ScreenWidth > 0) return new Point(screen.ScreenWidth, screen.ScreenHeight);
            return new Point(GlobalSettings.Default.GraphicsWidth, GlobalSettings.Default.GraphicsHeight);
        }

        private static float Num(string s, float def)
        {
            float v;
            // Invariant culture makes 1.5 read the same on every locale.
            return float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : def;
        }

        // A position number: r12 / b12 end at the room's right or bottom edge 12 pixels in, c also
        // centres. Plain numbers count from the start.
        private static float Coord(string tok, float start, float room, float size)
        {
            if (string.IsNullOrEmpty(tok)) return start;
            char first = char.ToLowerInvariant(tok[0]);
            // r and b share one rule; the caller picks the axis. With start 0, room 800 and size
            // 100, r12 gives 688, c gives 350, c-10 gives 340, and l12 or 12 gives 12. Only
            // centring rounds.
            if (first == 'r' || first == 'b') return start + room - size - Num(tok.Substring(1), 0);
            if (first == 'c') return (float)Math.Round(start + (room - size) / 2 + Num(tok.Substring(1), 0));
            if (first == 'l' || first == 't') return start + Num(tok.Substring(1), 0);
            // A token starting with any other letter does not parse and lands on start.
            return start + Num(tok, 0);
        }

        // A size: f is the room's own size plus the number after it (f-16 is 16 less);
        // a plain number is the size as is.
        private static float Extent(string tok, float room, float def)
        {
            if (string.IsNullOrEmpty(tok)) return def;
            // With room 800, f-16 gives 784 and a bare f gives 800. Text that does not parse gives
            // def.
            if (tok[0] == 'f' || tok[0] == 'F') return room + Num(tok.Substring(1), 0);
            return Num(tok, def);
        }

        /// <summary>
        /// Whether the avatar's privacy flags mark it as shown. Id 0 always passes. An avatar this
        /// client has not seen yet is fetched in the background and counts as not shown until it
        /// arrives; known avatars are asked for again at most every ten seconds.
        /// </summary>
        public static bool StaffShown(uint id)
        {
            if (id == 0) return true;
            try
            {
                Avatar a;
                bool known, ask;
                // StaffAsked.Add succeeds only on the first call for an id, so the full fetch
                // starts once. Nothing here takes the id back out. If that fetch fails or yields
                // null, later calls neither fetch nor poll, and the avatar stays not shown.
                lock (StaffKnown) { known = StaffKnown.TryGetValue(id, out a); ask = !known && StaffAsked.Add(id); }
                if (ask || known)
                {
                    int now = Environment.TickCount;
                    bool poll;
                    int t;
                    // TickCount is in milliseconds, so 10000 is ten seconds. A first ask always
                    // polls and stamps the time.
                    lock (StaffKnown) { poll = ask || !StaffAskTick.TryGetValue(id, out t) || Math.Abs(now - t) > 10000; if (poll) StaffAskTick[id] = now; }
                    if (poll)
                    {
                        var svc = Ninject.ResolutionExtensions.Get<CYVEFEN.Common.DataService.IClientDataService>(CYVEFENFacade.Kernel);
                        // The result is stored on another thread under the same lock. This call
                        // has already returned false by then; later calls see the stored avatar.
                        if (ask) svc.Get<Avatar>(id).ContinueWith(x => { try { if (x.Result != null) { lock (StaffKnown) StaffKnown[id] = x.Result; } } catch (Exception) { } });
                        svc.Request(MaskedStruct.AVATAR_SHOW, id);
                    }
                }
                return known && a != null && (a.Avatar_PrivacyMode & 4) != 0;
            }
            catch (Exception) { return false; }
        }

        /// <summary>
        /// Presence dot state for an avatar: 0 offline (or dots turned off), 1 online,
        /// 2 online with privacy flag 2 set. A missing avatar counts as offline.
        /// </summary>
        public static int AvaStatus(Avatar a)
        {
            // A dots.on value of 0 or below hides every dot.
            if (a == null || !a.Avatar_IsOnline || PellenorLive.F("dots.on", 1) <= 0) return 0;
            return ((a.Avatar_PrivacyMode & 2) == 0) ? 1 : 2;
        }

        public static int LotStatus(Lot l)
        {
            if (l == null || !l.Lot_IsOnline || !(PellenorLive.F("dots.on", 1) > 0)) return 0;
            return 1;
        }

        public static Texture2D StatusDot(int status, int size = 8)
        {
            // A status of 0 or less gives null.
            return (status > 0) ? PellenorSkin.StatusDot(size, status == 2) : null;
        }

        /// <summary>
        /// A theme colour name as a Vector4: a name from the theme's colour table, `accent` (or
        /// `tint`) as the player's own tint when one is set, a hex RRGGBB taken literally, and
        /// `none` fully transparent. Anything else falls back to `body`.
        /// </summary>
        public static Vector4 Col(string name, float alpha = 1f) { return Colour(name, "body", alpha); }
        private static Vector4 Colour(string name, string fallback, float alpha = 1f)
        {
            name = name ?? fallback;
            if (string.Equals(name, "none", StringComparison.OrdinalIgnoreCase)) return Vector4.Zero;
            if (string.Equals(name, "tint", StringComparison.OrdinalIgnoreCase)) name = "accent";
            // The tint is resolved as a colour name in its turn, so it takes the hex path unless
            // the table holds an entry of that name.
            if (string.Equals(name, "accent", StringComparison.OrdinalIgnoreCase) && PlayerTint() != null)
                return Colour(PlayerTint(), "white", alpha);
            string hex;
            // Table colours go through PellenorSkin.Col under theme.col.<name>, with the table hex as
            // the default.
            if (Colours.TryGetValue(name, out hex)) return PellenorSkin.Col("theme.col." + name.ToLowerInvariant(), hex, alpha);
            uint v;
            // This takes exactly six hex digits with no '#'. FF8000 gives about (1, 0.5, 0,
            // alpha).
            if (name.Length == 6 && uint.TryParse(name, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out v))
                return new Vector4((v >> 16 & 255) / 255f, (v >> 8 & 255) / 255f, (v & 255) / 255f, alpha);
            // An unknown name tries the fallback, which in turn falls back to body.
            return Colour(fallback, "body", alpha);
        }

        /// <summary>
        /// A UIElement-typed field or property by name, ignoring case, searched from the element's
        /// own type down through its base types; on each level a field wins over a property.
        /// </summary>
        private static System.Reflection.MemberInfo Member(object owner, string name)
        {
            // DeclaredOnly searches one level at a time, so a member on the derived type hides one
            // on a base type. A same-named member that is not a UIElement, an indexer or an
            // unreadable property does not stop the walk.
            for (System.Type t = owner.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                const System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.IgnoreCase;
                var f = t.GetField(name, flags);
                if (f != null && typeof(UIElement).IsAssignableFrom(f.FieldType)) return f;
                var p = t.GetProperty(name, flags);
                if (p != null && typeof(UIElement).IsAssignableFrom(p.PropertyType) && p.GetIndexParameters().Length == 0 && p.CanRead) return p;
            }
            return null;
        }

        private static UIElement Value(object owner, System.Reflection.MemberInfo m)
        {
            try
            {
                var f = m as System.Reflection.FieldInfo;
                if (f != null) return f.GetValue(owner) as UIElement;
                var p = m as System.Reflection.PropertyInfo;
                if (p != null) return p.GetValue(owner, null) as UIElement;
            }
            catch (Exception) { }
            return null;
        }

        private static Vector2 Measure(UIElement e)
        {
            var img = e as UIImage;
            if (img != null) return new Vector2(img.Width, img.Height);
            try
            {
                Vector2 s = e.Size;
                // Size is used when either side is positive, otherwise the bounds. A throw gives
                // zero.
                if (s.X > 0 || s.Y > 0) return s;
                var b = e.GetBounds();
                return new Vector2(b.Width, b.Height);
            }
            catch (Exception) { return Vector2.Zero; }
        }

        // The authored look of every element a script has changed. Snapshotted once, so
        // Restore() can put it back.
        private static Snap Remember(PanelState ps, UIElement e)
        {
            Snap s;
            // Only the first change snapshots an element. Later applies get the saved copy, so the
            // authored values are never replaced by already-changed ones.
            if (ps.Snaps.TryGetValue(e, out s)) return s;
            s = new Snap { Pos = e.Position, ScaleX = e.ScaleX, ScaleY = e.ScaleY };
            var lab = e as UILabel;
            if (lab != null)
            {
                s.IsLabel = true;
                s.Size = lab.Size;
                s.Style = lab.CaptionStyle;
                s.Align = lab.Alignment;
            }
            var btn = e as UIButton;
            if (btn != null) s.ButtonWidth = btn.Width;
            ps.Snaps[e] = s;
            return s;
        }

        private static void Restore(PanelState ps, UIContainer panel)
        {
            // Snapshots are played back first. Then the made elements are removed and every
            // per-panel table is cleared, so the next apply starts from the authored look.
            foreach (var kv in ps.Snaps)
            {
                try
                {
                    var e = kv.Key;
                    var s = kv.Value;
                    e.Position = s.Pos;
                    e.ScaleX = s.ScaleX;
                    e.ScaleY = s.ScaleY;
                    var lab = e as UILabel;
                    if (lab != null && s.IsLabel)
                    {
                        lab.Size = s.Size;
                        lab.CaptionStyle = s.Style;
                        lab.Alignment = s.Align;
                    }
                    var btn = e as UIButton;
                    // Written only when changed: a button left alone keeps following its frame's width.
                    if (btn != null && btn.Width != s.ButtonWidth) btn.Width = s.ButtonWidth;
                }
                catch (Exception) { }
            }
            ps.Snaps.Clear();
            foreach (var e in ps.Made)
            {
                try { if (e.Parent != null) e.Parent.Remove(e); }
                catch (Exception) { }
            }
            ps.Made.Clear(); ps.Places.Clear(); ps.Proxies.Clear(); ps.With.Clear(); ps.Frames.Clear(); ps.Live.Clear(); ps.MenuRects.Clear(); ps.Flow.Clear(); ps.FlowLines.Clear(); ps.FlowKey = "";
            if (ps.SelfSnapped)
            {
                try
                {
                    if (ps.MoveSelf) panel.Position = ps.SelfOrig;
                    var cached = panel as UICachedContainer;
                    if (cached != null)
                    {
                        // Size goes back only when the canvas was switched or a size was saved.
                        // Position goes back only when the panel itself was moved.
                        if (ps.CanvasScreen || ps.SelfSize != Vector2.Zero) cached.Size = ps.SelfSize;
                        cached.DynamicOverlay.Position = ps.OverlayOrig;
                    }
                }
                catch (Exception) { }
                ps.SelfSnapped = false;
            }
            // These are reset even when no self snapshot was taken.
            ps.MoveSelf = false; ps.CanvasScreen = false; ps.BaseOffset = Vector2.Zero;
        }

        // Where a caption sits: l or r for left or right (else centred), t or b for top or
        // bottom (else middle).
        private static Framework.TextAlignment Align(string s, Framework.TextAlignment def)
        {
            if (string.IsNullOrEmpty(s)) return def;
            s = s.ToLowerInvariant();
            // Letters are looked for anywhere in the text, l before r and t before b. So lr reads
            // as left, centre reads as right and top, and tr gives 0x0F00 | 0xF000.
            int h = s.Contains("l") ? 0x000F : (s.Contains("r") ? 0x0F00 : 0x00F0);
            var v = s.Contains("t") ? (Framework.TextAlignment)0xF000 : (s.Contains("b") ? (Framework.TextAlignment)0xF00000 : (Framework.TextAlignment)0xF0000);
            return (Framework.TextAlignment)(h | (int)v);
        }

        private static TextStyle Style(TextStyle from, Line l, string defColour)
        {
            // The style is cloned so the source style is left as it was. A font value that does
            // not parse gives 9, and fractions are cut off.
            TextStyle c = (from ?? TextStyle.DefaultLabel).Clone();
            if (l.A("font") != null) c.Size = (int)l.F("font", 9f);
            // Without a colour on the line or a default from the caller, the cloned colour stays.
            // With no line colour, a default of null means text.
            if (l.A("color") != null || defColour != null)
            {
                var col = PellenorSkin.Solid(Colour(l.A("color"), defColour ?? "text"));
                c.Color = col;
            }
            if (l.A("shadow") != null) c.Shadow = l.F("shadow", 0f) > 0;
            return c;
        }

        // Whether the people list is open, kept in the game settings.
        public static bool PeopleOpen
        {
            get { return GlobalSettings.Default.PellenorPeopleOpen; }
            // Settings are saved only on a real change, and a failed save is ignored.
            set { if (GlobalSettings.Default.PellenorPeopleOpen != value) { GlobalSettings.Default.PellenorPeopleOpen = value; try { GlobalSettings.Default.Save(); } catch (Exception) { } } }
        }
        private static string ViewsPath { get { return System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "pellenor-views.txt"); } }

        private static void ViewsLoad()
        {
            // The file is read once per process. A read error leaves an empty table.
            if (Views != null) return;
            Views = new Dictionary<string, string>();
            try
            {
                if (!File.Exists(ViewsPath)) return;
                foreach (string line in File.ReadAllLines(ViewsPath))
                {
                    // Lines are split at the last '=' so keys may hold '='. Lines without one, or
                    // starting with it, are skipped, and later duplicates win.
                    int e = line.LastIndexOf('=');
                    if (e > 0) Views[line.Substring(0, e)] = line.Substring(e + 1).Trim();
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// The remembered camera for `key`: turn and zoom. False when nothing is stored.
        /// </summary>
        public static bool ViewGet(string key, out int turn, out float zoom)
        {
            ViewsLoad();
            turn = -1; zoom = 0f;
            string v;
            if (!Views.TryGetValue(key, out v)) return false;
            string[] p = v.Split(',');
            // An entry still counts as found when its numbers do not parse; turn is then -1 and
            // zoom 0.
            if (!int.TryParse(p[0], out turn)) turn = -1;
            if (p.Length > 1) float.TryParse(p[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out zoom);
            return true;
        }

        public static void ViewSet(string key, int turn, float zoom)
        {
            ViewsLoad();
            // Past 2000 entries, every stored view is dropped before the new one is added. The
            // whole file is rewritten on each call, and a write error keeps the change in memory
            // only.
            if (Views.Count > 2000) Views.Clear();
            // Zoom keeps at most three decimals with a dot, so 1.23456 is stored as 1.235.
            Views[key] = turn + "," + zoom.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture);
            try
            {
                var sb = new System.Text.StringBuilder();
                foreach (var kv in Views) sb.Append(kv.Key).Append('=').Append(kv.Value).Append("\r\n");
                File.WriteAllText(ViewsPath, sb.ToString());
            }
            catch (Exception) { }
        }


        public static void HideHungToggle()
        {
            GlobalSettings.Default.PellenorHideHung = !GlobalSettings.Default.PellenorHideHung;
            try { GlobalSettings.Default.Save(); } catch (Exception) { }
            // Bumping Version marks the state as changed.
            Version++;
        }

        /// <summary>
        /// The player's chosen tint as six hex digits, or null while none is set.
        /// </summary>
        private static string PlayerTint()
        {
            string t = GlobalSettings.Default.PellenorTint;
            uint v;
            return (t != null && t.Length == 6 && uint.TryParse(t, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out v)) ? t : null;
        }

        /// <summary>
        /// Whether a named special is currently on: tint:RRGGBB, menu:Name, walls:N, people,
        /// hide and pick.
        /// </summary>
        private static bool SpecialOn(string what)
        {
            string[] w = what.Split(':');
            // With no tint set, tint: with an empty value reads as on.
            if (w[0] == "tint") { return w.Length > 1 && string.Equals(w[1], PlayerTint() ?? "", StringComparison.OrdinalIgnoreCase); }
            if (w[0] == "menu") { return w.Length > 1 && MenuOpen.Contains(w[1]); }
            int wn;
            if (w[0] == "walls") { return w.Length > 1 && int.TryParse(w[1], out wn) && WallsNow() == wn; }
            if (w[0] == "people") { return PeopleOpen; }
            if (w[0] == "hide") { return GlobalSettings.Default.PellenorHideHung; }
            if (w[0] == "pick") { try { UIUCP u = Ucp(); return u != null && u.PellenorPicking; } catch (Exception) { return false; } }
            return false;
        }

        private static UIUCP Ucp()
        {
            var cg = CYVEFEN.Client.GameFacade.Screens.CurrentUIScreen as CYVEFEN.Client.UI.Screens.CoreGameScreen;
            // This is null outside the core game screen, so specials that need it do nothing
            // there.
            return (cg == null) ? null : cg.ucp;
        }

        private static int WallsNow()
        {
            try { UIUCP u = Ucp(); return (u != null) ? u.PellenorWalls : -1; } catch (Exception) { return -1; }
        }

        private static void DoSpecial(string what)
        {
            string[] w = what.Split(':');
            if (w[0] == "people") { PeopleOpen = !PeopleOpen; return; }
            if (w[0] == "hide") { HidePanelOpen = !HidePanelOpen; return; }
            if (w[0] == "pick") { try { UIUCP u = Ucp(); if (u != null) u.PellenorPickToggle(); } catch (Exception) { } return; }
            if (w[0] == "undo" || w[0] == "redo") { try { UIUCP u = Ucp(); if (u != null) u.PellenorUndoClick(w[0] == "redo"); } catch (Exception) { } return; }
            if (w[0] == "lotpage") { try { UIUCP u = Ucp(); if (u != null) u.PellenorLotPage(); } catch (Exception) { } return; }
            if (w[0] == "walls")
            {
                try { int n; UIUCP u = Ucp(); if (u != null && w.Length > 1 && int.TryParse(w[1], out n)) u.PellenorSetWalls(n); } catch (Exception) { }
                return;
            }
            // The value is stored as given. Anything but six hex digits makes PlayerTint return
            // null.
            if (w[0] == "tint") GlobalSettings.Default.PellenorTint = (w.Length > 1) ? w[1] : "";
            else if (w[0] == "menu") { if (w.Length > 1 && !MenuOpen.Remove(w[1])) MenuOpen.Add(w[1]); }
            // Menu state is not saved; tint and any unknown word save the settings. The actions
            // that return above never bump Version.
            if (w[0] != "menu") { try { GlobalSettings.Default.Save(); } catch (Exception) { } }
            Version++;
        }

        /// <summary>
        /// A generated rounded button: four frames side by side, each with its own ring colour
        /// and weight, over a radial fill. Cached by size, line weight and colours.
        /// </summary>
        public static Texture2D TileButton(int w, int h, float lines = 1)
        {
            w = Math.Max(8, w);
            h = Math.Max(8, h);
            Vector4 outer = PellenorSkin.Col("tile.col.outer", "1A2130", 1f);
            Vector4 inner = PellenorSkin.Col("tile.col.inner", "26324A", 1f);
            Vector4 ring = PellenorSkin.Col("tile.col.ring", "3A4A63", 1f);
            Vector4 acc = Col("accent");
            Vector4 text = Col("text");
            // The radius is a sixth of the shorter side and at least 4, so 48 by 30 gives 5.
            float r = Math.Max(4f, Math.Min(w, h) / 6f);
            // The texture holds four frames side by side. Their rings use the ring colour, the
            // accent, the ring mixed 45% toward text, and a faded ring, with weights scaled by
            // lines.
            return PellenorSkin.Twin(PellenorSkin.Make("tilebtn/" + lines + "/" + w + "x" + h + PellenorSkin.Key(outer) + PellenorSkin.Key(inner) + PellenorSkin.Key(ring) + PellenorSkin.Key(acc) + PellenorSkin.Key(text), w * 4, h, (Vector4[] buf) =>
            {
                Vector4[] rings = { ring, acc, Vector4.Lerp(ring, text, 0.45f), PellenorSkin.Fade(ring, 0.4f) };
                float[] weights = { 1f, 2f, 1.5f, 1f };
                float reach = 0.645f * Math.Max(w, h);
                for (int frame = 0; frame < 4; frame++)
                {
                    PellenorSkin.Box(buf, w * 4, h, frame * w + 0.5f, 0.5f, w - 1f, h - 1f, r, r, r, r, outer, rings[frame], weights[frame] * lines);
                    for (int y = 0; y < h; y++)
                    {
                        for (int x = 0; x < w; x++)
                        {
                            // Rows are w*4 wide because all four frames share one buffer.
                            int i = y * w * 4 + frame * w + x;
                            // Only pixels Box left at exactly the outer colour get the fill, so
                            // the ring keeps its colour.
                            if (buf[i] != outer) continue;
                            // The fill centres halfway across and 70% down. At 40 by 40, reach is
                            // 25.8: pixel (20, 28) is the inner colour, and pixels 25.8 or more
                            // away are pure outer.
                            float dx = x + 0.5f - w * 0.5f, dy = y + 0.5f - h * 0.7f;
                            buf[i] = Vector4.Lerp(inner, outer, Math.Min(1f, (float)Math.Sqrt(dx * dx + dy * dy) / reach));
                        }
                    }
                }
            }), (float tf) => TileButton(PellenorSkin.Px(w, tf), PellenorSkin.Px(h, tf), Math.Max(1, lines * tf)));
        }

        // A single rounded tile with a ring and the same radial fill as the buttons.
        private static Texture2D FrameTile(int iw, int ih, float tr, Vector4 tOuter, Vector4 tInner, Vector4 tRing)
        {
            return PellenorSkin.Twin(PellenorSkin.Make("frametile/" + iw + "x" + ih + "/" + tr + PellenorSkin.Key(tOuter) + PellenorSkin.Key(tInner) + PellenorSkin.Key(tRing), iw, ih, (Vector4[] buf) =>
            {
                PellenorSkin.Box(buf, iw, ih, 0f, 0f, (float)iw, (float)ih, tr, tr, tr, tr, tOuter, tRing, 1f);
                float reach = 0.645f * Math.Max(iw, ih);
                for (int y = 0; y < ih; y++)
                {
                    for (int x = 0; x < iw; x++)
                    {
                        int i = y * iw + x;
                        if (buf[i] != tOuter) continue;
                        float dx = x + 0.5f - iw * 0.5f, dy = y + 0.5f - ih * 0.7f;
                        buf[i] = Vector4.Lerp(tInner, tOuter, Math.Min(1f, (float)Math.Sqrt(dx * dx + dy * dy) / reach));
                    }
                }
            }), (float tf) => FrameTile(PellenorSkin.Px(iw, tf), PellenorSkin.Px(ih, tf), tr * tf, tOuter, tInner, tRing));
        }

        /// <summary>
        /// Gives a list box the theme's text colours: plain rows in the text colour without shadow,
        /// selected and highlighted rows in white, disabled rows dimmed, and an accent selection fill.
        /// </summary>
        public static void ListLook(UIListBox lb, UIListBoxTextStyle ls)
        {
            if (lb == null || ls == null) return;
            Color textCol = PellenorSkin.Solid(Col("text"));
            Color dimCol = PellenorSkin.Solid(Col("dim"));
            // The list's own font style is used when no normal style is set. It is cloned so the
            // list's style is not changed.
            TextStyle normal = (ls.Normal ?? lb.FontStyle).Clone();
            normal.Color = textCol;
            normal.Shadow = false;
            ls.Normal = normal;
            TextStyle selected = normal.Clone();
            selected.Color = Color.White;
            ls.Selected = selected;
            // Selected and highlighted rows share one style object.
            ls.Highlighted = selected;
            TextStyle disabled = normal.Clone();
            disabled.Color = dimCol;
            ls.Disabled = disabled;
            // Multiplying a Color by 0.5 also halves alpha.
            lb.SelectionFillColor = PellenorSkin.Solid(Col("accent")) * 0.5f;
        }

        /// <summary>
        /// A button texture with an optional icon from own/. The x icon gets its own sizing and
        /// colour unless the button is toned.
        /// </summary>
        public static Texture2D MakeButton(int w, int h, float r, string iconFile, float iconSize, bool tone = false, float iconLeft = -1f)
        {
            float[] ipx = null;
            int iw = 0, ih = 0;
            // An icon that fails to load leaves no pixels and cancels iconLeft.
            if (iconFile != null && !IconFile(iconFile, out ipx, out iw, out ih)) ipx = null;
            bool xIcon = IsX(iconFile) && !tone;
            return ButtonTexture(w, h, r, null, 1f, "own/" + iconFile, ipx, iw, ih, iconSize, xIcon, xIcon ? 0.7f : 0.38f, xIcon ? 0.55f : 0.18f, null, tone, ipx != null ? iconLeft : -1f, 0.15f, 0.7f, xIcon ? XColour : null);
        }
    }
}
