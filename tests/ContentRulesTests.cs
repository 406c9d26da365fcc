/*
 * Writes a temporary upgrades file and checks how ObjectUpgradeProvider prices an upgrade between
 * two levels of an object.
 */
using System.IO;
using CYVEFEN.Content.Upgrades;
using Xunit;

namespace CYVEFEN.Tests
{
    public class ContentRulesTests
    {
        [Fact]
        public void UpgradePriceIsTheWholePriceOfTheTargetLevel()
        {
            var dir = Path.Combine(Path.GetTempPath(), "content-rules-" + System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "upgrades"));
            try
            {
                File.WriteAllLines(Path.Combine(dir, "upgrades", "chair.txt"), new[]
                {
                    "level|Plain|900|", "level|Padded|+500|", "level|Carved|2200|", "level|Gilded|+1000|1",
                    "object|0x100|0|2", "object|0x200|0|"
                });
                // The delegate is the catalogue lookup: GUID 0x100 costs 1000, and any other GUID
                // is unknown.
                var up = new ObjectUpgradeProvider(dir, guid => guid == 0x100 ? 1000 : (int?)null);

                // Level 0 is the object's own catalogue price; a "+" level rises over the one below.
                Assert.Equal(1500, up.GetUpgradePrice("Objects\\chair.iff", 0x100, 1, 0, 600));
                // Level 2 is 2200 outright and level 3 adds 1000, giving 3200 rather than the 1000
                // difference.
                Assert.Equal(3200, up.GetUpgradePrice("chair.iff", 0x100, 3, 2, 0));
                // An object unknown to the catalogue starts from its base level's own price.
                Assert.Equal(1400, up.GetUpgradePrice("chair.iff", 0x200, 1, 0, 0));
                // The same level, a missing level 4, or a file with no upgrades all give null.
                Assert.Null(up.GetUpgradePrice("chair.iff", 0x100, 1, 1, 0));
                Assert.Null(up.GetUpgradePrice("chair.iff", 0x100, 4, 0, 0));
                Assert.Null(up.GetUpgradePrice("table.iff", 0x100, 1, 0, 0));
            }
            finally
            {
                // Deleting in finally removes the folder even when an assertion fails.
                Directory.Delete(dir, true);
            }
        }
    }
}
