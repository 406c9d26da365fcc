using System.IO;
using FontStashSharp;
using Microsoft.Xna.Framework;

namespace CYVEFEN.Client.UI.Framework
{
    /// <summary>
    /// How a text is drawn: its size in points, its colour per state (plain, selected, highlighted or hovered,
    /// disabled), the text cursor's colour and a drop shadow. All text is drawn from one TrueType font.
    /// </summary>
    public class TextStyle
    {
        /// <summary>Where Debian's fonts-dejavu-core puts the font the UI draws with.</summary>
        public const string FontFile = "/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf";

        private static FontSystem _Fonts;
        /// <summary>The UI's one font system, loaded on first use.</summary>
        public static FontSystem Fonts
        {
            get
            {
                if (_Fonts == null)
                {
                    _Fonts = new FontSystem();
                    _Fonts.AddFont(File.ReadAllBytes(FontFile));
                }
                return _Fonts;
            }
        }

        public static TextStyle DefaultLabel = new TextStyle
        {
            Size = 10,
            Color = new Color(255, 249, 157),
            SelectedColor = Color.White,
            HighlightedColor = Color.White,
            DisabledColor = new Color(150, 150, 150),
            CursorColor = Color.White,
            Shadow = true
        };

        public static TextStyle DefaultButton = new TextStyle
        {
            Size = 10,
            Color = new Color(255, 249, 157),
            SelectedColor = new Color(0, 243, 247),
            HighlightedColor = Color.White,
            DisabledColor = new Color(100, 100, 100),
            CursorColor = Color.White,
            Shadow = false
        };

        /// <summary>Size: the font's height in pixels, as the panels and the layout place their text.</summary>
        public int Size;
        public Color Color;
        public Color SelectedColor;
        public Color HighlightedColor;
        public Color DisabledColor;
        public Color CursorColor;
        public bool Shadow;

        public TextStyle Clone()
        {
            return (TextStyle)MemberwiseClone();
        }

        /// <summary>The font at this style's size, at the given pixel scale.</summary>
        public SpriteFontBase GetFont(float scale = 1f)
        {
            return Fonts.GetFont(System.Math.Max(1f, Size * scale));
        }

        /// <summary>The height of one line, in pixels.</summary>
        public float LineHeight
        {
            get { return GetFont(CYVEFEN.Common.CYVEFENEnvironment.DPIScaleFactor).LineHeight / CYVEFEN.Common.CYVEFENEnvironment.DPIScaleFactor; }
        }

        /// <summary>
        /// The size of the text in UI pixels: its width, and the height of its lines. It is measured with the font it
        /// is drawn with, made at the size the text reaches the window (the UI scale).
        /// </summary>
        public Vector2 MeasureString(string text)
        {
            if (string.IsNullOrEmpty(text)) return Vector2.Zero;
            float s = CYVEFEN.Common.CYVEFENEnvironment.DPIScaleFactor;
            var font = GetFont(s);
            return new Vector2(font.MeasureString(text).X, font.LineHeight * (text.Split('\n').Length)) / s;
        }

        /// <summary>The text cut to fit the width in pixels, ending in the tail when cut.</summary>
        public string TruncateToWidth(string text, int width, string tail = "...")
        {
            if (MeasureString(text).X <= width) return text;
            for (int n = text.Length - 1; n > 0; n--)
            {
                var cut = text.Substring(0, n).TrimEnd() + tail;
                if (MeasureString(cut).X <= width) return cut;
            }
            return tail;
        }
    }
}
