using System;
using CYVEFEN.Common;

namespace CYVEFEN.Client.UI.Panels
{
    /// <summary>
    /// The interface scale. This program has no options dialog to choose a scale in; the live settings' "Auto fit"
    /// picks it from the window.
    /// </summary>
    public class UIDPIScaleDialog
    {
        /// <summary>
        /// With scale.auto on, sets the UI scale from the window's size: 100% at scale.ref.w x scale.ref.h, the
        /// smaller of the two ratios, held between scale.min and scale.max.
        /// </summary>
        public static void PellenorAutoTick()
        {
            if (PellenorLive.F("scale.auto", 1f) <= 0f) return;
            var gd = GameFacade.GraphicsDevice;
            if (gd == null) return;
            float w = gd.PresentationParameters.BackBufferWidth, h = gd.PresentationParameters.BackBufferHeight;
            float s = Math.Min(w / PellenorLive.F("scale.ref.w", 1900f), h / PellenorLive.F("scale.ref.h", 1000f));
            s = Math.Max(PellenorLive.F("scale.min", 0.7f), Math.Min(PellenorLive.F("scale.max", 3f), s));
            // The layout sees the new screen size in UI pixels and places its panels again.
            CYVEFENEnvironment.DPIScaleFactor = s;
        }
    }
}
