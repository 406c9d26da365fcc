using System.Collections.Generic;
using CYVEFEN.Content.Upgrades.Model;

namespace CYVEFEN.Content.Upgrades.Model.Runtime
{
    /// <summary>
    /// The upgrades of one object file, as loaded: its levels in order and the config of each object in the file. The
    /// plain file holds lines "level|name|price|hidden" (hidden: 1, 0 or empty) and "object|guid|level|limit" (limit may be empty).
    /// </summary>
    public class RuntimeUpgradeFile
    {
        public string Filename;
        public IList<RuntimeUpgradeLevel> Levels = new List<RuntimeUpgradeLevel>();
        private Dictionary<uint, ObjectUpgradeConfig> Configs = new Dictionary<uint, ObjectUpgradeConfig>();

        public static RuntimeUpgradeFile Load(string path, string filename)
        {
            var file = new RuntimeUpgradeFile { Filename = filename };
            foreach (var f in PlainData.Records(path))
            {
                if (f[0] == "level")
                {
                    var hidden = PlainData.Field(f, 3);
                    file.Levels.Add(new RuntimeUpgradeLevel
                    {
                        Index = file.Levels.Count,
                        Level = new UpgradeLevel
                        {
                            Name = PlainData.Field(f, 1),
                            Price = PlainData.Field(f, 2),
                            Hidden = hidden.Length == 0 ? (bool?)null : hidden == "1"
                        }
                    });
                }
                else if (f[0] == "object")
                {
                    var limit = PlainData.Field(f, 3);
                    var config = new ObjectUpgradeConfig
                    {
                        GUID = PlainData.UInt(PlainData.Field(f, 1)),
                        Level = int.Parse(PlainData.Field(f, 2)),
                        Limit = limit.Length == 0 ? (int?)null : int.Parse(limit)
                    };
                    file.Configs[config.GUID] = config;
                }
            }
            return file;
        }

        /// <summary>
        /// The config of this object, or null when the file doesn't upgrade it.
        /// </summary>
        public ObjectUpgradeConfig GetConfig(uint guid)
        {
            ObjectUpgradeConfig config;
            return Configs.TryGetValue(guid, out config) ? config : null;
        }
    }
}
