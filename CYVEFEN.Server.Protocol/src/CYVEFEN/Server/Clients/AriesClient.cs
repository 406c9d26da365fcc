namespace CYVEFEN.Server.Clients
{
    /// <summary>
    /// The client end of a connection to the city or to a lot's server.
    /// </summary>
    public class AriesClient
    {
        /// <summary>The open session (with its Socket), or null while not connected. The lot in this
        /// program runs in the same process, so there is none.</summary>
        public object Session { get; set; }
    }
}
