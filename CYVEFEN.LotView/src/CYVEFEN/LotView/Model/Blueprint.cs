using Microsoft.Xna.Framework;

namespace CYVEFEN.LotView.Model
{
    /// <summary>
    /// What the lot view draws; changes to it are registered in Changes.
    /// </summary>
    public class Blueprint
    {
        public BlueprintChanges Changes;
        /// <summary>The lot's size in tiles.</summary>
        public int Width, Height;
        /// <summary>The time of day the outside is lit for (0-1), and its light colour.</summary>
        public float OutsideTime;
        public Color OutsideColor;
        /// <summary>Per tile (row-major by Width), whether cutaway mode cuts the walls that tile carries.</summary>
        public bool[] Cutaway;

        public Blueprint()
        {
            Changes = new BlueprintChanges(this);
        }
    }
}
