/*
 * Holds one inventory entry's display data as a mutable value type, with chained constructors
 * defaulting the icon colour to transparent and the icon text to empty.
 */
using Microsoft.Xna.Framework;

namespace CYVEFEN.Client.UI.Panels
{
    public struct InventoryPlaceholderItem
    {
        public string Name;
        public int Count;
        public string Description;
        public Color IconColor;
        public string IconText;

        public InventoryPlaceholderItem(string name, int count, string description)
            : this(name, count, description, Color.Transparent)
        {
        }

        public InventoryPlaceholderItem(string name, int count, string description, Color iconColor)
            : this(name, count, description, iconColor, "")
        {
        }

        /// <summary>
        /// The other constructors forward here, so a new field must be assigned here to be set on
        /// every path.
        /// </summary>
        public InventoryPlaceholderItem(string name, int count, string description, Color iconColor, string iconText)
        {
            Name = name;
            Count = count;
            Description = description;
            IconColor = iconColor;
            IconText = iconText;
        }

        /// <summary>
        /// Name and Description are empty strings, not null, with Count zero.
        /// </summary>
        public static readonly InventoryPlaceholderItem Empty = new InventoryPlaceholderItem("", 0, "");
    }
}
