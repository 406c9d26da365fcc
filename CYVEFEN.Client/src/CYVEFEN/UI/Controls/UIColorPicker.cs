using System;
using System.Globalization;
using CYVEFEN.Client.UI.Controls;
using CYVEFEN.Client.UI.Framework;
using CYVEFEN.Client.UI.Panels;
using CYVEFEN.Common.Rendering.Framework.Model;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace CYVEFEN.UI.Controls
{
    /// <summary>
    /// The colour picker, an alert's addition (UIAlertOptions.GenericAddition): a field of hues (across) and their
    /// strength (down), a strip of brightness beside it, and the colour picked with its six hex digits below. Clicking
    /// or dragging in the field or the strip picks; with PellenorFields the hex digits can be typed as well. The colour
    /// picked is written into the alert's ResponseText as a decimal 0xRRGGBB number.
    /// </summary>
    public class UIColorPicker : UIContainer
    {
        /// <summary>Whether the picker shows a field to type the hex digits into.</summary>
        public static bool PellenorFields;

        private const int FieldW = 160, FieldH = 110, StripW = 16, Gap = 8, RowH = 22;

        /// <summary>The colour as hue, strength and brightness, each 0 to 1.</summary>
        private float Hue, Sat, Val = 1f;
        /// <summary>What the mouse holds: 0 nothing, 1 the field, 2 the strip.</summary>
        private int Held;
        private UITextEdit HexField;
        private TextStyle Style;
        private string HexTyped = "";

        public UIColorPicker()
        {
            Style = TextStyle.DefaultLabel.Clone();
            Style.Size = 10;
            Style.Shadow = false;
            Style.Color = PellenorSkin.Solid(PellenorUI.Col("text"));
            Style.CursorColor = Style.Color;
            HexField = new UITextEdit();
            HexField.TextStyle = Style;
            HexField.Position = new Vector2(FieldW + Gap + StripW - 70, FieldH + Gap + 2);
            HexField.SetSize(70, RowH - 4);
            HexField.CurrentText = Hex;
            HexTyped = HexField.CurrentText;
            Add(HexField);
            Size = new Vector2(FieldW + Gap + StripW, FieldH + Gap + RowH);
        }

        /// <summary>The colour picked.</summary>
        public Color Color
        {
            get
            {
                var c = HSV(Hue, Sat, Val);
                return new Color(c.X, c.Y, c.Z);
            }
        }

        /// <summary>The colour as six hex digits.</summary>
        private string Hex
        {
            get
            {
                var c = Color;
                return c.R.ToString("X2") + c.G.ToString("X2") + c.B.ToString("X2");
            }
        }

        private static Vector3 HSV(float h, float s, float v)
        {
            float c = v * s, x = c * (1 - Math.Abs(h * 6 % 2 - 1)), m = v - c;
            Vector3 rgb;
            switch ((int)(h * 6) % 6)
            {
                case 0: rgb = new Vector3(c, x, 0); break;
                case 1: rgb = new Vector3(x, c, 0); break;
                case 2: rgb = new Vector3(0, c, x); break;
                case 3: rgb = new Vector3(0, x, c); break;
                case 4: rgb = new Vector3(x, 0, c); break;
                default: rgb = new Vector3(c, 0, x); break;
            }
            return rgb + new Vector3(m);
        }

        /// <summary>Takes the colour of six hex digits.</summary>
        private void SetHex(string hex)
        {
            int rgb;
            if (hex.Length != 6 || !int.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out rgb)) return;
            float r = (rgb >> 16 & 255) / 255f, g = (rgb >> 8 & 255) / 255f, b = (rgb & 255) / 255f;
            float max = Math.Max(r, Math.Max(g, b)), min = Math.Min(r, Math.Min(g, b)), d = max - min;
            Val = max;
            Sat = max > 0 ? d / max : 0;
            if (d > 0)
            {
                float h = max == r ? (g - b) / d % 6 : max == g ? (b - r) / d + 2 : (r - g) / d + 4;
                Hue = (h / 6 + 1) % 1;
            }
            Picked(false);
        }

        /// <summary>A new colour: shown, written to the alert, and (unless typed there) into the hex field.</summary>
        private void Picked(bool toField)
        {
            if (toField)
            {
                HexField.CurrentText = Hex;
                HexTyped = HexField.CurrentText;
            }
            Write();
            Invalidate();
        }

        /// <summary>The colour into the alert holding the picker, as a decimal 0xRRGGBB number.</summary>
        private void Write()
        {
            var c = Color;
            string text = ((c.R << 16) | (c.G << 8) | c.B).ToString(CultureInfo.InvariantCulture);
            for (var e = Parent; e != null; e = e.Parent)
            {
                var alert = e as UIAlert;
                if (alert == null) continue;
                alert.ResponseText = text;
                return;
            }
        }

        public override bool HitTest(Vector2 local)
        {
            return local.X >= 0 && local.Y >= 0 && local.X < FieldW + Gap + StripW && local.Y < FieldH;
        }

        public override void OnMouseDown(UpdateState state)
        {
            var p = GetMousePosition(state.MouseState);
            Held = p.X < FieldW ? 1 : p.X >= FieldW + Gap ? 2 : 0;
            Pick(p);
        }

        public override void OnMouseUp(UpdateState state)
        {
            Held = 0;
        }

        private void Pick(Vector2 p)
        {
            if (Held == 1)
            {
                Hue = MathHelper.Clamp(p.X / FieldW, 0, 0.999f);
                Sat = 1 - MathHelper.Clamp(p.Y / FieldH, 0, 1);
            }
            else if (Held == 2) Val = 1 - MathHelper.Clamp(p.Y / FieldH, 0, 1);
            else return;
            Picked(true);
        }

        public override void Update(UpdateState state)
        {
            base.Update(state);
            if (Held != 0 && state.MouseState.LeftButton == ButtonState.Pressed) Pick(GetMousePosition(state.MouseState));
            HexField.Visible = PellenorFields;
            // Six hex digits typed take their colour.
            var typed = HexField.CurrentText.Trim().TrimStart('#');
            if (HexField.CurrentText != HexTyped)
            {
                HexTyped = HexField.CurrentText;
                SetHex(typed);
            }
            // The colour shown when the alert opens is its answer until another is picked.
            var alert = Parent as UIAlert;
            if (alert != null && string.IsNullOrEmpty(alert.ResponseText)) Write();
        }

        /// <summary>The field at full brightness: hue across, strength down.</summary>
        private static Texture2D FieldTexture()
        {
            return PellenorSkin.Make("picker.field", FieldW, FieldH, buf =>
            {
                for (int y = 0; y < FieldH; y++)
                    for (int x = 0; x < FieldW; x++)
                    {
                        var c = HSV(x / (float)FieldW, 1 - y / (float)(FieldH - 1), 1);
                        buf[x + y * FieldW] = new Vector4(c, 1);
                    }
            });
        }

        private static Texture2D StripTexture()
        {
            return PellenorSkin.Make("picker.strip", 1, FieldH, buf =>
            {
                for (int y = 0; y < FieldH; y++)
                {
                    float v = 1 - y / (float)(FieldH - 1);
                    buf[y] = new Vector4(v, v, v, 1);
                }
            });
        }

        public override void Draw(UISpriteBatch batch)
        {
            // The field darkens with the brightness picked; its mark and the strip's show where the colour is.
            var field = FieldTexture();
            DrawLocalStretched(batch, field, new Rectangle(0, 0, FieldW, FieldH), Vector2.Zero, new Vector2(FieldW, FieldH), new Color(Val, Val, Val));
            var hue = HSV(Hue, Sat, 1);
            DrawLocalStretched(batch, StripTexture(), new Rectangle(0, 0, 1, FieldH), new Vector2(FieldW + Gap, 0), new Vector2(StripW, FieldH), new Color(hue.X, hue.Y, hue.Z));
            var mark = Val > 0.5f ? Color.Black : Color.White;
            var at = new Vector2(Hue * FieldW, (1 - Sat) * FieldH);
            DrawLocalRect(batch, at - new Vector2(4, 0), new Vector2(9, 1), mark);
            DrawLocalRect(batch, at - new Vector2(0, 4), new Vector2(1, 9), mark);
            DrawLocalRect(batch, new Vector2(FieldW + Gap - 2, (1 - Val) * FieldH - 1), new Vector2(StripW + 4, 2), Color.White);

            // The colour picked, and its hex digits unless they are typed in the field.
            float y = FieldH + Gap;
            DrawLocalRect(batch, new Vector2(0, y), new Vector2(48, RowH), PellenorSkin.Solid(PellenorUI.Col("edge")));
            DrawLocalRect(batch, new Vector2(1, y + 1), new Vector2(46, RowH - 2), Color);
            if (PellenorFields) DrawLocalRect(batch, HexField.Position - new Vector2(4, 2), HexField.Size + new Vector2(8, 4), PellenorSkin.Solid(PellenorUI.Col("inset")));
            else DrawLocalString(batch, "#" + Hex, new Vector2(56, y + 3), Style, Style.Color);
            base.Draw(batch);
        }
    }
}
