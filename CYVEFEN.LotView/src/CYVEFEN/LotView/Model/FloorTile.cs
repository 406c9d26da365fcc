namespace CYVEFEN.LotView.Model
{
    /// <summary>
    /// One tile's floor: its pattern (0 is no floor).
    /// </summary>
    public struct FloorTile
    {
        public ushort Pattern;
    }
}
