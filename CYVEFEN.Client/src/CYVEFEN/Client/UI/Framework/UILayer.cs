using System.Collections.Generic;
using CYVEFEN.Common.Rendering.Framework.Model;
using Microsoft.Xna.Framework;

namespace CYVEFEN.Client.UI.Framework
{
    /// <summary>
    /// The screen manager: a stack of screens, the newest one current, updated and drawn each frame. Drawing is two
    /// passes: PreDraw, before anything reaches the window (render targets), then Draw.
    /// </summary>
    public class UILayer
    {
        private List<UIScreen> Screens = new List<UIScreen>();

        public UIScreen CurrentUIScreen
        {
            get { return Screens.Count == 0 ? null : Screens[Screens.Count - 1]; }
        }

        /// <summary>The screens are drawn in UI pixels, scaled to the window by the UI scale.</summary>
        private static Matrix Scale
        {
            get { return Matrix.CreateScale(CYVEFEN.Common.CYVEFENEnvironment.DPIScaleFactor); }
        }

        public void AddScreen(UIScreen screen)
        {
            Screens.Add(screen);
        }

        public void Update(UpdateState state)
        {
            CurrentUIScreen?.Update(state);
        }

        public void PreDraw(UISpriteBatch batch)
        {
            var screen = CurrentUIScreen;
            if (screen == null) return;
            batch.UIBegin(Scale);
            screen.PreDraw(batch);
            batch.UIEnd();
        }

        public void Draw(UISpriteBatch batch)
        {
            var screen = CurrentUIScreen;
            if (screen == null) return;
            batch.UIBegin(Scale);
            screen.Draw(batch);
            batch.UIEnd();
        }
    }
}
