namespace CYVEFEN.LotView.Components
{
    /// <summary>
    /// A game object as the lot view shows it, with the room it is lit by.
    /// </summary>
    public class ObjectComponent : EntityComponent
    {
        public static int PellenorHeldLook = 1, PellenorJunctionDebug;
        public static bool PellenorJunctionClip = true, PellenorFillOn = true, PellenorFillRot = true;
        public static float PellenorJunctionMargin = 0.25f, PellenorFillShift = 0.3f, PellenorFillBox = 0.2f, PellenorFillPush = -4f,
            PellenorFillNear, PellenorFillSide;

        public ushort Room;
        /// <summary>Drawn with the moving objects, through walls (a tool's cursor).</summary>
        public bool ForceDynamic;
        /// <summary>Hidden while a tool drags over it.</summary>
        public bool PellenorHeldHide;
    }
}
