using System;
using System.Collections.Generic;
using CYVEFEN.Client.UI.Framework;
using CYVEFEN.Common.Rendering.Framework.Model;
using Microsoft.Xna.Framework;

namespace CYVEFEN.Client.UI.Controls
{
    /// <summary>
    /// A list of rows in columns, RowHeight pixels a row, VisibleRows of them shown from ScrollOffset. A click selects
    /// the row under the mouse; the selected row is filled with SelectionFillColor.
    /// </summary>
    public class UIListBox : UIElement
    {
        public TextStyle FontStyle = Framework.TextStyle.DefaultLabel;
        /// <summary>The rows' text styles per state.</summary>
        public UIListBoxTextStyle TextStyle = new UIListBoxTextStyle();
        public Color SelectionFillColor = new Color(0, 0, 0, 80);
        public int RowHeight = 18;
        public int VisibleRows = 10;
        public List<UIListBoxColumn> Columns = new List<UIListBoxColumn>();
        public List<UIListBoxItem> Items = new List<UIListBoxItem>();

        private int _SelectedIndex = -1;
        /// <summary>The selected row, -1 for none.</summary>
        public int SelectedIndex
        {
            get { return _SelectedIndex; }
            set { _SelectedIndex = value; Invalidate(); }
        }

        private int _ScrollOffset;
        /// <summary>The first row shown.</summary>
        public int ScrollOffset
        {
            get { return _ScrollOffset; }
            set { _ScrollOffset = Math.Max(0, value); Invalidate(); }
        }

        public float Width
        {
            get { return Size.X; }
        }

        public float Height
        {
            get { return Size.Y; }
        }

        private int HoverRow = -1;

        public void SetSize(float width, float height)
        {
            Size = new Vector2(width, height);
        }

        /// <summary>The row at the point (own units), or -1.</summary>
        private int RowAt(Vector2 local)
        {
            if (!InSize(local) || RowHeight <= 0) return -1;
            int row = _ScrollOffset + (int)(local.Y / RowHeight);
            return row < _ScrollOffset + VisibleRows && row < Items.Count ? row : -1;
        }

        public override bool HitTest(Vector2 local)
        {
            return InSize(local);
        }

        public override void OnMouseDown(UpdateState state)
        {
            int row = RowAt(GetMousePosition(state.MouseState));
            if (row >= 0 && !Items[row].Disabled) SelectedIndex = row;
        }

        public override void Update(UpdateState state)
        {
            base.Update(state);
            int row = Hovered ? RowAt(GetMousePosition(state.MouseState)) : -1;
            if (row != HoverRow) { HoverRow = row; Invalidate(); }
        }

        public override void Draw(UISpriteBatch batch)
        {
            var normal = TextStyle.Normal ?? FontStyle;
            for (int i = 0; i < VisibleRows && _ScrollOffset + i < Items.Count; i++)
            {
                int index = _ScrollOffset + i;
                var item = Items[index];
                float y = i * RowHeight;
                if (index == _SelectedIndex) DrawLocalRect(batch, new Vector2(0, y), new Vector2(Size.X, RowHeight), SelectionFillColor);
                var style = item.Disabled ? TextStyle.Disabled : index == _SelectedIndex ? TextStyle.Selected : index == HoverRow ? TextStyle.Highlighted : null;
                style = style ?? normal;
                float x = 0;
                for (int c = 0; c < item.Columns.Length; c++)
                {
                    float w = c < Columns.Count ? Columns[c].Width : Size.X - x;
                    var text = item.Columns[c] == null ? "" : style.TruncateToWidth(item.Columns[c].ToString(), (int)w);
                    DrawLocalString(batch, text, new Vector2(x, y + (RowHeight - style.LineHeight) / 2), style, style.Color);
                    x += w;
                }
            }
        }
    }
}
