using System;
using System.Collections.Generic;
using System.Globalization;

namespace CYVEFEN.Client.UI.Panels
{
    public static partial class PellenorUI
    {
        /// <summary>
        /// One line of a layout section: its verb, the bare word after it (the part or frame it names), its line
        /// number in the text and its key=value arguments (keys ignore case).
        /// </summary>
        public class Line
        {
            public string Verb;
            public string Target;
            public int No;
            public Dictionary<string, string> Args = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            /// <summary>The argument's text, or def when the line has no such key.</summary>
            public string A(string key, string def = null)
            {
                string v;
                return Args.TryGetValue(key, out v) ? v : def;
            }

            /// <summary>The argument as a number (invariant culture), or def when it is missing or not a number.</summary>
            public float F(string key, float def = 0f)
            {
                float v;
                string s = A(key);
                return s != null && float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : def;
            }
        }
    }
}
