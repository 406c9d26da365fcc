// Stands in for the lot renderer's floor geometry (_3DFloorGeometry), a host that is not rebuilt here: its debug
// switches are plain fields that a real renderer would read.
using System.Collections.Generic;

namespace CYVEFEN.LotView.Components
{
    public class _3DFloorGeometry
    {
        public static bool PellenorFloorDump;
        /// <summary>The floors already written to the debug dump.</summary>
        public static HashSet<string> PellenorFloorSeen = new HashSet<string>();
        public static int PellenorFloorLog;
    }
}
