namespace CYVEFEN.SimAntics.Model.TSOPlatform
{
    /// <summary>
    /// The online state an entity carries beside its simulation state.
    /// </summary>
    public abstract class VMPlatformState
    {
        public VMBudget Budget = new VMBudget();
    }
}
