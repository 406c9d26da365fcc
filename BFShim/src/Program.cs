/*
 * Starts FreeSO.exe with -cb3 plus this program's arguments.
 */
using System.Linq;

namespace BFShim
{
    class Program
    {
        static void Main(string[] args)
        {
            // Quotes arguments containing spaces so each one stays whole.
            var commands = string.Join(" ", args.Select(a => a.Contains(" ") ? "\"" + a + "\"" : a));
            System.Diagnostics.Process.Start("FreeSO.exe", "-cb3 " + commands);
        }
    }
}
