using CYVEFEN.Vitaboy;

namespace CYVEFEN.SimAntics.Engine
{
    /// <summary>
    /// An animation a sim is playing and how far it has got.
    /// </summary>
    public class VMAnimationState
    {
        public Animation Anim;
        public float CurrentFrame;
        public bool PlayingBackwards;
        public bool EndReached;
        public float Weight = 1f;
    }
}
