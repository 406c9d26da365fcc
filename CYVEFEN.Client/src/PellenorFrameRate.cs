using System;
using CYVEFEN.Common;

namespace CYVEFEN.Client.UI.Panels
{
    /// <summary>
    /// The game's frame-rate cap.
    /// </summary>
    public static class PellenorFrameRate
    {
        /// <summary>Holds the game loop to CYVEFENEnvironment.RefreshRate frames a second (a fixed step).</summary>
        public static void Apply()
        {
            var game = GameFacade.Game;
            if (game == null || CYVEFENEnvironment.RefreshRate <= 0) return;
            var step = TimeSpan.FromSeconds(1.0 / CYVEFENEnvironment.RefreshRate);
            if (game.IsFixedTimeStep && game.TargetElapsedTime == step) return;
            game.IsFixedTimeStep = true;
            game.TargetElapsedTime = step;
        }
    }
}
