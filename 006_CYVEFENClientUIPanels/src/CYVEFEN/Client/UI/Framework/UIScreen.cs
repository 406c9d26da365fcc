using CYVEFEN.Common.Rendering.Framework.Model;
using Microsoft.Xna.Framework.Graphics;

namespace CYVEFEN.Client.UI.Framework
{
    /// <summary>
    /// A whole-window screen; the current one is GameFacade.Screens.CurrentUIScreen.
    /// </summary>
    public class UIScreen
    {
        public static UIScreen Current
        {
            get { return GameFacade.Screens?.CurrentUIScreen; }
        }

        public virtual void Update(UpdateState state)
        {
        }

        public virtual void Draw(SpriteBatch batch)
        {
        }
    }
}
