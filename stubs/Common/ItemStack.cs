// Stands in for a row of the city database's item inventory (one stack of items an avatar holds), which is not part of
// this client. The lot's global link stand-in and the city server stand-in share one store of these.
namespace CYVEFEN.Common.DataService.Model
{
    public class ItemStack
    {
        public uint Slot;
        public string ItemID = "";
        public string Name = "";
        public string Description = "";
        /// <summary>The few letters drawn on the item's icon.</summary>
        public string IconText = "";
        /// <summary>The icon's colour as 0xRRGGBB.</summary>
        public uint IconColor;
        public uint Quantity;
        public uint MaxStack;
    }
}
