namespace CYVEFEN.SimAntics
{
    /// <summary>
    /// Counts the VM's ticks (30 a second).
    /// </summary>
    public class VMScheduler
    {
        public uint CurrentTickID;
    }
}
