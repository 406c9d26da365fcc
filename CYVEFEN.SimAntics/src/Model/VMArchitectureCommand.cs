namespace CYVEFEN.SimAntics.Model
{
    /// <summary>
    /// One architecture edit: its kind, coordinates, level, pattern and style, and the player.
    /// </summary>
    public struct VMArchitectureCommand
    {
        public VMArchitectureCommandType Type;
        public int x, y, x2, y2;
        public sbyte level;
        public ushort pattern;
        public ushort style;
        public uint CallerUID;
    }
}
