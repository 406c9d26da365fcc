using System.Collections.Generic;
using CYVEFEN.SimAntics.Model;

namespace CYVEFEN.SimAntics
{
    /// <summary>
    /// A room and its ways out.
    /// </summary>
    public class VMRoomInfo
    {
        public VMRoom Room;
        public List<VMRoomPortal> Portals = new List<VMRoomPortal>();
    }
}
