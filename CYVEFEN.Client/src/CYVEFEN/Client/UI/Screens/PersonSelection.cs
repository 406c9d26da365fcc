using CYVEFEN.Client.UI.Framework;
using CYVEFEN.Client.UI.Panels;

namespace CYVEFEN.Client.UI.Screens
{
    /// <summary>
    /// The sim selection screen. This program opens straight on the lot, so it is never shown; the layout's version
    /// check (which runs only outside a lot) reaches its update offer.
    /// </summary>
    public class PersonSelection : UIScreen
    {
        /// <summary>Tells the player, on whatever screen is up, that a newer client is out and where to get it.</summary>
        public static void PellenorStartUpdateAnywhere(string version, string url)
        {
            PellenorUI.Toast("Version " + version + " is out: " + url);
        }
    }
}
