using CYVEFEN.SimAntics.Model;

namespace CYVEFEN.SimAntics.Entities
{
    /// <summary>
    /// The outfits an avatar changes back into.
    /// </summary>
    public class VMAvatarDefaultSuits
    {
        public VMOutfitReference Daywear;
    }
}
