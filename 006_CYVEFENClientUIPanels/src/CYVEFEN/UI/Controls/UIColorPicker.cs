using CYVEFEN.Client.UI.Framework;

namespace CYVEFEN.UI.Controls
{
    /// <summary>
    /// The colour picker. For now only the switch the layout engine sets: whether it shows its number fields.
    /// </summary>
    public class UIColorPicker : UIElement
    {
        public static bool PellenorFields;
    }
}
