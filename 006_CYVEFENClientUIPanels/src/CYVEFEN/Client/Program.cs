using System;
using Ninject;

namespace CYVEFEN.Client
{
    /// <summary>
    /// The game's start: the kernel, the facade and the game window, which opens the in-lot screen.
    /// Launchers pass a -cbN flag and their own arguments; the game does not read them.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            CYVEFENFacade.Kernel = new StandardKernel();
            using (var game = new CYVEFENGame())
            {
                game.Run();
            }
        }
    }
}
