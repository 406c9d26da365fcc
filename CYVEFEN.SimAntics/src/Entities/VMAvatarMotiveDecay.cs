using CYVEFEN.SimAntics.Engine;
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

        /// <summary>
        /// One game minute of decay: each need loses a point, or under a boost that protects it
        /// only its decay factor's share (25% decays one minute in four, 0% holds it). The share
        /// is taken from the clock's minute count, so nothing is kept between minutes.
        /// </summary>
        public static void Decay(VM vm, VMAvatar a)
        {
            int minute = vm.Context.Clock.Minutes;
            for (int need = 0; need < DecrementMotives.Length; need++)
            {
                var m = DecrementMotives[need];
                int pct = PellenorBoost.Protects(vm, a, m) ? PellenorBoost.DecayFactorPct(vm, a, need) : 100;
                int drop = minute * pct / 100 - (minute - 1) * pct / 100;
                if (drop > 0) a.SetMotiveData(m, (short)(a.GetMotiveData(m) - drop));
            }
        }
    }
}
