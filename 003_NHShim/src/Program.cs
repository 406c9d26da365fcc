namespace NHShim
{
    class Program
    {
        static void Main(string[] args)
        {
            var head = string.Join(" ", args);

            // Arguments are joined unquoted, so ones containing spaces split apart.
            System.Diagnostics.Process.Start("FreeSO.exe", "-cb4 " + head);
        }
    }
}
