namespace CYVEFEN.LotView.Model
{
    /// <summary>
    /// One tile's walls: which segments stand, which are taken by objects, the pattern on each side and the style of the two
    /// top edges. A value type, so copying an array of them snapshots the walls.
    /// </summary>
    public struct WallTile
    {
        public WallSegments Segments;
        public WallSegments OccupiedWalls;
        public ushort TopLeftPattern;
        public ushort TopRightPattern;
        public ushort BottomLeftPattern;
        public ushort BottomRightPattern;
        public ushort TopLeftStyle;
        public ushort TopRightStyle;
    }
}
