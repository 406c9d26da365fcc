using System;

namespace CYVEFEN.SimAntics.Model
{
    /// <summary>
    /// How a placement is asked for. PellenorFree skips the test against other objects.
    /// </summary>
    [Flags]
    public enum VMPlaceRequestFlags
    {
        Default = 0,
        UserBuildableLimit = 1,
        PellenorFree = 2
    }
}
