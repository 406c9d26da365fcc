using CYVEFEN.Client.Utils;
using CYVEFEN.Common.DataService.Model;

namespace CYVEFEN.Client.UI.Panels
{
    // SKELETON
    public class UIGizmo
    {
        public Binding<Avatar> CurrentAvatar = new Binding<Avatar>();
    }
}
