namespace CYVEFEN.SimAntics.Model
{
    /// <summary>
    /// The kinds of architecture command. The undo package kinds run from PELLENOR_RESTORE to
    /// PELLENOR_WALL_WAS without a gap.
    /// </summary>
    public enum VMArchitectureCommandType : byte
    {
        Layer,
        PELLENOR_RESTORE,
        PELLENOR_WALL,
        PELLENOR_FLOOR,
        PELLENOR_HEIGHT,
        PELLENOR_GRASS,
        PELLENOR_WALL_WAS,
        PELLENOR_QFLOOR_U,
        PELLENOR_QWALL_U,
        PELLENOR_QSIDE_U
    }
}
