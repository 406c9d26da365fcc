using CYVEFEN.Content;

namespace CYVEFEN.SimAntics.Engine
{
    /// <summary>
    /// One running routine: who runs it, on what, whose code, and its arguments.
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
    }
}
