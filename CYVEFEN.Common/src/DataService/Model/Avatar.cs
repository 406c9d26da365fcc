namespace CYVEFEN.Common.DataService.Model
{
    /// <summary>
    /// An avatar of the city as the data service holds it.
    /// </summary>
    public class Avatar
    {
        public uint Avatar_Id { get; set; }
        public string Avatar_Name { get; set; }
        public bool Avatar_IsOnline { get; set; }
        /// <summary>Bits: 1 privacy, 2 away, 4 staff shown.</summary>
        public byte Avatar_PrivacyMode { get; set; }
    }
}
