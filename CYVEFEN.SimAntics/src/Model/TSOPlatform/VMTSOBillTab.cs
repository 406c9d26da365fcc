namespace CYVEFEN.SimAntics.Model.TSOPlatform
{
    /// <summary>
    /// One person's line on the lot's bills.
    /// </summary>
    public class VMTSOBillTab
    {
        public float Accrued;
        public int Due;
        public byte Misses;
        public bool AutoPay;
        public int LastBill;
    }
}
