namespace CYVEFEN.Content.Upgrades.Model
{
    /// <summary>
    /// One level of an upgrade file. Price is empty (same as the level below), a whole price ("1500") or a rise over the level
    /// below ("+500"). A hidden level is only reached by a crafter, past the object's limit.
    /// </summary>
    public class UpgradeLevel
    {
        public string Name;
        public string Price;
        public bool? Hidden;
    }
}
