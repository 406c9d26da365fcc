namespace CYVEFEN.Client.UI.Controls
{
    /// <summary>
    /// One button of an alert: its kind, what a click on it does (null: it closes the alert) and its caption (null:
    /// the kind's own word).
    /// </summary>
    public class UIAlertButton
    {
        public UIAlertButtonType Type;
        public ButtonClickDelegate Handler;
        public string Caption;

        public UIAlertButton(UIAlertButtonType type, ButtonClickDelegate handler = null, string caption = null)
        {
            Type = type;
            Handler = handler;
            Caption = caption;
        }

        /// <summary>A lone OK button that closes the alert.</summary>
        public static UIAlertButton[] Ok()
        {
            return new[] { new UIAlertButton(UIAlertButtonType.OK) };
        }
    }
}
