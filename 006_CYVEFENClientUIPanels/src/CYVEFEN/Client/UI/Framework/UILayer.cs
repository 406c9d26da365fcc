using System.Collections.Generic;
using CYVEFEN.Common.Rendering.Framework.Model;
using Microsoft.Xna.Framework.Graphics;

namespace CYVEFEN.Client.UI.Framework
{
    /// <summary>
    /// The screen manager: a stack of screens, the newest one current, updated and drawn each frame.
    /// </summary>
    public class UILayer
    {
        private List<UIScreen> Screens = new List<UIScreen>();

        public UIScreen CurrentUIScreen
        {
            get { return Screens.Count == 0 ? null : Screens[Screens.Count - 1]; }
        }

        public void AddScreen(UIScreen screen)
        {
            Screens.Add(screen);
        }

        public void Update(UpdateState state)
        {
            CurrentUIScreen?.Update(state);
        }

        public void Draw(SpriteBatch batch)
        {
            CurrentUIScreen?.Draw(batch);
        }
    }
}
