/*
 * One interaction for a sim's thread to queue by priority and run from its action routine.
 */
using CYVEFEN.Content;
using CYVEFEN.Files.Formats.IFF.Chunks;

namespace CYVEFEN.SimAntics.Engine
{
    /// <summary>
    /// An interaction waiting in (or at the head of) a sim's queue.
    /// </summary>
    public class VMQueuedAction
    {
        /// <summary>
        /// Actions below this count as autonomous when the queue's rules are checked.
        /// </summary>
        public const short UserPriority = 100;

        public VMEntity Callee;
        public VMEntity Caller;
        public VMEntity StackObject;
        public GameObject CodeOwner;
        public string Name = "";
        public TTABFlags Flags;
        public short Priority;
        public int InteractionNumber;
        /// <summary>
        /// Set when queued and never 0; cancelling finds the action by it.
        /// </summary>
        public ushort UID;
        public short[] Args;
        public VMRoutine CheckRoutine;
        public VMRoutine ActionRoutine;
        public bool NotifyIdle;
        public bool PellenorNoticed { get; set; }
    }
}
