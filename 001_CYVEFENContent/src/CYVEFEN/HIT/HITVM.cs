namespace CYVEFEN.HIT
{
    /// <summary>
    /// The sound engine: one for the process.
    /// </summary>
    public class HITVM
    {
        private static HITVM INSTANCE;

        public static HITVM Get()
        {
            if (INSTANCE == null) INSTANCE = new HITVM();
            return INSTANCE;
        }
    }
}
