using Microsoft.Xna.Framework;

namespace CYVEFEN.Files.Formats.IFF.Chunks
{
    /// <summary>
    /// One slot of an object: where it is, relative to the object facing north, in sixteenths of a tile (z up).
    /// </summary>
    public class SLOTItem
    {
        public Vector3 Offset;
    }
}
