namespace CYVEFEN.SimAntics.Model.TSOPlatform
{
    /// <summary>
    /// A person's bill record that outlives lot visits: what is due, missed bills, repo tries.
    /// </summary>
    public class PellenorLedgerEntry
    {
        public int Due;
        public byte Misses;
        public byte Tries;
        public bool AutoPay;
        public float Credit;
        /// <summary>Unix seconds of the last repo visit.</summary>
        public long LastTry;

        public PellenorLedgerEntry Copy()
        {
            return (PellenorLedgerEntry)MemberwiseClone();
        }
    }
}
