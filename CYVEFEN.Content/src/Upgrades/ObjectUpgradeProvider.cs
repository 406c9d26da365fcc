using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using CYVEFEN.Content.Upgrades.Model;
using CYVEFEN.Content.Upgrades.Model.Runtime;

namespace CYVEFEN.Content.Upgrades
{
    /// <summary>
    /// Object upgrades: one plain file for each object file, upgrades/NAME.txt in the content folder for NAME.iff, loaded
    /// when first asked for.
    /// </summary>
    public class ObjectUpgradeProvider
    {
        private string Folder;
        private Func<uint, int?> BasePrice;
        private Dictionary<string, RuntimeUpgradeFile> Files = new Dictionary<string, RuntimeUpgradeFile>(StringComparer.OrdinalIgnoreCase);

        /// <param name="basePrice">The catalogue price of an object by GUID (null when unknown): the price of its level 0.</param>
        public ObjectUpgradeProvider(string basePath, Func<uint, int?> basePrice)
        {
            Folder = basePath == null ? null : Path.Combine(basePath, "upgrades");
            BasePrice = basePrice;
        }

        /// <summary>
        /// The upgrades of an object file ("chair.iff", with or without folders), or null when it has none.
        /// </summary>
        public RuntimeUpgradeFile GetRuntimeFile(string iffFilename)
        {
            if (iffFilename == null) return null;
            var name = Path.GetFileNameWithoutExtension(iffFilename.Replace('\\', '/'));
            lock (Files)
            {
                RuntimeUpgradeFile file;
                if (Files.TryGetValue(name, out file)) return file;
                var path = Folder == null ? null : Path.Combine(Folder, name + ".txt");
                file = (path != null && File.Exists(path)) ? RuntimeUpgradeFile.Load(path, name + ".iff") : null;
                Files[name] = file;
                return file;
            }
        }

        /// <summary>
        /// What the object is worth once upgraded to targetLevel (levels count from the object's own level 0), or null when
        /// the file doesn't upgrade it that far. The whole price is asked: the caller takes off the value the object has now
        /// (value), so restoring a worn object to its level's price is part of the cost.
        /// </summary>
        public int? GetUpgradePrice(string file, uint guid, int targetLevel, int currentLevel, int value)
        {
            var rt = GetRuntimeFile(file);
            var config = rt?.GetConfig(guid);
            if (config == null) return null;
            int from = currentLevel + config.Level, to = targetLevel + config.Level;
            if (currentLevel < 0 || to <= from || to >= rt.Levels.Count) return null;
            return LevelPrice(rt, config, to);
        }

        /// <summary>
        /// The price at a level index: at the object's own level its catalogue price when the catalogue knows it; else the
        /// level's whole price, or the level below plus the level's rise (an empty price is a rise of 0).
        /// </summary>
        private int? LevelPrice(RuntimeUpgradeFile rt, ObjectUpgradeConfig config, int index)
        {
            if (index == config.Level)
            {
                var own = BasePrice?.Invoke(config.GUID);
                if (own != null) return own;
            }
            var price = (rt.Levels[index].Level?.Price ?? "").Trim();
            if (price.Length > 0 && !price.StartsWith("+")) return int.Parse(price, CultureInfo.InvariantCulture);
            var below = index > 0 ? LevelPrice(rt, config, index - 1) : null;
            if (below == null) return null;
            return below.Value + (price.Length == 0 ? 0 : int.Parse(price.Substring(1), CultureInfo.InvariantCulture));
        }
    }
}
