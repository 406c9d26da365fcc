using Ninject;

namespace CYVEFEN.Client
{
    /// <summary>
    /// Services of the running client, bound by the start, and the state of its connections.
    /// </summary>
    public static class CYVEFENFacade
    {
        public static IKernel Kernel;
        public static Network.NetworkStatus NetStatus = new Network.NetworkStatus();
    }
}
