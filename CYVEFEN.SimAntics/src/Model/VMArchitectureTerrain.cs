namespace CYVEFEN.SimAntics.Model
{
    /// <summary>
    /// Ground heights and grass per tile corner, indexed y * Width + x.
    /// </summary>
    public class VMArchitectureTerrain
    {
        public int Width, Height;
        public short[] Heights;
        public byte[] GrassState;

        public VMArchitectureTerrain(int width, int height)
        {
            Width = width;
            Height = height;
            Heights = new short[width * height];
            GrassState = new byte[width * height];
        }
    }
}
