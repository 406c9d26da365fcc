using System;
using CYVEFEN.SimAntics.Engine.TSOTransaction;
using Ninject;

namespace CYVEFEN.Client
{
    /// <summary>
    /// The game's start: the kernel and its bindings, the facade and the game window, which opens the in-lot screen.
    /// Launchers pass a -cbN flag and their own arguments; the game does not read them.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            CYVEFENFacade.Kernel = new StandardKernel();
            // The city server's side of the lot (money, inventory) is held in memory in this process.
            CYVEFENFacade.Kernel.Bind<IVMTSOGlobalLink>().To<VMTSOGlobalLinkStub>().InSingletonScope();
            using (var game = new CYVEFENGame())
            {
                game.Run();
            }
        }
    }
}
