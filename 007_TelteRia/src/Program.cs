namespace TelteRia {
    class Program {
        static void Main(string[] args) {
            // Arguments are joined with single spaces and no added quoting.
            string join = string.Join(" ", args);

            // The relative file name resolves against the current working directory.
            System.Diagnostics.Process.Start("FreeSO.exe", "-cb1 " + join);
        }
    }
}
