using System.Collections.Generic;

namespace CYVEFEN.SimAntics
{
    /// <summary>
    /// Values that override object and rule tuning: (type, table, index) to a number. A missing
    /// entry reads as null, so the caller's default applies.
    /// </summary>
    public class VMTuning
    {
        private Dictionary<string, float> Values = new Dictionary<string, float>();

        private static string Key(string type, int table, int index)
        {
            return type + "/" + table + "/" + index;
        }

        public float? GetTuning(string type, int table, int index)
        {
            float v;
            return Values.TryGetValue(Key(type, table, index), out v) ? v : (float?)null;
        }

        public void SetTuning(string type, int table, int index, float value)
        {
            Values[Key(type, table, index)] = value;
        }
    }
}
