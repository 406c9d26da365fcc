namespace CYVEFEN.SimAntics.Model
{
    /// <summary>
    /// An outfit by its 64-bit content id ((file id &lt;&lt; 32) | type).
    /// </summary>
    public class VMOutfitReference
    {
        public ulong ID;

        public VMOutfitReference(ulong contentId)
        {
            ID = contentId;
        }
    }
}
