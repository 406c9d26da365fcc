using System.Collections.Generic;
using CYVEFEN.Client.UI.Framework;
using Microsoft.Xna.Framework;

namespace CYVEFEN.Client.UI.Controls
{
    /// <summary>
    /// A caption in the box of its Size, placed by Alignment. Wrapped breaks it into lines at spaces to fit the box's
    /// width, at most MaxLines of them (0: no limit).
    /// </summary>
    public class UILabel : UIElement
    {
        private string _Caption;
        public string Caption
        {
            get { return _Caption; }
            set { _Caption = value; Invalidate(); }
        }

        private TextStyle _CaptionStyle = TextStyle.DefaultLabel;
        public TextStyle CaptionStyle
        {
            get { return _CaptionStyle; }
            set { _CaptionStyle = value; Invalidate(); }
        }

        private TextAlignment _Alignment = TextAlignment.Left | TextAlignment.Top;
        public TextAlignment Alignment
        {
            get { return _Alignment; }
            set { _Alignment = value; Invalidate(); }
        }

        private bool _Wrapped;
        public bool Wrapped
        {
            get { return _Wrapped; }
            set { _Wrapped = value; Invalidate(); }
        }

        private int _MaxLines;
        public int MaxLines
        {
            get { return _MaxLines; }
            set { _MaxLines = value; Invalidate(); }
        }

        public override void Draw(UISpriteBatch batch)
        {
            if (string.IsNullOrEmpty(_Caption) || _CaptionStyle == null) return;
            var style = _CaptionStyle;
            var size = Size;
            var lines = _Wrapped ? Wrap(_Caption, style, size.X) : new List<string>(_Caption.Split('\n'));
            if (_MaxLines > 0 && lines.Count > _MaxLines) lines.RemoveRange(_MaxLines, lines.Count - _MaxLines);
            float lineH = style.LineHeight;
            float y = Place(_Alignment, TextAlignment.Middle, TextAlignment.Bottom, size.Y, lineH * lines.Count);
            foreach (var line in lines)
            {
                float x = Place(_Alignment, TextAlignment.Center, TextAlignment.Right, size.X, style.MeasureString(line).X);
                DrawLocalString(batch, line, new Vector2(x, y), style, style.Color);
                y += lineH;
            }
        }

        /// <summary>Where a run of the given length starts in the room: at 0, centred, or at the end.</summary>
        private static float Place(TextAlignment align, TextAlignment centre, TextAlignment end, float room, float length)
        {
            if ((align & centre) == centre) return (room - length) / 2;
            if ((align & end) == end) return room - length;
            return 0;
        }

        /// <summary>The text in lines no wider than the width, broken at spaces (a word wider than the width stands alone).</summary>
        internal static List<string> Wrap(string text, TextStyle style, float width)
        {
            var lines = new List<string>();
            foreach (var paragraph in text.Split('\n'))
            {
                string line = null;
                foreach (var word in paragraph.Split(' '))
                {
                    var longer = line == null ? word : line + " " + word;
                    if (line != null && style.MeasureString(longer).X > width)
                    {
                        lines.Add(line);
                        line = word;
                    }
                    else line = longer;
                }
                lines.Add(line ?? "");
            }
            return lines;
        }
    }
}
