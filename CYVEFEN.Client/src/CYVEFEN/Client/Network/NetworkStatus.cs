using Ninject;

namespace CYVEFEN.Client.Network
{
    /// <summary>
    /// The state of the client's connections (CYVEFENFacade.NetStatus), for the status tray: the city connection's
    /// reconnect attempt, read from it; the lot's, and the lot connections being rebuilt. The lot in this program runs
    /// in the same process, with no connection to lose, so its two counts stay 0 unless something sets them.
    /// </summary>
    public class NetworkStatus
    {
        public int LotReconnectAttempt;
        public int RemeshesInProgress;

        /// <summary>From this attempt on, reconnecting shows as severe.</summary>
        private const int SevereAttempt = 3;

        public int CityReconnectAttempt
        {
            get
            {
                var kernel = CYVEFENFacade.Kernel;
                return kernel == null ? 0 : kernel.Get<Network>().CityClient.ReconnectAttempt;
            }
        }

        /// <summary>Whether there is anything to show.</summary>
        public bool Any
        {
            get { return CityReconnectAttempt > 0 || LotReconnectAttempt > 0 || RemeshesInProgress > 0; }
        }

        /// <summary>Whether a connection has been tried again and again: likely gone.</summary>
        public bool Severe
        {
            get { return CityReconnectAttempt >= SevereAttempt || LotReconnectAttempt >= SevereAttempt; }
        }
    }
}
