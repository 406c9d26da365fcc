namespace TelteRia {
    class Program {
        static void Main(string[] args) {
            // Arguments are joined with single spaces; ones containing spaces are quoted so each stays whole.
            string join = string.Join(" ", System.Array.ConvertAll(args, a => a.Contains(" ") ? "\"" + a + "\"" : a));

            // The relative file name resolves against the current working directory.
            System.Diagnostics.Process.Start("FreeSO.exe", "-cb1 " + join);
        }
    }
}
