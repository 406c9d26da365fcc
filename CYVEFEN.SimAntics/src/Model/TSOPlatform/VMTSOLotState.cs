using System.Collections.Generic;

namespace CYVEFEN.SimAntics.Model.TSOPlatform
{
    /// <summary>
    /// The lot as the city knows it: owner, roommates, kind, size and bills.
    /// </summary>
    public class VMTSOLotState
    {
        public uint LotID;
        /// <summary>The lot's name.</summary>
        public string Name = "";
        public uint OwnerID;
        public HashSet<uint> Roommates = new HashSet<uint>();
        public HashSet<uint> BuildRoommates = new HashSet<uint>();
        public bool CommunityLot;
        /// <summary>The lot category as its number (1 money … 9 entertainment).</summary>
        public int PropertyCategory;
        /// <summary>Low byte width class, next byte height class, bits 16-17 the facing.</summary>
        public int Size;
        public VMTSONameStore Names = new VMTSONameStore();
        public VMTSOBillState Bills = new VMTSOBillState();
        /// <summary>The lot's chat channels, besides its own chat (channel 0).</summary>
        public List<VMTSOChatChannel> ChatChannels = new List<VMTSOChatChannel>();
    }
}
