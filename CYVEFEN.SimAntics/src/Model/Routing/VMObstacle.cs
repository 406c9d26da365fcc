namespace CYVEFEN.SimAntics.Model.Routing
{
    /// <summary>
    /// A box that routes may not cross, in 1/16-tile units.
    /// </summary>
    public class VMObstacle
    {
        public int x1, y1, x2, y2;

        public VMObstacle(int x1, int y1, int x2, int y2)
        {
            this.x1 = x1;
            this.y1 = y1;
            this.x2 = x2;
            this.y2 = y2;
        }

        public bool Intersects(VMObstacle o)
        {
            return x1 < o.x2 && o.x1 < x2 && y1 < o.y2 && o.y1 < y2;
        }
    }
}
