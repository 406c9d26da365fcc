namespace CYVEFEN.Client.UI.Panels
{
    // SKELETON
    public class UIObjectHolder
    {
        public object Holding;
        public bool DonateMode;
        public void PellenorDrop() { }
    }
}
