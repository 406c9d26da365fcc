using System;
using CYVEFEN.Common.Utils;
using CYVEFEN.Server;
using CYVEFEN.Server.Clients;
using CYVEFEN.Server.Protocol.Electron.Packets;

namespace CYVEFEN.Client.Network
{
    /// <summary>
    /// The connection to the city server: each packet goes out in its wire form; each packet that comes back is read and
    /// handed to the receiver on the game thread. Its Session is the open connection.
    /// </summary>
    public class CityClient : AriesClient
    {
        private CityServerStub Server;
        private Action<AbstractElectronPacket> Received;

        public CityClient(CityServerStub server, Action<AbstractElectronPacket> received)
        {
            Server = server;
            Received = received;
        }

        /// <summary>
        /// The attempt under way to get back a lost connection (0 while connected). The city server stand-in never
        /// drops a connection, so nothing here counts one up.
        /// </summary>
        public int ReconnectAttempt;

        /// <summary>Logs in to the city as this avatar; stays offline when the city does not know it.</summary>
        public void Connect(uint avatar)
        {
            Session = Server.Connect(avatar, Deliver);
            if (Session != null) ReconnectAttempt = 0;
        }

        /// <summary>Sends a packet to the city server; throws while offline.</summary>
        public void Write(AbstractElectronPacket packet)
        {
            var connection = Session as CityConnection;
            if (connection == null) throw new InvalidOperationException("Not connected to the city");
            connection.Write(ElectronFrame.Write(packet));
        }

        private void Deliver(byte[] frame)
        {
            var packet = ElectronFrame.Read(frame);
            GameThread.NextUpdate(state => Received(packet));
        }
    }
}
