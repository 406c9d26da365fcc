using System.Collections.Generic;
using CYVEFEN.Client.UI.Framework;
using CYVEFEN.Client.UI.Panels;
using Microsoft.Xna.Framework;

namespace CYVEFEN.Client.UI.Controls
{
    /// <summary>
    /// A message box (UIScreen.GlobalShowAlert): the title as its caption, the message wrapped below, and the OK, No
    /// and Cancel buttons in a row along the bottom, centred; an X button is the close button at the top right. A
    /// click on a button runs its handler (which removes the alert when it is done with it) or, without one, closes
    /// the alert.
    /// </summary>
    public class UIAlert : UIDialog
    {
        private const int Width = 360, Pad = 20, Top = 40, ButtonW = 88, ButtonH = 28, Gap = 10;

        /// <summary>The bottom row's buttons, in the order given.</summary>
        public List<UIButton> ButtonElements = new List<UIButton>();

        public UIAlert(UIAlertOptions options) : base(HasX(options) ? UIDialogStyle.Close : UIDialogStyle.Standard, true)
        {
            Caption = options.Title;
            var style = TextStyle.DefaultLabel.Clone();
            style.Size = 10;
            style.Shadow = false;
            style.Color = PellenorSkin.Solid(PellenorUI.Col("text"));
            int textW = Width - Pad * 2;
            int lines = string.IsNullOrEmpty(options.Message) ? 0 : UILabel.Wrap(options.Message, style, textW).Count;
            int textH = (int)System.Math.Ceiling(lines * style.LineHeight);
            Add(new UILabel
            {
                Caption = options.Message,
                CaptionStyle = style,
                Wrapped = true,
                Alignment = TextAlignment.Center | TextAlignment.Top,
                Position = new Vector2(Pad, Top),
                Size = new Vector2(textW, textH),
            });
            int y = Top + textH + (lines > 0 ? 16 : 0);
            var row = new List<UIAlertButton>();
            foreach (var b in options.Buttons ?? UIAlertButton.Ok())
            {
                if (b.Type == UIAlertButtonType.X) CloseButton.OnButtonClick += Click(b);
                else row.Add(b);
            }
            float x = (Width - (row.Count * ButtonW + (row.Count - 1) * Gap)) / 2f;
            foreach (var b in row)
            {
                var button = PellenorUI.WordButton(b.Caption ?? Word(b.Type), ButtonW, ButtonH);
                button.Position = new Vector2(x, y);
                button.OnButtonClick += Click(b);
                Add(button);
                ButtonElements.Add(button);
                x += ButtonW + Gap;
            }
            SetSize(Width, y + (row.Count > 0 ? ButtonH : 0) + Pad);
        }

        private static bool HasX(UIAlertOptions options)
        {
            foreach (var b in options.Buttons ?? new UIAlertButton[0])
                if (b.Type == UIAlertButtonType.X) return true;
            return false;
        }

        private static string Word(UIAlertButtonType type)
        {
            switch (type)
            {
                case UIAlertButtonType.No: return "No";
                case UIAlertButtonType.Cancel: return "Cancel";
                default: return "OK";
            }
        }

        private ButtonClickDelegate Click(UIAlertButton b)
        {
            return button =>
            {
                if (b.Handler != null) b.Handler(button);
                else UIScreen.RemoveDialog(this);
            };
        }
    }
}
