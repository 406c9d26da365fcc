using System.Collections.Generic;

namespace CYVEFEN.SimAntics.Model
{
    /// <summary>
    /// One thing in the player's inventory, as the lot knows it.
    /// </summary>
    public class VMInventoryItem
    {
        public uint ObjectPID;
        public uint GUID;
        public string Name = "";
        public uint Value;
        public byte UpgradeLevel;
        public byte AttributeMode;
        public List<int> Attributes = new List<int>();
    }
}
