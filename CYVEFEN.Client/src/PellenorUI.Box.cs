namespace CYVEFEN.Client.UI.Panels
{
    public static partial class PellenorUI
    {
        /// <summary>
        /// A rectangle in a panel's coordinates: a frame's place, a part's reference room or a menu's hit area.
        /// </summary>
        public struct Box
        {
            public float X, Y, W, H;

            public Box(float x, float y, float w, float h)
            {
                X = x; Y = y; W = w; H = h;
            }
        }
    }
}
