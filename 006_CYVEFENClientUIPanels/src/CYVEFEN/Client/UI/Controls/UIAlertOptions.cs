namespace CYVEFEN.Client.UI.Controls
{
    /// <summary>
    /// What an alert shows: a title, a message, and its buttons (null: a lone OK).
    /// </summary>
    public class UIAlertOptions
    {
        public string Title = "";
        public string Message = "";
        public UIAlertButton[] Buttons;
    }
}
