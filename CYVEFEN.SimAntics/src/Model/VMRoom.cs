/*
 * Holds one room's data as plain public fields with no behaviour: its ids, floor and flags, its
 * bounds and area, neighbouring and supporting room ids, obstacle lists, and wall and fence lines.
 */
using System.Collections.Generic;
using CYVEFEN.SimAntics.Model.Routing;
using Microsoft.Xna.Framework;

namespace CYVEFEN.SimAntics.Model
{
    /// <summary>
    /// One room of one floor: its bounds and area, neighbours, light group and obstacles.
    /// </summary>
    public class VMRoom
    {
        public ushort RoomID;
        public ushort LightBaseRoom;
        public sbyte Floor;
        public bool IsOutside;
        public bool IsPool;
        public bool Unroutable;
        /// <summary>
        /// A set, so each neighbouring room id is kept only once.
        /// </summary>
        public HashSet<ushort> AdjRooms = new HashSet<ushort>();
        public List<VMObstacle> WallObs = new List<VMObstacle>();
        public List<VMObstacle> RoomObs = new List<VMObstacle>();
        public List<ushort> SupportRooms = new List<ushort>();
        public Rectangle Bounds;
        public ushort Area;
        public VMObstacleSet RoutingObstacles = new VMObstacleSet();
        public List<Vector2[]> WallLines = new List<Vector2[]>();
        public List<Vector2[]> FenceLines = new List<Vector2[]>();
    }
}
