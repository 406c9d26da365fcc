// Stands in for one client's socket to the city server (a host not rebuilt here): packets in their wire form go to the
// city server stand-in in this process, and the server's packets come back through the client's receiver.
using System;

namespace CYVEFEN.Server
{
    public class CityConnection
    {
        /// <summary>The avatar logged in on this connection.</summary>
        public readonly uint Avatar;
        private readonly CityServerStub Server;
        private readonly Action<byte[]> ToClient;

        public CityConnection(CityServerStub server, uint avatar, Action<byte[]> toClient)
        {
            Server = server;
            Avatar = avatar;
            ToClient = toClient;
        }

        /// <summary>Client to server: one packet in its wire form.</summary>
        public void Write(byte[] frame)
        {
            Server.Receive(this, frame);
        }

        /// <summary>Server to client: one packet in its wire form.</summary>
        public void Deliver(byte[] frame)
        {
            ToClient(frame);
        }
    }
}
