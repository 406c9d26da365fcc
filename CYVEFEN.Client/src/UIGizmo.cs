using CYVEFEN.Client.Utils;
using CYVEFEN.Common.DataService.Model;

namespace CYVEFEN.Client.UI.Panels
{
    /// <summary>
    /// The city gizmo's state: the player's city avatar, set when the lot starts.
    /// </summary>
    public class UIGizmo
    {
        public Binding<Avatar> CurrentAvatar = new Binding<Avatar>();
    }
}
