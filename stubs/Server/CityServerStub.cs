// Stands in for the city server (a host not rebuilt here), in memory: the city's avatars read from a plain data file,
// who is connected, the letters kept for each avatar, and the item stacks each avatar holds (one store, shared with the
// lot's global link stand-in). Packets arrive in their wire form on a connection and are answered in the same form,
// sent to the connections of the avatar they are for: whispers go to their receiver, city lines to everybody online.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using CYVEFEN.Common.DatabaseService.Model;
using CYVEFEN.Common.DataService.Model;
using CYVEFEN.Server.Protocol.Electron.Packets;

namespace CYVEFEN.Server
{
    public class CityServerStub
    {
        private readonly object Lock = new object();
        /// <summary>The city's avatars by persist id: the server's own copies.</summary>
        private Dictionary<uint, Avatar> Avatars = new Dictionary<uint, Avatar>();
        /// <summary>The letters sent to each avatar, by its persist id, oldest first.</summary>
        private Dictionary<uint, List<MessageItem>> Letters = new Dictionary<uint, List<MessageItem>>();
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
                { ElectronPacketType.InventoryRequest, (from, p) => Inventory(from, (InventoryRequest)p) },
                { ElectronPacketType.InstantMessage, (from, p) => Message(from, (InstantMessage)p) },
                { ElectronPacketType.MailRequest, (from, p) => Mail(from, (MailRequest)p) }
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
                        Avatars[id] = new Avatar { Avatar_Id = id, Avatar_Name = f[2], Avatar_PrivacyMode = (byte)UInt(f[3]) };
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

        /// <summary>
        /// An instant message, sent on as from the connection's avatar. A city line (AckID "pellenor:city") goes to
        /// every avatar online, its AckID then "pellenor:city|" and the speaker's name; "pellenor:who" is answered to
        /// the asker with "count|names" of the avatars online; any other goes to the connections of its receiver, and a
        /// line for one not connected comes back FAILED (RECIEVERNOTFOUND) with its AckID.
        /// </summary>
        private void Message(CityConnection from, InstantMessage m)
        {
            m.From = from.Avatar;
            var online = Connections.Select(c => c.Avatar).Distinct().ToList();
            if (m.Type == InstantMessageType.MESSAGE && m.AckID == "pellenor:city")
            {
                m.AckID = "pellenor:city|" + Avatars[from.Avatar].Avatar_Name;
                foreach (var avatar in online)
                {
                    m.To = avatar;
                    Send(avatar, m);
                }
                return;
            }
            if (m.Type == InstantMessageType.MESSAGE && m.AckID == "pellenor:who")
            {
                Send(from.Avatar, new InstantMessage
                {
                    FromType = UserReferenceType.AVATAR, To = from.Avatar, Type = InstantMessageType.MESSAGE,
                    AckID = m.AckID, Message = online.Count + "|" + string.Join(", ", online.Select(a => Avatars[a].Avatar_Name))
                });
                return;
            }
            if (!online.Contains(m.To))
            {
                // Only a line is answered; a note (received) for somebody gone since is dropped.
                if (m.Type != InstantMessageType.MESSAGE) return;
                Send(from.Avatar, new InstantMessage
                {
                    FromType = UserReferenceType.AVATAR, From = m.To, To = from.Avatar, Type = InstantMessageType.FAILED,
                    AckID = m.AckID, Reason = InstantMessageFailureReason.RECIEVERNOTFOUND
                });
                return;
            }
            Send(m.To, m);
        }

        /// <summary>Send: the letter kept for its receiver, as from the connection's avatar.</summary>
        private void Mail(CityConnection from, MailRequest request)
        {
            request.Item.SenderID = from.Avatar;
            List<MessageItem> box;
            if (!Letters.TryGetValue(request.Item.TargetID, out box)) Letters[request.Item.TargetID] = box = new List<MessageItem>();
            box.Add(request.Item);
        }

        /// <summary>The letters kept for an avatar, oldest first.</summary>
        public List<MessageItem> LettersTo(uint avatar)
        {
            lock (Lock)
            {
                List<MessageItem> box;
                return Letters.TryGetValue(avatar, out box) ? new List<MessageItem>(box) : new List<MessageItem>();
            }
        }

        /// <summary>The city's sims whose name is the query (exact, ignoring case) or holds it.</summary>
        public SearchResponse Search(SearchRequest request, bool exact)
        {
            var answer = new SearchResponse();
            lock (Lock)
            {
                foreach (var a in Avatars.Values)
                {
                    if (exact ? string.Equals(a.Avatar_Name, request.Query, StringComparison.OrdinalIgnoreCase)
                        : a.Avatar_Name.IndexOf(request.Query, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        answer.Items.Add(new SearchResponseItem { Name = a.Avatar_Name, EntityId = a.Avatar_Id });
                    }
                }
            }
            return answer;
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
