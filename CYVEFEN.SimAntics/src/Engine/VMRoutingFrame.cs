using System.Collections.Generic;
using System.Linq;
using CYVEFEN.SimAntics.Model;

namespace CYVEFEN.SimAntics.Engine
{
    /// <summary>
    /// A route search: the places a sim may go to, best first.
    /// </summary>
    public class VMRoutingFrame
    {
        public List<VMFindLocationResult> Choices = new List<VMFindLocationResult>();

        public void InitRoutes(List<VMFindLocationResult> routes)
        {
            Choices = routes.OrderBy(r => r.Score).ToList();
        }
    }
}
