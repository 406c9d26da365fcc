using CYVEFEN.Content;

namespace CYVEFEN.SimAntics.Engine
{
    /// <summary>
    /// One running routine: who runs it, on what, whose code, its arguments and locals, the step it
    /// is at, how many ticks that step still sleeps and what it animates.
    /// </summary>
    public class VMStackFrame
    {
        public VM VM;
        public VMThread Thread;
        public VMEntity Caller;
        public VMEntity Callee;
        public VMEntity StackObject;
        public GameObject CodeOwner;
        public GameObjectResource ScopeResource;
        public VMRoutine Routine;
        public bool ActionTree;
        public short[] Args;
        public short[] Locals = new short[0];
        public int InstructionPointer;
        public int Wait = -1;
        /// <summary>The animation an Animate Sim step is playing, while it plays.</summary>
        public VMAnimationState Animation;
    }
}
