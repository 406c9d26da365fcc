using System;

namespace CYVEFEN.LotView.Model
{
    /// <summary>
    /// Facing, one bit per eighth of a turn, clockwise from north: log2 of a value is its eighth-turn index.
    /// </summary>
    [Flags]
    public enum Direction : byte
    {
        NORTH = 1,
        NORTHEAST = 2,
        EAST = 4,
        SOUTHEAST = 8,
        SOUTH = 16,
        SOUTHWEST = 32,
        WEST = 64,
        NORTHWEST = 128
    }
}
