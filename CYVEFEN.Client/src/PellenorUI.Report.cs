using System.IO;
using System.Text;

namespace CYVEFEN.Client.UI.Panels
{
    public static partial class PellenorUI
    {
        /// <summary>
        /// Design mode's layout report, written two frames after a design screenshot: each live panel's section
        /// name and the notes its last build left (parts, frames and buttons the layout names but the panel lacks),
        /// then ReportNote, to pellenor-report.txt beside the program.
        /// </summary>
        static void WriteReport()
        {
            try
            {
                var sb = new StringBuilder();
                PanelState[] all;
                lock (Panels) all = Panels.ToArray();
                foreach (var ps in all)
                {
                    if (ps.Ref.Target == null) continue;
                    sb.Append('[').Append(ps.Name).Append("]\n");
                    foreach (var note in ps.Notes) sb.Append(note).Append('\n');
                }
                if (!string.IsNullOrEmpty(ReportNote)) sb.Append(ReportNote).Append('\n');
                File.WriteAllText(Path.Combine(Dir, "pellenor-report.txt"), sb.ToString());
            }
            catch (System.Exception) { }
        }
    }
}
