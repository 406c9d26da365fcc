namespace CYVEFEN.Content.Upgrades.Model
{
    /// <summary>
    /// Where one object sits in its upgrade file: the level index its own catalogue price buys (its level 0) and the
    /// highest index a plain upgrade may reach (null: the last level).
    /// </summary>
    public class ObjectUpgradeConfig
    {
        public uint GUID;
        public int Level;
        public int? Limit;
    }
}
