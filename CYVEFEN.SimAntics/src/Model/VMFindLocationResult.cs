using CYVEFEN.LotView.Model;

namespace CYVEFEN.SimAntics.Model
{
    /// <summary>
    /// A place a sim may route to, with the way it should face and its score (lower is better).
    /// </summary>
    public class VMFindLocationResult
    {
        public LotTilePos Position;
        public float RadianDirection;
        public double Score;
    }
}
