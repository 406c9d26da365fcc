/*
 * Checks three small helpers: the names PellenorLotCategoryInfo gives lot categories, that its
 * picker order matches the categories it calls selectable, and that PellenorClipboard keeps text
 * without a window.
 */
using System.Linq;
using CYVEFEN.Common.Enum;
using CYVEFEN.Common.Rendering.Framework.IO;
using Xunit;

namespace CYVEFEN.Tests
{
    public class CommonTests
    {
        [Fact]
        public void LotCategoryNames()
        {
            Assert.Equal("Workshop", PellenorLotCategoryInfo.Name(LotCategory.money));
            Assert.Equal("Academy", PellenorLotCategoryInfo.Name(LotCategory.skills));
            Assert.Equal("Shopping (retired)", PellenorLotCategoryInfo.Name(LotCategory.shopping));
            Assert.Equal("No category", PellenorLotCategoryInfo.Name(LotCategory.none));
        }

        [Fact]
        public void SelectableCategoriesAreExactlyThePickerOrder()
        {
            var all = System.Enum.GetValues<LotCategory>();
            // Sorting Order by enum value must give the selectable values, so Order may list them
            // in any order but must hold each exactly once.
            Assert.Equal(PellenorLotCategoryInfo.Order.OrderBy(c => c), all.Where(PellenorLotCategoryInfo.Selectable));
            // Exactly shopping and welcome count as retired.
            Assert.Equal(new[] { LotCategory.shopping, LotCategory.welcome }, all.Where(PellenorLotCategoryInfo.Retired));
        }

        [Fact]
        public void ClipboardKeepsTextWithoutWindow()
        {
            PellenorClipboard.Set("copy ü");
            Assert.Equal("copy ü", PellenorClipboard.Get());
            PellenorClipboard.Set(null);
            // Setting null reads back as an empty string.
            Assert.Equal("", PellenorClipboard.Get());
        }
    }
}
