// Stands in for the city server (a host not rebuilt here), in memory: the city's avatars read from a plain data file,
// who is connected, and the item stacks each avatar holds (one store, shared with the lot's global link stand-in).
// Packets arrive in their wire form on a connection and are answered in the same form, sent to the connections of
// the avatar they are for.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using CYVEFEN.Common.DataService.Model;
using CYVEFEN.Server.Protocol.Electron.Packets;

namespace CYVEFEN.Server
{
    public class CityServerStub
    {
        private readonly object Lock = new object();
        /// <summary>The city's avatars by persist id: the server's own copies.</summary>
        private Dictionary<uint, Avatar> Avatars = new Dictionary<uint, Avatar>();
        /// <summary>The avatars' names by persist id.</summary>
        private Dictionary<uint, string> Names = new Dictionary<uint, string>();
        /// <summary>Item stacks by the holder's persist id.</summary>
        public Dictionary<uint, List<ItemStack>> ItemStacks;
        private List<CityConnection> Connections = new List<CityConnection>();
        /// <summary>What the server does with each type of packet it receives.</summary>
        private Dictionary<ElectronPacketType, Action<CityConnection, AbstractElectronPacket>> Handlers;

        /// <summary>
        /// The city of the avatars file (lines 'avatar | persist id | name | privacy mode' and 'item | holder's persist
        /// id | slot | item id | name | description | icon text | icon colour RRGGBB | quantity | max stack'; '#'
        /// starts a comment), keeping its item stacks in the store given. An avatar that already has stacks in the store
        /// keeps them.
        /// </summary>
        public CityServerStub(string avatarsFile, Dictionary<uint, List<ItemStack>> itemStacks)
        {
            ItemStacks = itemStacks;
            Handlers = new Dictionary<ElectronPacketType, Action<CityConnection, AbstractElectronPacket>>
            {
                { ElectronPacketType.InventoryRequest, (from, p) => Inventory(from, (InventoryRequest)p) }
            };
            var seeded = new Dictionary<uint, List<ItemStack>>();
            foreach (var line in File.ReadAllLines(avatarsFile))
            {
                var f = line.Split('#')[0].Split('|');
                for (int i = 0; i < f.Length; i++) f[i] = f[i].Trim();
                switch (f[0])
                {
                    case "avatar":
                        var id = UInt(f[1]);
                        Avatars[id] = new Avatar { Avatar_Id = id, Avatar_PrivacyMode = (byte)UInt(f[3]) };
                        Names[id] = f[2];
                        break;
                    case "item":
                        List<ItemStack> list;
                        if (!seeded.TryGetValue(UInt(f[1]), out list)) seeded[UInt(f[1])] = list = new List<ItemStack>();
                        list.Add(new ItemStack
                        {
                            Slot = UInt(f[2]), ItemID = f[3], Name = f[4], Description = f[5], IconText = f[6],
                            IconColor = uint.Parse(f[7], NumberStyles.HexNumber, CultureInfo.InvariantCulture),
                            Quantity = UInt(f[8]), MaxStack = UInt(f[9])
                        });
                        break;
                }
            }
            foreach (var s in seeded)
            {
                if (!ItemStacks.ContainsKey(s.Key)) ItemStacks[s.Key] = s.Value;
            }
        }

        private static uint UInt(string s)
        {
            return uint.Parse(s, CultureInfo.InvariantCulture);
        }

        /// <summary>Logs an avatar of the city in: its connection, which puts it online; null for an avatar the city
        /// does not know.</summary>
        public CityConnection Connect(uint avatar, Action<byte[]> toClient)
        {
            lock (Lock)
            {
                Avatar a;
                if (!Avatars.TryGetValue(avatar, out a)) return null;
                var c = new CityConnection(this, avatar, toClient);
                Connections.Add(c);
                a.Avatar_IsOnline = true;
                return c;
            }
        }

        /// <summary>A packet in its wire form from a connection, handled by its type; types the server does not handle
        /// are dropped.</summary>
        public void Receive(CityConnection from, byte[] frame)
        {
            var packet = ElectronFrame.Read(frame);
            Action<CityConnection, AbstractElectronPacket> handler;
            if (!Handlers.TryGetValue(packet.GetPacketType(), out handler)) return;
            lock (Lock) handler(from, packet);
        }

        /// <summary>Sends a packet in its wire form to every connection of the avatar.</summary>
        public void Send(uint avatar, AbstractElectronPacket packet)
        {
            var frame = ElectronFrame.Write(packet);
            List<CityConnection> to;
            lock (Lock) to = Connections.FindAll(c => c.Avatar == avatar);
            foreach (var c in to) c.Deliver(frame);
        }

        /// <summary>GET_ITEMS: the asking avatar's item stacks; any other request fails.</summary>
        private void Inventory(CityConnection from, InventoryRequest request)
        {
            var answer = new InventoryResponse { Type = InventoryResponseType.FAIL_UNKNOWN };
            if (request.Type == InventoryRequestType.GET_ITEMS)
            {
                List<ItemStack> stacks;
                if (!ItemStacks.TryGetValue(from.Avatar, out stacks)) stacks = new List<ItemStack>();
                answer.Type = InventoryResponseType.ITEMS;
                answer.Items = stacks.ConvertAll(s => new InventoryItem
                {
                    Slot = s.Slot, ItemID = s.ItemID, Name = s.Name, Description = s.Description, IconText = s.IconText,
                    IconColor = s.IconColor, Quantity = s.Quantity, MaxStack = s.MaxStack
                }).ToArray();
            }
            Send(from.Avatar, answer);
        }

        /// <summary>A copy of the avatar as the city holds it; null for an avatar the city does not know.</summary>
        public Avatar GetAvatar(uint id)
        {
            lock (Lock)
            {
                Avatar a;
                if (!Avatars.TryGetValue(id, out a)) return null;
                var copy = new Avatar();
                foreach (var p in typeof(Avatar).GetProperties()) p.SetValue(copy, p.GetValue(a));
                return copy;
            }
        }

        /// <summary>Writes one field (a property of Avatar, by name) of an avatar the city knows.</summary>
        public void SetAvatarField(uint id, string field, object value)
        {
            lock (Lock)
            {
                Avatar a;
                if (Avatars.TryGetValue(id, out a)) typeof(Avatar).GetProperty(field).SetValue(a, value);
            }
        }
    }
}
