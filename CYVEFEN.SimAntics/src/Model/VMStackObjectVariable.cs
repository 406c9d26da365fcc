namespace CYVEFEN.SimAntics.Model
{
    /// <summary>
    /// The per-object values every entity carries beside its attributes.
    /// </summary>
    public enum VMStackObjectVariable : short
    {
        Graphic = 0,
        DirtyLevel = 1,
        LightingContribution = 2,
        UseCount = 3,
        /// <summary>Object flags; 4 = placed against a wall or the ceiling.</summary>
        Flags = 4,
        /// <summary>The wall sides an object hangs on (low 4 bits).</summary>
        WallPlacementFlags = 5,
        /// <summary>How many values there are (room up to 63, which hiding reads as the ceiling flags).</summary>
        Count = 64
    }
}
