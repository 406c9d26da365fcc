using CYVEFEN.Content;

namespace CYVEFEN.SimAntics.Engine
{
    /// <summary>
    /// A routine and the object whose code it is.
    /// </summary>
    public class VMBHAVOwnerPair
    {
        public VMRoutine routine;
        public GameObject owner;

        public VMBHAVOwnerPair(VMRoutine routine, GameObject owner)
        {
            this.routine = routine;
            this.owner = owner;
        }
    }
}
