using System;
using System.Collections.Generic;
using System.IO;

namespace CYVEFEN.Client
{
    /// <summary>
    /// The UI's string tables (GameFacade.Strings): one plain text file a table in the folder, named after the table
    /// ("f100.txt"), one "id|text" line an entry; "{0}", "{1}" ... in a text take the arguments. A table is read when
    /// first asked for; an entry it lacks reads as "".
    /// </summary>
    public class StringTables
    {
        private string Folder;
        private Dictionary<string, Dictionary<string, string>> Tables = new Dictionary<string, Dictionary<string, string>>();

        public StringTables(string folder)
        {
            Folder = folder;
        }

        public string GetString(string table, string id, string[] args = null)
        {
            string text;
            if (!Table(table).TryGetValue(id, out text)) return "";
            if (args != null)
                for (int i = 0; i < args.Length; i++) text = text.Replace("{" + i + "}", args[i]);
            return text;
        }

        private Dictionary<string, string> Table(string name)
        {
            lock (Tables)
            {
                Dictionary<string, string> table;
                if (Tables.TryGetValue(name, out table)) return table;
                table = new Dictionary<string, string>();
                var path = Path.Combine(Folder, name + ".txt");
                if (File.Exists(path))
                {
                    foreach (var line in File.ReadAllLines(path))
                    {
                        int bar = line.IndexOf('|');
                        if (bar <= 0 || line.StartsWith("#", StringComparison.Ordinal)) continue;
                        table[line.Substring(0, bar).Trim()] = line.Substring(bar + 1);
                    }
                }
                Tables[name] = table;
                return table;
            }
        }
    }
}
