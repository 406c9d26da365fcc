using System;

namespace CYVEFEN.LotView.Model
{
    /// <summary>
    /// The wall pieces standing on one tile: its four edges and its two diagonals.
    /// </summary>
    [Flags]
    public enum WallSegments
    {
        TopLeft = 1,
        TopRight = 2,
        BottomLeft = 4,
        BottomRight = 8,
        HorizontalDiag = 16,
        VerticalDiag = 32,
        AnyDiag = HorizontalDiag | VerticalDiag
    }
}
