namespace NHShim
{
    class Program
    {
        static void Main(string[] args)
        {
            var head = string.Join(" ", System.Array.ConvertAll(args, a => a.Contains(" ") ? "\"" + a + "\"" : a));

            // Arguments containing spaces are quoted so each stays whole.
            System.Diagnostics.Process.Start("FreeSO.exe", "-cb4 " + head);
        }
    }
}
