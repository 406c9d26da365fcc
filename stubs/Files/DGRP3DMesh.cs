// Stands in for the lot renderer's 3D object mesh loader, a host that is not rebuilt here: its load statistics and its
// number of loader workers are plain fields that a real loader would count into and read.
namespace CYVEFEN.Files.RC
{
    public class DGRP3DMesh
    {
        /// <summary>Meshes built and loaded since the perf log last took them.</summary>
        public static int PellenorStatBuilt, PellenorStatLoaded;
        /// <summary>The longest build stage and load, in stopwatch ticks.</summary>
        public static long PellenorStatStageMax, PellenorStatLoadMax;
        /// <summary>How many meshes are built at once ("mesh.workers").</summary>
        public static int PellenorMaxActive = 2;
    }
}
