using System;
using System.Collections.Generic;
using CYVEFEN.Client.UI.Framework;
using CYVEFEN.Common.Rendering.Framework.Model;
using Microsoft.Xna.Framework;

namespace CYVEFEN.Client.UI.Panels.Chat
{
    /// <summary>
    /// The chat window's lines (UIChatDialog.Lines): the lines of PellenorChat the shown tab shows, wrapped to the
    /// width, newest at the bottom, scrolled back by the wheel. Each line is drawn in its kind's colour
    /// (PellenorChat.KindHex), after its time stamp (when shown), its channel and the speaker's name in the speaker's
    /// colour (PellenorChat.ColOf, else the line's own). A click on a name whispers to that sim.
    /// </summary>
    public class UIChatLines : UIElement
    {
        /// <summary>A name drawn in the lines, where a click whispers and a right click opens the name menu.</summary>
        public class NameHit
        {
            public uint UID;
            public string Name;
            /// <summary>Whether it is the name of a whisper line.</summary>
            public bool Whisper;
            /// <summary>Where it was last drawn, in the lines' units.</summary>
            public float X, Y, W, H;

            public bool Contains(Vector2 p)
            {
                return p.X >= X && p.Y >= Y && p.X < X + W && p.Y < Y + H;
            }
        }

        /// <summary>One run of text on a row, in one colour, from X; a name's run has its NameHit.</summary>
        public class Piece
        {
            public string Text;
            public Color Col;
            public float X;
            public NameHit Name;
        }

        private UIChatDialog Dialog;
        /// <summary>The rows, oldest first, each its runs of text from left to right.</summary>
        public List<List<Piece>> Rows { get; private set; } = new List<List<Piece>>();
        private List<NameHit> Names = new List<NameHit>();
        private TextStyle Style;
        private float RowH = 14;
        /// <summary>Rows scrolled back from the newest.</summary>
        public int Scroll;

        public UIChatLines(UIChatDialog dialog)
        {
            Dialog = dialog;
        }

        private float TextWidth
        {
            get { return Size.X - PellenorLive.F("chat.scroll.w", 9) - 4; }
        }

        /// <summary>How many rows fit.</summary>
        private int RowsShown
        {
            get { return Math.Max(1, (int)(Size.Y / RowH)); }
        }

        /// <summary>The lines of the shown tab again, wrapped.</summary>
        public void Build()
        {
            Style = Dialog.LineStyle();
            RowH = (float)Math.Ceiling(Style.LineHeight) + 1;
            int had = Rows.Count;
            Rows = new List<List<Piece>>();
            var tab = PellenorChatTabs.Current;
            foreach (var line in PellenorChat.Lines)
            {
                if (PellenorChatTabs.Shows(tab, line)) Wrap(line);
            }
            // Scrolled back, the view stays on the same lines as new ones come in.
            if (Scroll > 0) Scroll += Rows.Count - had;
            Scroll = Math.Max(0, Math.Min(Scroll, Rows.Count - RowsShown));
            Invalidate();
        }

        private static Color Of(string hex)
        {
            return PellenorSkin.Solid(PellenorSkin.Col("", hex));
        }

        private void Wrap(PellenorChatLine line)
        {
            var kindCol = Of(PellenorChat.KindHex(line.Kind));
            var dim = PellenorSkin.Solid(PellenorSkin.Col("chat.col.dim", "8C95A6"));
            var row = new List<Piece>();
            Rows.Add(row);
            float x = 0, width = Math.Max(20, TextWidth);
            Action<string, Color, NameHit> put = null;
            put = (s, col, name) =>
            {
                float w = Style.MeasureString(s).X;
                if (x > 0 && x + w > width && s.Trim().Length > 0)
                {
                    row = new List<Piece>();
                    Rows.Add(row);
                    x = 0;
                    s = s.TrimStart();
                    w = Style.MeasureString(s).X;
                }
                // A word longer than the row is cut where the row ends.
                if (w > width - x && s.Length > 1)
                {
                    int n = s.Length - 1;
                    while (n > 1 && Style.MeasureString(s.Substring(0, n)).X > width - x) n--;
                    put(s.Substring(0, n), col, name);
                    put(s.Substring(n), col, name);
                    return;
                }
                row.Add(new Piece { Text = s, Col = col, X = x, Name = name });
                x += w;
            };

            if (GlobalSettings.Default.ChatShowTimestamp && line.Stamp.Length > 0) put("[" + line.Stamp + "] ", dim, null);
            var ch = line.Evt != null ? Dialog.Panel.ChannelOf(line.Evt.ChannelID) : null;
            if (ch != null) put("[" + ch.Name + "] ", new Color(ch.TextColor, 255), null);
            if (line.Kind == PellenorChatKind.City) put("[City] ", kindCol, null);
            if (line.Kind != PellenorChatKind.Info && line.Name.Length > 0)
            {
                Color nameCol;
                if (!PellenorChat.ColOf(line.UID, out nameCol)) nameCol = line.Col;
                // A colour that came without alpha (a packet without a colour) would not show: the kind's is used.
                if (nameCol.A == 0) nameCol = kindCol;
                else nameCol.A = 255;
                bool own = line.UID == 0 || line.UID == Dialog.Panel.vm.MyUID || line.UID == PellenorChat.Me;
                var hit = own ? null : new NameHit { UID = line.UID, Name = line.Name, Whisper = line.Kind == PellenorChatKind.Whisper };
                if (line.Kind == PellenorChatKind.Whisper && line.Out) put("To ", kindCol, null);
                put(line.Name, nameCol, hit);
                if (line.Kind == PellenorChatKind.Emote) put(" ", kindCol, null);
                else if (line.Kind == PellenorChatKind.Whisper && !line.Out) put(" whispers: ", kindCol, null);
                else put(": ", kindCol, null);
            }
            var words = line.Text.Split(' ');
            for (int i = 0; i < words.Length; i++) put(i < words.Length - 1 ? words[i] + " " : words[i], kindCol, null);
        }

        /// <summary>The name at a point of the lines (own units), or null.</summary>
        public NameHit NameAt(Vector2 p)
        {
            foreach (var n in Names) if (n.Contains(p)) return n;
            return null;
        }

        public override bool HitTest(Vector2 local)
        {
            return InSize(local);
        }

        public override void OnMouseDown(UpdateState state)
        {
            var hit = NameAt(GetMousePosition(state.MouseState));
            if (hit != null) PellenorChat.StartWhisper(hit.UID, hit.Name);
        }

        public override void OnMouseWheel(UpdateState state, int delta)
        {
            int was = Scroll;
            Scroll = Math.Max(0, Math.Min(Rows.Count - RowsShown, Scroll + delta / 40));
            if (Scroll != was) Invalidate();
        }

        public override void Draw(UISpriteBatch batch)
        {
            if (Style == null) return;
            Names.Clear();
            int shown = RowsShown;
            int first = Math.Max(0, Rows.Count - shown - Scroll);
            int last = Math.Min(Rows.Count, first + shown);
            float y = Size.Y - (last - first) * RowH;
            for (int i = first; i < last; i++)
            {
                foreach (var piece in Rows[i])
                {
                    DrawLocalString(batch, piece.Text, new Vector2(piece.X, y), Style, piece.Col);
                    if (piece.Name != null)
                    {
                        piece.Name.X = piece.X;
                        piece.Name.Y = y;
                        piece.Name.W = Style.MeasureString(piece.Text).X;
                        piece.Name.H = RowH;
                        Names.Add(piece.Name);
                    }
                }
                y += RowH;
            }
            if (Rows.Count <= shown) return;
            // The scroll bar: a faint track and the handle where the shown rows are.
            float sw = PellenorLive.F("chat.scroll.w", 9), bar = PellenorLive.F("chat.scroll.bar", 5);
            float bx = Size.X - sw + (sw - bar) / 2;
            DrawLocalRect(batch, new Vector2(bx, 0), new Vector2(bar, Size.Y), Color.White * PellenorLive.F("chat.scroll.track", 0.07f));
            float handle = Math.Max(Math.Min(PellenorLive.F("chat.scroll.handle", 36), Size.Y), Size.Y * shown / Rows.Count);
            float at = (Size.Y - handle) * first / Math.Max(1, Rows.Count - shown);
            DrawLocalRect(batch, new Vector2(bx, at), new Vector2(bar, handle), PellenorSkin.Solid(PellenorSkin.Col("chat.col.scroll", "5B6577")));
        }
    }
}
