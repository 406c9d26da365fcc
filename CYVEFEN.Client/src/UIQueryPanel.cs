using CYVEFEN.Client.UI.Framework;

namespace CYVEFEN.Client.UI.Panels
{
    /// <summary>
    /// The object query panel (a catalogue item's or an object's details, or a trade). This program opens none; the
    /// layout places a trade (Mode 2) above the object window.
    /// </summary>
    public class UIQueryPanel : UIContainer
    {
        /// <summary>What it shows; 2 is a trade.</summary>
        public int Mode;
    }
}
