using System;
using System.Collections.Generic;
using CYVEFEN.Server;
using CYVEFEN.Server.Protocol.Electron.Packets;

namespace CYVEFEN.Client.Network
{
    /// <summary>
    /// The client's connections to the servers: the city connection, and the events that hand the city's packets to
    /// the game, on the game thread.
    /// </summary>
    public class Network
    {
        public CityClient CityClient { get; private set; }

        public event Action<InventoryResponse> OnInventoryResponse;
        public event Action<InstantMessage> OnInstantMessage;

        /// <summary>The avatar this client plays: the one its city connection is logged in as; throws while offline.</summary>
        public uint MyCharacter
        {
            get
            {
                var connection = CityClient.Session as CityConnection;
                if (connection == null) throw new InvalidOperationException("Not connected to the city");
                return connection.Avatar;
            }
        }

        /// <summary>What each type of packet from the city is handed to.</summary>
        private Dictionary<ElectronPacketType, Action<AbstractElectronPacket>> Handlers;

        public Network(CityServerStub city)
        {
            CityClient = new CityClient(city, Dispatch);
            Handlers = new Dictionary<ElectronPacketType, Action<AbstractElectronPacket>>
            {
                { ElectronPacketType.InventoryResponse, p => OnInventoryResponse?.Invoke((InventoryResponse)p) },
                { ElectronPacketType.InstantMessage, p => OnInstantMessage?.Invoke((InstantMessage)p) }
            };
        }

        private void Dispatch(AbstractElectronPacket packet)
        {
            Action<AbstractElectronPacket> handler;
            if (Handlers.TryGetValue(packet.GetPacketType(), out handler)) handler(packet);
        }
    }
}
