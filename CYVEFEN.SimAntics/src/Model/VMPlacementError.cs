namespace CYVEFEN.SimAntics.Model
{
    /// <summary>
    /// Why a placement failed, or Success.
    /// </summary>
    public enum VMPlacementError
    {
        Success,
        LocationOutOfBounds,
        CantIntersectOtherObjects,
        WallInWay,
        MustBeAgainstWall
    }
}
