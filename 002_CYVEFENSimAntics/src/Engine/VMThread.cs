using System.Collections.Generic;
using System.Linq;

namespace CYVEFEN.SimAntics.Engine
{
    /// <summary>
    /// A sim's action queue and registers. The head of the queue is the active action; a
    /// higher-priority action goes ahead of lower ones (never ahead of the active one).
    /// </summary>
    public class VMThread
    {
        public const int MAX_USER_ACTIONS = 20;
        /// <summary>Why actions were stopped, for the client's log.</summary>
        public static List<string> PellenorStopLog = new List<string>();

        public VMContext Context;
        public VMEntity Entity;
        public List<VMQueuedAction> Queue = new List<VMQueuedAction>();
        public short[] TempRegisters = new short[20];
        public int[] TempXL = new int[2];
        public bool IsCheck;
        private ushort NextUID = 1;

        public VMThread(VMEntity entity)
        {
            Entity = entity;
        }

        public VMQueuedAction ActiveAction
        {
            get { return Queue.Count > 0 ? Queue[0] : null; }
        }

        public void EnqueueAction(VMQueuedAction action)
        {
            if (action == null || Queue.Count >= MAX_USER_ACTIONS) return;
            action.UID = NextUID++;
            if (NextUID == 0) NextUID = 1;
            int at = Queue.Count;
            while (at > 1 && Queue[at - 1].Priority < action.Priority) at--;
            Queue.Insert(at, action);
        }

        public void CancelAction(ushort uid)
        {
            var a = Queue.FirstOrDefault(x => x.UID == uid);
            if (a == null) return;
            if (a == ActiveAction) PellenorStopLog.Add((Entity?.Name ?? "?") + ": " + a.Name + " cancelled");
            Queue.Remove(a);
        }

        /// <summary>Per tick: an active action whose callee is gone ends.</summary>
        public void Tick()
        {
            while (ActiveAction != null && ActiveAction.Callee != null && ActiveAction.Callee.Dead) Queue.RemoveAt(0);
        }

        /// <summary>
        /// Runs a check tree. Without the routine interpreter, a check with a routine passes
        /// (the interaction is offered); a frame with no routine fails.
        /// </summary>
        public static VMPrimitiveExitCode EvaluateCheck(VMContext context, VMEntity caller, VMStackFrame frame,
            VMQueuedAction action, List<VMPieMenuInteraction> pie)
        {
            return frame?.Routine != null ? VMPrimitiveExitCode.RETURN_TRUE : VMPrimitiveExitCode.RETURN_FALSE;
        }
    }
}
