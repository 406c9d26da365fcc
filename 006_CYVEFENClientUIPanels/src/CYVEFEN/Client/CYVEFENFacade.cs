using Ninject;

namespace CYVEFEN.Client
{
    /// <summary>
    /// Services of the running client, bound by the start.
    /// </summary>
    public static class CYVEFENFacade
    {
        public static IKernel Kernel;
    }
}
