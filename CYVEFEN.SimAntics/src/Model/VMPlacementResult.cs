namespace CYVEFEN.SimAntics.Model
{
    /// <summary>
    /// The outcome of a placement.
    /// </summary>
    public class VMPlacementResult
    {
        public VMPlacementError Status;

        public VMPlacementResult(VMPlacementError status)
        {
            Status = status;
        }
    }
}
