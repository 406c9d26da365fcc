using System;


namespace DDShim
{
    class Program
    {
        static void Main(string[] args)
        {
            string arguments = String.Join(" ", Array.ConvertAll(args, a => a.Contains(" ") ? "\"" + a + "\"" : a));
            // Flag goes first; arguments containing spaces are quoted so each stays whole.
            System.Diagnostics.Process.Start("FreeSO.exe", "-cb3 "+arguments);
        }
    }
}
