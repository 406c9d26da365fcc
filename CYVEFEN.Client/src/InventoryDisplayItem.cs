/*
 * Holds the values one inventory entry displays: its name, count, description, icon color and
 * text, and slot number.
 */
using CYVEFEN.Client.UI.Controls;
using CYVEFEN.Client.UI.Framework;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using CYVEFEN.Content;
using CYVEFEN.SimAntics;
using CYVEFEN.Client.UI.Panels.LotControls;
using CYVEFEN.SimAntics.Entities;

namespace CYVEFEN.Client.UI.Panels
{
    public struct InventoryDisplayItem
    {
        /// <summary>
        /// Shared placeholder entry with blank strings, a count and slot of zero, and a transparent
        /// icon color; as a struct, each use takes its own copy.
        /// </summary>
        public static readonly InventoryDisplayItem Empty = new InventoryDisplayItem("", 0, "", Color.Transparent, "", 0);
        public string Name;
        public uint Count;
        public string Description;
        public Color IconColor;
        public string IconText;
        public uint Slot;

        /// <summary>
        /// Sets every field directly from the matching argument, with no checks.
        /// </summary>
        public InventoryDisplayItem(string name, uint count, string description, Color iconColor, string iconText, uint slot)
        {
            Name = name;
            Count = count;
            Description = description;
            IconColor = iconColor;
            IconText = iconText;
            Slot = slot;
        }
    }
}
