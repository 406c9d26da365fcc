/*
 * Reads the buy catalogue once, when constructed, into a table keyed by GUID, and answers lookups
 * by GUID or by category from that table. A null content folder leaves the table empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CYVEFEN.Content.Interfaces;

namespace CYVEFEN.Content
{
    /// <summary>
    /// The buy catalogue, read from catalog.txt in the content folder: guid|category|price|name a line.
    /// </summary>
    public class WorldObjectCatalog
    {
        private Dictionary<uint, ObjectCatalogItem> ItemsByGUID = new Dictionary<uint, ObjectCatalogItem>();

        public WorldObjectCatalog(string basePath)
        {
            if (basePath == null) return;
            foreach (var f in PlainData.Records(Path.Combine(basePath, "catalog.txt")))
            {
                // The category field is read with sbyte.Parse, so it must lie between -128 and 127
                // or the load throws.
                var item = new ObjectCatalogItem
                {
                    GUID = PlainData.UInt(f[0]),
                    Category = sbyte.Parse(PlainData.Field(f, 1)),
                    Price = PlainData.UInt(PlainData.Field(f, 2)),
                    Name = PlainData.Field(f, 3)
                };
                // A later line with the same GUID replaces the earlier item.
                ItemsByGUID[item.GUID] = item;
            }
        }

        public ObjectCatalogItem? GetItemByGUID(uint guid)
        {
            ObjectCatalogItem item;
            if (ItemsByGUID.TryGetValue(guid, out item)) return item;
            return null;
        }

        /// <summary>
        /// The items of one category, in the order of the file.
        /// </summary>
        public List<ObjectCatalogItem> GetItemsByCategory(sbyte category)
        {
            var result = new List<ObjectCatalogItem>();
            // Scans every loaded item, so each call costs the size of the whole catalogue.
            foreach (var item in ItemsByGUID.Values) if (item.Category == category) result.Add(item);
            return result;
        }
    }
}
