namespace CYVEFEN.Content.Upgrades.Model.Runtime
{
    /// <summary>
    /// A level of a loaded upgrade file, at its index.
    /// </summary>
    public class RuntimeUpgradeLevel
    {
        public int Index;
        public UpgradeLevel Level;
    }
}
