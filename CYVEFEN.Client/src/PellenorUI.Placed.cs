using System.Reflection;
using CYVEFEN.Client.UI.Framework;

namespace CYVEFEN.Client.UI.Panels
{
    public static partial class PellenorUI
    {
        /// <summary>
        /// A put or hide line bound to the panel member it places: the room it is placed in, whether it is parked
        /// away, the cached panel's overlay, and the element it was last applied to.
        /// </summary>
        public class Placed
        {
            public Line L;
            public MemberInfo Member;
            public Box Ref;
            public bool Hidden;
            public UIContainer Overlay;
            public UIElement Cur;
            public int GhostState;
            public string ShrunkFor;
        }
    }
}
