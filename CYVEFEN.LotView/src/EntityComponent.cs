using Microsoft.Xna.Framework;

namespace CYVEFEN.LotView.Components
{
    /// <summary>
    /// An entity as the lot view shows it: where it is drawn, in tiles (z in levels' height).
    /// </summary>
    public class EntityComponent
    {
        public Vector3 Position;
    }
}
