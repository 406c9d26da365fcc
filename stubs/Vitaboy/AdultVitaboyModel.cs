// Stands in for the 3D avatar renderer's adult model (AdultVitaboyModel), a host that is not rebuilt here: a
// SimAvatar dressed by outfit ids, looked up in the content's avatar outfits.
namespace CYVEFEN.Vitaboy
{
    /// <summary>
    /// An adult avatar dressed by the ids of its head and body outfits.
    /// </summary>
    public class AdultVitaboyModel : SimAvatar
    {
        public ulong HeadOutfitId
        {
            set { Head = CYVEFEN.Content.Content.Get().AvatarOutfits.Get(value); }
        }

        public ulong BodyOutfitId
        {
            set
            {
                Body = CYVEFEN.Content.Content.Get().AvatarOutfits.Get(value);
                Handgroup = Body;
            }
        }
    }
}
