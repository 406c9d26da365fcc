namespace CYVEFEN.LotView.Model
{
    /// <summary>
    /// What the lot view draws; changes to it are registered in Changes.
    /// </summary>
    public class Blueprint
    {
        public BlueprintChanges Changes;

        public Blueprint()
        {
            Changes = new BlueprintChanges(this);
        }
    }
}
