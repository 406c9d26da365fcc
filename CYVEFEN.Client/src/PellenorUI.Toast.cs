using CYVEFEN.Client.UI.Controls;
using CYVEFEN.Client.UI.Framework;
using Microsoft.Xna.Framework;

namespace CYVEFEN.Client.UI.Panels
{
    public static partial class PellenorUI
    {
        /// <summary>Updates a toast stays up for: three seconds.</summary>
        private static int ToastFrames { get { return CYVEFEN.Common.CYVEFENEnvironment.RefreshRate * 3; } }
        private static readonly object ToastLock = new object();

        /// <summary>
        /// Shows a short message at the top of the current screen, in the warning colour when bad. Callable from any
        /// thread: the message is handed to the next Tick, which shows it.
        /// </summary>
        public static void Toast(string text, bool bad = false)
        {
            if (text == null) return;
            lock (ToastLock)
            {
                ToastText = text;
                ToastBad = bad;
            }
        }

        /// <summary>
        /// Shows a message Toast handed over, on the current screen and over everything on it, and takes the toast
        /// down when its time is up.
        /// </summary>
        static void ToastTick()
        {
            string text;
            bool bad;
            lock (ToastLock)
            {
                text = ToastText;
                bad = ToastBad;
                ToastText = null;
            }
            var screen = UIScreen.Current;
            if (text != null && screen != null)
            {
                if (ToastLabel == null)
                {
                    ToastBack = new UIImage();
                    ToastLabel = new UILabel();
                }
                var style = TextStyle.DefaultLabel.Clone();
                style.Size = 10;
                style.Shadow = false;
                style.Color = PellenorSkin.Solid(Col(bad ? "close" : "text"));
                float w = style.MeasureString(text).X + 32, h = 30, r = 10;
                PellenorSkin.Apply(ToastBack, PellenorSkin.Panel(r, r, r, r, Col("body", 0.95f), Col(bad ? "close" : "edge"), 1), r, w, h);
                ToastBack.Position = new Vector2((float)System.Math.Round((screen.ScreenWidth - w) / 2), 44);
                ToastLabel.CaptionStyle = style;
                ToastLabel.Caption = text;
                ToastLabel.Size = new Vector2(w, h);
                ToastLabel.Alignment = TextAlignment.Center | TextAlignment.Middle;
                ToastLabel.Position = ToastBack.Position;
                // Added again each time, so the newest toast sits over whatever opened since.
                if (ToastBack.Parent != null) ToastBack.Parent.Remove(ToastBack);
                if (ToastLabel.Parent != null) ToastLabel.Parent.Remove(ToastLabel);
                screen.Add(ToastBack);
                screen.Add(ToastLabel);
                ToastLeft = ToastFrames;
            }
            if (ToastLeft > 0 && --ToastLeft == 0)
            {
                if (ToastBack.Parent != null) ToastBack.Parent.Remove(ToastBack);
                if (ToastLabel.Parent != null) ToastLabel.Parent.Remove(ToastLabel);
            }
        }
    }
}
