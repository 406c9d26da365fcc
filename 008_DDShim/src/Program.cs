using System;


namespace DDShim
{
    class Program
    {
        static void Main(string[] args)
        {
            string arguments = String.Join(" ", args);
            // Flag goes first; arguments containing spaces are split again by the receiver.
            System.Diagnostics.Process.Start("FreeSO.exe", "-cb3 "+arguments);
        }
    }
}
