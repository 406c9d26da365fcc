using System.Collections.Generic;
using System.Linq;

namespace CYVEFEN.SimAntics.Model.Routing
{
    /// <summary>
    /// A set of obstacles to test routes against.
    /// </summary>
    public class VMObstacleSet
    {
        public List<VMObstacle> Obstacles = new List<VMObstacle>();

        /// <summary>The set, ordered by x so a search can stop early.</summary>
        public static VMObstacleSet RoughBalanced(List<VMObstacle> obs)
        {
            return new VMObstacleSet { Obstacles = obs.OrderBy(o => o.x1).ThenBy(o => o.y1).ToList() };
        }

        public bool SearchForIntersect(VMObstacle box)
        {
            foreach (var o in Obstacles)
            {
                if (o.x1 >= box.x2) break;
                if (o.Intersects(box)) return true;
            }
            return false;
        }
    }
}
