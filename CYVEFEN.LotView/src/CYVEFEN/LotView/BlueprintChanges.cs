using System.Collections.Generic;
using CYVEFEN.LotView.Components;
using CYVEFEN.LotView.Model;

namespace CYVEFEN.LotView
{
    /// <summary>
    /// The changes to a blueprint since it was last drawn: the objects whose room, position or look changed.
    /// </summary>
    public class BlueprintChanges
    {
        /// <summary>The longest time (stopwatch ticks) spent on changes, relighting, static redraws, the world and the
        /// neighbouring lots, since the perf log last took them.</summary>
        public static long PellenorStatChanges, PellenorStatLight, PellenorStatStatic, PellenorStatWorld, PellenorStatSubs;
        public static int PellenorStatStaticRedraws, PellenorStatLightSteps;
        /// <summary>How far the light moves in one step ("light.step"), and whether relighting waits ("light.defer").</summary>
        public static float PellenorLightStep = 0.001f;
        public static bool PellenorLightDefer = true, PellenorSubRoundRobin;

        public Blueprint Blueprint;
        public HashSet<ObjectComponent> ObjectChanges = new HashSet<ObjectComponent>();

        public BlueprintChanges(Blueprint blueprint)
        {
            Blueprint = blueprint;
        }

        public void RegisterObjectChange(ObjectComponent component)
        {
            ObjectChanges.Add(component);
        }
    }
}
