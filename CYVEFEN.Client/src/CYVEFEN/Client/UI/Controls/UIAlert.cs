using System.Collections.Generic;
using CYVEFEN.Client.UI.Framework;
using CYVEFEN.Client.UI.Panels;
using CYVEFEN.Common.Utils;
using Microsoft.Xna.Framework;

namespace CYVEFEN.Client.UI.Controls
{
    /// <summary>
    /// A message box (UIScreen.GlobalShowAlert): the title as its caption, the message wrapped below, the options'
    /// GenericAddition under it, centred, and the OK, No and Cancel buttons in a row along the bottom, centred; an X
    /// button is the close button at the top right. A click on a button runs its handler (which removes the alert when
    /// it is done with it) or, without one, closes the alert. ResponseText holds the alert's answer: the text typed
    /// into a prompt, or what its addition writes there (a colour picker's colour).
    /// </summary>
    public class UIAlert : UIDialog
    {
        private const int DefaultWidth = 360, Pad = 20, Top = 40, ButtonW = 88, ButtonH = 28, Gap = 10;

        /// <summary>The alert's answer (see above); empty until given.</summary>
        public string ResponseText { get; set; } = "";

        /// <summary>The bottom row's buttons, in the order given.</summary>
        public List<UIButton> ButtonElements = new List<UIButton>();

        public UIAlert(UIAlertOptions options) : base(HasX(options) ? UIDialogStyle.Close : UIDialogStyle.Standard, true)
        {
            Caption = options.Title;
            int width = options.Width > 0 ? options.Width : DefaultWidth;
            var style = TextStyle.DefaultLabel.Clone();
            style.Size = 10;
            style.Shadow = false;
            style.Color = PellenorSkin.Solid(PellenorUI.Col("text"));
            int textW = width - Pad * 2;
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
            var addition = options.GenericAddition;
            if (addition != null)
            {
                var box = addition.GetBounds();
                addition.Position = new Vector2((float)System.Math.Floor((width - box.Width * addition.ScaleX) / 2f), y);
                Add(addition);
                y += (int)System.Math.Ceiling(box.Height * addition.ScaleY) + 16;
            }
            var row = new List<UIAlertButton>();
            foreach (var b in options.Buttons ?? UIAlertButton.Ok())
            {
                if (b.Type == UIAlertButtonType.X) CloseButton.OnButtonClick += Click(b);
                else row.Add(b);
            }
            float x = (width - (row.Count * ButtonW + (row.Count - 1) * Gap)) / 2f;
            foreach (var b in row)
            {
                var button = PellenorUI.WordButton(b.Caption ?? Word(b.Type), ButtonW, ButtonH);
                button.Position = new Vector2(x, y);
                button.OnButtonClick += Click(b);
                Add(button);
                ButtonElements.Add(button);
                x += ButtonW + Gap;
            }
            SetSize(width, y + (row.Count > 0 ? ButtonH : 0) + Pad);
        }

        /// <summary>
        /// Asks for a line of text: the message over a box to type into, OK and Cancel. OK closes the alert and hands
        /// the text (line breaks taken out) to done; Cancel only closes it.
        /// </summary>
        public static void Prompt(string title, string message, bool modal, Callback<string> done)
        {
            UIAlert alert = null;
            // The box to type into, on a field of its own.
            var box = new UIContainer();
            var back = new UIImage();
            PellenorSkin.Apply(back, PellenorSkin.Panel(4, 4, 4, 4, PellenorUI.Col("inset", 1f), PellenorUI.Col("edge", 1f), 1f), 4, DefaultWidth - Pad * 2, 26);
            box.Add(back);
            var field = new UITextEdit();
            field.TextStyle = FieldStyle();
            field.Position = new Vector2(6, 4);
            field.SetSize(DefaultWidth - Pad * 2 - 12, 18);
            box.Add(field);
            alert = UIScreen.GlobalShowAlert(new UIAlertOptions
            {
                Title = title,
                Message = message,
                GenericAddition = box,
                Buttons = new[]
                {
                    new UIAlertButton(UIAlertButtonType.OK, b =>
                    {
                        alert.ResponseText = field.CurrentText.Replace("\r", "").Replace("\n", "");
                        UIScreen.RemoveDialog(alert);
                        if (done != null) done(alert.ResponseText);
                    }),
                    new UIAlertButton(UIAlertButtonType.Cancel)
                }
            }, modal);
            // Typing goes into the box at once.
            var screen = UIScreen.Current;
            if (screen != null) screen.Focus = field;
        }

        private static TextStyle FieldStyle()
        {
            var style = TextStyle.DefaultLabel.Clone();
            style.Size = 10;
            style.Shadow = false;
            style.Color = PellenorSkin.Solid(PellenorUI.Col("text"));
            return style;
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
