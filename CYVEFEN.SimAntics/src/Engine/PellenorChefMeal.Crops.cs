using System;

namespace CYVEFEN.SimAntics.Engine
{
    /// <summary>
    /// The crop stock a Chef's meal draws from the fridge.
    /// </summary>
    public static partial class PellenorChefMeal
    {
        /// <summary>
        /// Crop servings a meal takes from the fridge: one per serving it holds (a group meal's
        /// servings, attribute 2), a single meal one, a quick meal one; nothing for a non-meal.
        /// </summary>
        private static int Need(VM vm, VMEntity fridge, VMEntity made, VMAvatar chef)
        {
            int tier = Tier(made);
            if (tier == NotAMeal) return 0;
            if (tier == QuickMeal || !IsGroup(made)) return 1;
            return Math.Max(1, (int)made.GetAttribute(2));
        }
    }
}
