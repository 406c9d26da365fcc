/*
 * Gives players spa-lot need boosts. A player with the second visit flag soaking in a hot tub
 * builds up a counter in person data slot 232. When the counter reaches a tuned threshold, the
 * player gets hygiene and comfort boosts for whichever of them is currently free. Started grants a
 * comfort boost right away when a foot massage or back rub starts on a spa lot. Tubs are matched
 * by file name and actions by the last segment of their name, and all errors are swallowed.
 */
using System;
using CYVEFEN.Content;
using CYVEFEN.SimAntics.Model;
using CYVEFEN.SimAntics.Model.TSOPlatform;

namespace CYVEFEN.SimAntics.Engine
{
    public static class PellenorSpa
    {
        public const int Minutes = 232;
        public const int NeedComfort = 1;
        public const int NeedHygiene = 2;
        public const int SpaCategory = 4;

        private static float T(CYVEFEN.SimAntics.VM vm, int i, float def)
        {
            var v = vm?.Tuning?.GetTuning("pellenor", 0, i);
            return v.HasValue ? v.Value : def;
        }

        public static bool On(VM vm) { return vm != null && !vm.TS1 && vm.TSOState != null && T(vm, 82, 1) > 0; }

        private static bool Player(VMAvatar a) { return a != null && !a.IsPet && a.PersistID != 0 && !PellenorStaff.IsStaff(a); }
        private static bool SpaLot(VM vm) { return vm.TSOState != null && vm.TSOState.PropertyCategory == SpaCategory; }

        /// <summary>
        /// Resolves to the multitile base so that every tile reports the same file.
        /// </summary>
        private static VMEntity BaseOf(VMEntity e) { return e == null ? null : (e.MultitileGroup?.BaseObject ?? e); }
        private static string FileOf(VMEntity e)
        {
            return (BaseOf(e)?.Object?.Resource?.MainIff?.Filename ?? "").ToLowerInvariant();
        }

        private static string ActionName(string name)
        {
            // Keeps the text after the last '/', trimmed, so " Tub/Get In " becomes "Get In".
            name = (name ?? "").Trim();
            int sep = name.LastIndexOf('/');
            if (sep >= 0) name = name.Substring(sep + 1);
            return name.Trim();
        }

        private static bool NameIs(string name, string start)
        {
            return ActionName(name).StartsWith(start, StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsTub(VMEntity e)
        {
            string f = FileOf(e);
            return f.Contains("hottub") || f.Contains("jacuzzi") || f.Contains("lovetub");
        }

        public static bool InTub(VMAvatar a)
        {
            VMQueuedAction act = a?.Thread?.ActiveAction;
            if (act == null || act.Callee == null || !IsTub(act.Callee)) return false;
            // Prefix match, so "Soak" also accepts longer names that start with it.
            return NameIs(act.Name, "Get In") || NameIs(act.Name, "Join") || NameIs(act.Name, "Soak");
        }

        public static bool FeedIfFree(VM vm, VMAvatar a, int need)
        {
            // Feeds only when the boost mode for that need is 0, using the duration from tuning 77
            // (default 15), and returns whether it fed.
            if (!Player(a) || !a.PellenorHasBoost || PellenorBoost.Mode(a, need) != 0) return false;
            PellenorBoost.Feed(vm, a, need, 4, 0, (int)T(vm, 77, 15f));
            return true;
        }

        public static void Tick(VM vm, VMAvatar a)
        {
            try
            {
                if (!On(vm) || !Player(a) || !a.PellenorHasVisit2 || !SpaLot(vm) || !InTub(a)) return;
                // One step per Tick call, capped at 30000 so it fits the short slot.
                int m = Math.Min(30000, (int)a.GetPersonData((VMPersonDataVariable)Minutes) + 1);
                // The threshold comes from tuning 78 (default 120) through MinutesNeeded and the
                // clock's ticks per minute.
                int need = PellenorNightOut.MinutesNeeded(T(vm, 78, 120f), vm.Context.Clock.TicksPerMinute);
                if (m >= need)
                {
                    bool fed = FeedIfFree(vm, a, NeedHygiene);
                    fed |= FeedIfFree(vm, a, NeedComfort);
                    // After a feed the counter resets to 0. If neither need was free it is held at
                    // the threshold, so the next tick tries again at once.
                    m = fed ? 0 : need;
                }
                a.SetPersonData((VMPersonDataVariable)Minutes, (short)m);
            }
            catch (Exception) { }
        }

        public static void Started(VMEntity who, VMQueuedAction action, VM vm)
        {
            try
            {
                VMAvatar me = who as VMAvatar;
                VMEntity callee = action?.Callee;
                if (!On(vm) || callee == null || action.Name == null || !SpaLot(vm)) return;
                if (NameIs(action.Name, "Massage") && FileOf(callee).Contains("footmassager"))
                {
                    // me is null when the actor is not an avatar, and Player then rejects it.
                    FeedIfFree(vm, me, NeedComfort);
                }
                else if (ActionName(action.Name).IndexOf("Back Rub", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    // A giver's back rub boosts the receiving callee, while "Receive" or "Ask"
                    // boosts the actor.
                    if (NameIs(action.Name, "Give")) FeedIfFree(vm, callee as VMAvatar, NeedComfort);
                    else if (NameIs(action.Name, "Receive") || NameIs(action.Name, "Ask")) FeedIfFree(vm, me, NeedComfort);
                }
            }
            catch (Exception) { }
        }
    }
}
