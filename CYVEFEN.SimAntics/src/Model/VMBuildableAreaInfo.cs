using System;
using CYVEFEN.Content.Interfaces;

namespace CYVEFEN.SimAntics.Model
{
    /// <summary>
    /// The buildable sizes of a lot by its size class, in tiles, and the discount the lot gets
    /// on what is bought for it.
    /// </summary>
    public class VMBuildableAreaInfo
    {
        public static readonly int[] BuildableSizes = { 16, 24, 32, 40, 48, 56, 64 };

        /// <summary>
        /// The percent taken off an item's catalogue price on this lot: the lot's tuning
        /// ("discount", 0, the item's catalogue category), held to 0..100; 0 when not tuned.
        /// </summary>
        public static int GetDiscountFor(ObjectCatalogItem item, VM vm)
        {
            var v = vm?.Tuning?.GetTuning("discount", 0, item.Category);
            return v.HasValue ? Math.Max(0, Math.Min(100, (int)v.Value)) : 0;
        }
    }
}
