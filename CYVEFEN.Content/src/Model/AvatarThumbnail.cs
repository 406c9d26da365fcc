using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CYVEFEN.Content.Model
{
    /// <summary>
    /// An outfit's thumbnail: a figure seen from the front on the flat background of a catalogue picture, in the
    /// outfit's top and bottom colours and a skin colour. The texture is painted once.
    /// </summary>
    public class AvatarThumbnail
    {
        public const int Width = 40, Height = 100;
        private static readonly Color Background = new Color(200, 210, 220);
        private static readonly Color Shoes = new Color(50, 44, 40);

        public ulong ID;
        public Color Top, Bottom, Skin;
        private Texture2D Texture;

        public Texture2D Get(GraphicsDevice device)
        {
            if (Texture != null && !Texture.IsDisposed) return Texture;
            var px = new Color[Width * Height];
            for (int i = 0; i < px.Length; i++) px[i] = Background;
            Rect(px, 16, 18, 8, 6, Skin);          // neck
            Rect(px, 6, 23, 5, 27, Top);           // arms
            Rect(px, 29, 23, 5, 27, Top);
            Rect(px, 6, 50, 5, 6, Skin);           // hands
            Rect(px, 29, 50, 5, 6, Skin);
            Rect(px, 11, 22, 18, 31, Top);         // torso
            Rect(px, 12, 53, 7, 37, Bottom);       // legs
            Rect(px, 21, 53, 7, 37, Bottom);
            Rect(px, 11, 90, 8, 5, Shoes);
            Rect(px, 21, 90, 8, 5, Shoes);
            for (int y = 3; y < 20; y++)           // head
                for (int x = 12; x < 28; x++)
                    if (Math.Pow((x + 0.5 - 20) / 7.5, 2) + Math.Pow((y + 0.5 - 11.5) / 8.5, 2) <= 1) px[y * Width + x] = Skin;
            Texture = new Texture2D(device, Width, Height);
            Texture.SetData(px);
            return Texture;
        }

        private static void Rect(Color[] px, int x, int y, int w, int h, Color c)
        {
            for (int j = y; j < y + h; j++)
                for (int i = x; i < x + w; i++)
                    px[j * Width + i] = c;
        }
    }
}
