using System.Reflection;
using CYVEFEN.Client.UI.Controls;
using CYVEFEN.Client.UI.Framework;

namespace CYVEFEN.Client.UI.Panels
{
    public static partial class PellenorUI
    {
        /// <summary>
        /// A new button that mirrors a hidden game button (Member, last found as Target) or runs a special action,
        /// with the captions and tooltips it shows for the original's selected and plain states.
        /// </summary>
        public class Proxy
        {
            public UIButton Button;
            public MemberInfo Member;
            public UIButton Target;
            public bool TabHidden;
            public string Special;
            public bool Ghost;
            public bool HideOff;
            public MemberInfo When;
            public string TextOn, TextOff, TipOn, TipOff;

            /// <summary>A click on the mirror clicks the original game button.</summary>
            public void Press(UIElement btn)
            {
                if (Target != null) PellenorUI.Press(Target);
            }
        }
    }
}
