using CYVEFEN.Client.UI.Framework;

namespace CYVEFEN.Client.UI.Controls
{
    /// <summary>
    /// What an alert shows: a title, a message, an element of its own under the message (GenericAddition: a colour
    /// picker ...), and its buttons (null: a lone OK); Width, when above 0, widens or narrows the alert.
    /// </summary>
    public class UIAlertOptions
    {
        public string Title = "";
        public string Message = "";
        public UIElement GenericAddition;
        public int Width;
        public UIAlertButton[] Buttons;
    }
}
