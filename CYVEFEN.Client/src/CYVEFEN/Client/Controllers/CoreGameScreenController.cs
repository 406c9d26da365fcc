using CYVEFEN.Client.UI.Framework;
using CYVEFEN.Client.UI.Panels;
using CYVEFEN.Client.UI.Screens;

namespace CYVEFEN.Client.Controllers
{
    /// <summary>
    /// What the in-lot screen's panels ask of the game: here, a sim's page. One page is open at a time.
    /// </summary>
    public class CoreGameScreenController
    {
        private CoreGameScreen Screen;
        private PellenorSimPage Page;

        public CoreGameScreenController(CoreGameScreen screen)
        {
            Screen = screen;
        }

        /// <summary>Opens the page of the sim with this persist id, in place of the page open before.</summary>
        public void ShowPersonPage(uint avatarId)
        {
            if (Page != null) UIScreen.RemoveDialog(Page);
            Page = new PellenorSimPage(Screen.vm, avatarId);
            UIScreen.GlobalShowDialog(Page, false);
        }
    }
}
