using CYVEFEN.SimAntics.Model;

namespace CYVEFEN.SimAntics.Entities
{
    /// <summary>
    /// The needs that decay over time, in the order they decay.
    /// </summary>
    public static class VMAvatarMotiveDecay
    {
        public static readonly VMMotive[] DecrementMotives =
        {
            VMMotive.Hunger, VMMotive.Comfort, VMMotive.Hygiene, VMMotive.Bladder,
            VMMotive.Energy, VMMotive.Fun, VMMotive.Social
        };
    }
}
