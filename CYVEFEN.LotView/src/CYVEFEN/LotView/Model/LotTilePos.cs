using System;

namespace CYVEFEN.LotView.Model
{
    /// <summary>
    /// A position on the lot in sixteenths of a tile, with its floor level (1 is the ground floor).
    /// </summary>
    public struct LotTilePos : IEquatable<LotTilePos>
    {
        public static readonly LotTilePos OUT_OF_WORLD = new LotTilePos(short.MinValue, short.MinValue, 1);

        public short x;
        public short y;
        public sbyte Level;

        public LotTilePos(short x, short y, sbyte level)
        {
            this.x = x;
            this.y = y;
            this.Level = level;
        }

        /// <summary>
        /// The tile this position lies on (floor division, so a position just left of tile 0 is on tile -1).
        /// </summary>
        public short TileX
        {
            get { return (short)(x >> 4); }
        }

        public short TileY
        {
            get { return (short)(y >> 4); }
        }

        /// <summary>
        /// The centre of a whole tile: tile (2, 3) gives (40, 56).
        /// </summary>
        public static LotTilePos FromBigTile(short x, short y, sbyte level)
        {
            return new LotTilePos((short)(x * 16 + 8), (short)(y * 16 + 8), level);
        }

        public static bool operator ==(LotTilePos a, LotTilePos b)
        {
            return a.x == b.x && a.y == b.y && a.Level == b.Level;
        }

        public static bool operator !=(LotTilePos a, LotTilePos b)
        {
            return !(a == b);
        }

        public bool Equals(LotTilePos other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            return obj is LotTilePos && this == (LotTilePos)obj;
        }

        public override int GetHashCode()
        {
            return (x & 0xFFFF) | (y << 16) ^ (Level << 8);
        }

        public override string ToString()
        {
            return "(" + x + ", " + y + ", " + Level + ")";
        }
    }
}
