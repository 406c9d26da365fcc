using CYVEFEN.Client.UI.Framework;

namespace CYVEFEN.Client.Utils
{
    /// <summary>
    /// Small helpers for building interface elements.
    /// </summary>
    public static class UIUtils
    {
        /// <summary>
        /// Lets the player drag owner by handle (a part of it). With stayOnScreen the owner is kept on the screen by
        /// UIDragHandler.PellenorKeepAll.
        /// </summary>
        public static UIDragHandler MakeDraggable(UIElement handle, UIContainer owner, bool stayOnScreen)
        {
            var drag = new UIDragHandler(handle, owner, stayOnScreen);
            var parent = handle.Parent ?? owner;
            // Just over the handle, so the parts added after it still get their own clicks. A handle not added yet (a
            // layout frame, put behind the panel's parts next) gets it at the bottom, under the frame it comes with.
            int at = parent.GetChildren().IndexOf(handle);
            parent.AddAt(at < 0 ? 0 : at + 1, drag);
            return drag;
        }
    }
}
