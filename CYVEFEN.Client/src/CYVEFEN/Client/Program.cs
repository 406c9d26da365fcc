using System;
using CYVEFEN.Client.DataService;
using CYVEFEN.Client.Regulators;
using CYVEFEN.Client.UI.Panels.Chat;
using CYVEFEN.Client.UI.Screens;
using CYVEFEN.Common.DatabaseService;
using CYVEFEN.Common.DataService;
using CYVEFEN.Server;
using CYVEFEN.Server.Clients;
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
            Bind();
            using (var game = new CYVEFENGame())
            {
                game.Run();
            }
        }

        /// <summary>The kernel and its bindings: the services the game reaches through CYVEFENFacade.Kernel.</summary>
        public static void Bind()
        {
            CYVEFENFacade.Kernel = new StandardKernel();
            // The city server's side of the lot (money, inventory) is held in memory in this process.
            CYVEFENFacade.Kernel.Bind<IVMTSOGlobalLink>().To<VMTSOGlobalLinkStub>().InSingletonScope();
            // The servers, in this process too: the game server serves the files of the folder the settings name; the
            // city server keeps the city's avatars (content/city/avatars.txt) and their item stacks, the same store as
            // the global link's.
            CYVEFENFacade.Kernel.Bind<GameServerStub>().ToConstant(new GameServerStub(() => GlobalSettings.Default.PellenorServerFolder));
            CYVEFENFacade.Kernel.Bind<CityServerStub>().ToMethod(c => new CityServerStub(
                System.IO.Path.Combine(CoreGameScreen.ContentFolder, "city/avatars.txt"),
                ((VMTSOGlobalLinkStub)c.Kernel.Get<IVMTSOGlobalLink>()).ItemStacks)).InSingletonScope();
            // The client's side: the game server's regulator, the city connection and the city's data.
            CYVEFENFacade.Kernel.Bind<LoginRegulator>().ToSelf().InSingletonScope();
            // What the city says to the player's avatar goes to the chat.
            CYVEFENFacade.Kernel.Bind<Network.Network>().ToSelf().InSingletonScope()
                .OnActivation(n => n.OnInstantMessage += m => PellenorChat.Incoming(m));
            CYVEFENFacade.Kernel.Bind<AriesClient>().ToMethod(c => c.Kernel.Get<Network.Network>().CityClient).Named("City");
            // No "Lot" connection: the lot runs in this process.
            CYVEFENFacade.Kernel.Bind<IClientDataService>().To<ClientDataService>().InSingletonScope();
            CYVEFENFacade.Kernel.Bind<IDatabaseService>().To<ClientDatabaseService>().InSingletonScope();
            // Pictures the game writes (design screenshots) are encoded by MonoGame.
            CYVEFEN.Files.ImageLoaderHelpers.SavePNGFunc = SavePNG;
        }

        /// <summary>Writes a picture given as B, G, R, A bytes as a PNG file.</summary>
        private static void SavePNG(byte[] bgra, int w, int h, System.IO.Stream to)
        {
            var rgba = new byte[bgra.Length];
            for (int i = 0; i < bgra.Length; i += 4)
            {
                rgba[i] = bgra[i + 2]; rgba[i + 1] = bgra[i + 1]; rgba[i + 2] = bgra[i]; rgba[i + 3] = bgra[i + 3];
            }
            using (var tex = new Microsoft.Xna.Framework.Graphics.Texture2D(GameFacade.GraphicsDevice, w, h))
            {
                tex.SetData(rgba);
                tex.SaveAsPng(to, w, h);
            }
        }
    }
}
