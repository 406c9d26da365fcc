using System;
using System.Collections.Generic;
using System.Linq;
using CYVEFEN.SimAntics.Engine.Primitives;
using CYVEFEN.SimAntics.Model.TSOPlatform;

namespace CYVEFEN.SimAntics.Engine
{
    /// <summary>
    /// A sim's action queue and registers. The head of the queue is the active action; a
    /// higher-priority action goes ahead of lower ones (never ahead of the active one). The active
    /// action's routine runs step by step on the thread's stack of frames, a few steps each tick
    /// until a step sleeps, and the action leaves the queue when its routine returns.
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
        /// <summary>The frames of the active action's routine, innermost last.</summary>
        public List<VMStackFrame> Stack = new List<VMStackFrame>();
        /// <summary>Steps a routine may run in one tick without sleeping before it is stopped.</summary>
        public const int MaxSteps = 500;
        /// <summary>The entry point of an object's own main routine.</summary>
        public const int MainEntry = 1;
        /// <summary>An artist started work on an easel and is to choose the picture (the client opens the dialog).</summary>
        public static Action<VM, VMAvatar, VMEntity> PellenorAskPicture;
        private ushort NextUID = 1;
        private VMQueuedAction Running;

        public VMThread(VMEntity entity)
        {
            Entity = entity;
        }

        public VMQueuedAction ActiveAction
        {
            get { return Queue.Count > 0 ? Queue[0] : null; }
        }

        /// <summary>Queues an action unless the lot's rules keep this sim from it; false when not queued.</summary>
        public bool EnqueueAction(VMQueuedAction action)
        {
            if (action == null || Queue.Count >= MAX_USER_ACTIONS || Refused(action)) return false;
            action.UID = NextUID++;
            if (NextUID == 0) NextUID = 1;
            int at = Queue.Count;
            while (at > 1 && Queue[at - 1].Priority < action.Priority) at--;
            Queue.Insert(at, action);
            return true;
        }

        /// <summary>
        /// The rules checked when an action is queued: staff chores and priced meals or drinks a
        /// player can't take, decor, admin-only objects, and making or selling someone else's work.
        /// An action below a user's priority counts as autonomous.
        /// </summary>
        private bool Refused(VMQueuedAction action)
        {
            var vm = Context?.VM;
            if (vm == null || vm.TS1) return false;
            bool auto = action.Priority < VMQueuedAction.UserPriority;
            if (PellenorMaid.NotForPlayers(vm, Entity, action) || PellenorChefMeal.Refuse(vm, Entity, action, auto)
                || PellenorNightOut.Refuse(vm, Entity, action, auto) || PellenorDecor.Blocks(vm, Entity, action))
                return true;
            var av = Entity as VMAvatar;
            if (av == null) return false;
            if (PellenorStaff.AdminOnly(action) && av.AvatarState.Permissions < VMTSOAvatarPermissions.Admin) return true;
            var owner = action.Callee?.PlatformState as VMTSOObjectState;
            return !PellenorMoney.Allowed(vm, av, action, av.AvatarState.Permissions, owner != null && owner.OwnerID != 0 && owner.OwnerID == av.PersistID);
        }

        /// <summary>
        /// Takes an action out of the queue; a running action that is animating is asked to stop
        /// instead (NotifyIdle), and its animation cuts at the next tick.
        /// </summary>
        public void CancelAction(ushort uid)
        {
            var a = Queue.FirstOrDefault(x => x.UID == uid);
            if (a == null) return;
            if (a == ActiveAction) PellenorStopLog.Add((Entity?.Name ?? "?") + ": " + a.Name + " cancelled");
            if (a == Running && Stack.Count > 0 && Stack[Stack.Count - 1].Animation != null)
            {
                a.NotifyIdle = true;
                return;
            }
            Queue.Remove(a);
            if (a == Running) End(a);
        }

        /// <summary>An action that ran is over: a plate taken from a counter and still in hand goes back.</summary>
        private void End(VMQueuedAction action)
        {
            Stack.Clear();
            Running = null;
            if (action.Callee != null && Context != null) PellenorEat.PutBack(action.Callee, Context);
        }

        /// <summary>
        /// Per tick: an active action whose callee is gone ends; a newly active action starts (its
        /// start rules run, its routine is put on the stack); the routine runs until a step sleeps
        /// or it returns, and then the action is done (as is one taken out of the queue while it
        /// ran). An action without a routine stays queued.
        /// </summary>
        public void Tick()
        {
            while (ActiveAction != null && ActiveAction.Callee != null && ActiveAction.Callee.Dead) Queue.RemoveAt(0);
            if (Context == null) return;
            var action = ActiveAction;
            if (action != Running)
            {
                if (Running != null) End(Running);
                Running = action;
                if (action == null) return;
                Begin(action);
            }
            if (Stack.Count == 0) return;
            if (Run(Stack) == VMPrimitiveExitCode.CONTINUE_NEXT_TICK) return;
            Queue.Remove(action);
            End(action);
        }

        /// <summary>
        /// An action starts: the rules that act when an action begins (an artist at an easel picks
        /// a picture, a maker is recorded, a drink, a massage or a Chef meal is paid and boosted),
        /// then its routine's first frame.
        /// </summary>
        private void Begin(VMQueuedAction action)
        {
            var vm = Context.VM;
            var av = Entity as VMAvatar;
            if (!vm.TS1 && av != null)
            {
                if (action.ActionRoutine != null && PellenorArt.AsksPicture(vm, av, action.Callee, action.ActionRoutine.ID))
                    PellenorAskPicture?.Invoke(vm, av, action.Callee);
                PellenorMoney.Started(Entity, action, vm);
                PellenorNightOut.Started(Entity, action, vm);
                PellenorSpa.Started(Entity, action, vm);
                PellenorChefMeal.Eating(Entity, action, vm);
            }
            if (action.ActionRoutine == null) return;
            Stack.Add(Prepare(new VMStackFrame
            {
                Caller = action.Caller ?? Entity,
                Callee = action.Callee,
                StackObject = action.StackObject ?? action.Callee,
                CodeOwner = action.CodeOwner,
                Routine = action.ActionRoutine,
                ActionTree = true,
                Args = action.Args
            }, this));
        }

        /// <summary>
        /// An object whose entry point MainEntry has a routine runs it on a thread of its own, as
        /// the caller, callee and stack object of its frames, from the tick after it is made.
        /// </summary>
        public static void StartMain(VMEntity obj, VMContext context)
        {
            if (obj.Thread != null || obj.GhostImage || obj.EntryPoints == null || obj.EntryPoints.Length <= MainEntry) return;
            var main = obj.GetRoutineWithOwner(obj.EntryPoints[MainEntry].ActionFunction, context);
            if (main == null) return;
            obj.Thread = new VMThread(obj) { Context = context };
            obj.Thread.EnqueueAction(new VMQueuedAction
            {
                Callee = obj,
                Caller = obj,
                StackObject = obj,
                CodeOwner = main.owner,
                Name = "Main",
                ActionRoutine = main.routine,
                Args = new short[4]
            });
        }

        /// <summary>Fills in a frame's VM, thread, scope and sized arguments and locals.</summary>
        public static VMStackFrame Prepare(VMStackFrame frame, VMThread thread)
        {
            frame.Thread = thread;
            frame.VM = thread.Context?.VM;
            if (frame.ScopeResource == null) frame.ScopeResource = frame.CodeOwner?.Resource;
            var args = new short[Math.Max(4, frame.Routine.Arguments)];
            if (frame.Args != null) Array.Copy(frame.Args, args, Math.Min(args.Length, frame.Args.Length));
            frame.Args = args;
            frame.Locals = new short[frame.Routine.Locals];
            frame.InstructionPointer = 0;
            frame.Wait = -1;
            return frame;
        }

        /// <summary>
        /// Runs the top frame's steps: a primitive by its opcode, a routine by its ID (a new frame);
        /// each result follows the step's true or false pointer, or returns from the frame into
        /// its caller's step. Stops when a step sleeps (CONTINUE_NEXT_TICK), when the stack is
        /// empty (the first frame's result), on an error, or after MaxSteps steps (an error).
        /// </summary>
        public static VMPrimitiveExitCode Run(List<VMStackFrame> stack)
        {
            int steps = 0;
            while (stack.Count > 0)
            {
                var frame = stack[stack.Count - 1];
                if (++steps > MaxSteps || frame.InstructionPointer >= frame.Routine.Instructions.Length) return VMPrimitiveExitCode.ERROR;
                var inst = frame.Routine.Instructions[frame.InstructionPointer];
                VMPrimitiveExitCode result;
                if (inst.Opcode >= 256)
                {
                    VMStackFrame called;
                    result = Call(frame, inst, out called);
                    if (called != null) { stack.Add(called); continue; }
                }
                else
                {
                    try { result = VMPrimitives.Execute(frame, inst); }
                    catch (Exception) { result = VMPrimitiveExitCode.ERROR; }
                }
                if (result == VMPrimitiveExitCode.CONTINUE_NEXT_TICK) return result;
                // Follow the pointers; a frame that returns hands its result to its caller's step.
                while (true)
                {
                    if (result == VMPrimitiveExitCode.ERROR) return result;
                    int next = result == VMPrimitiveExitCode.RETURN_TRUE ? inst.TruePointer : inst.FalsePointer;
                    if (next < 253) { frame.InstructionPointer = next; break; }
                    result = next == 254 ? VMPrimitiveExitCode.RETURN_TRUE : next == 255 ? VMPrimitiveExitCode.RETURN_FALSE : VMPrimitiveExitCode.ERROR;
                    stack.RemoveAt(stack.Count - 1);
                    if (stack.Count == 0 || result == VMPrimitiveExitCode.ERROR) return result;
                    frame = stack[stack.Count - 1];
                    inst = frame.Routine.Instructions[frame.InstructionPointer];
                }
            }
            return VMPrimitiveExitCode.RETURN_TRUE;
        }

        /// <summary>
        /// A step that calls routine ID opcode, with its operand's four shorts as arguments, in the
        /// code owner's own or semi-global code. A maid's probe passes the service tests, and a
        /// player's "leave plate?" answers yes while staff is on the lot; neither runs.
        /// </summary>
        private static VMPrimitiveExitCode Call(VMStackFrame frame, VMInstruction inst, out VMStackFrame called)
        {
            called = null;
            if (PellenorMaid.Checking && PellenorMaid.IsServiceTest(inst.Opcode)) return VMPrimitiveExitCode.RETURN_TRUE;
            if (PellenorMaid.LeavePlate(frame, inst.Opcode)) return VMPrimitiveExitCode.RETURN_TRUE;
            var owner = frame.Callee != null && frame.Callee.Object == frame.CodeOwner ? frame.Callee
                : frame.Caller != null && frame.Caller.Object == frame.CodeOwner ? frame.Caller : frame.Callee;
            var pair = owner?.GetRoutineWithOwner(inst.Opcode, frame.Thread.Context);
            if (pair == null) return VMPrimitiveExitCode.ERROR;
            var bytes = inst.Operand as byte[] ?? new byte[8];
            var args = new short[4];
            for (int i = 0; i < 4; i++) args[i] = BitConverter.ToInt16(bytes, i * 2);
            called = Prepare(new VMStackFrame
            {
                Caller = frame.Caller,
                Callee = frame.Callee,
                StackObject = frame.StackObject,
                CodeOwner = pair.owner,
                Routine = pair.routine,
                ActionTree = frame.ActionTree,
                Args = args
            }, frame.Thread);
            return VMPrimitiveExitCode.RETURN_TRUE;
        }

        /// <summary>
        /// Runs a check tree to its end at once, on the caller's thread marked as checking: its
        /// result, or false when it errs or would sleep. A frame with no routine fails.
        /// </summary>
        public static VMPrimitiveExitCode EvaluateCheck(VMContext context, VMEntity caller, VMStackFrame frame,
            VMQueuedAction action, List<VMPieMenuInteraction> pie)
        {
            if (frame?.Routine == null) return VMPrimitiveExitCode.RETURN_FALSE;
            var thread = caller?.Thread ?? new VMThread(caller);
            if (thread.Context == null) thread.Context = context;
            bool was = thread.IsCheck;
            thread.IsCheck = true;
            try
            {
                var result = Run(new List<VMStackFrame> { Prepare(frame, thread) });
                return result == VMPrimitiveExitCode.RETURN_TRUE ? result : VMPrimitiveExitCode.RETURN_FALSE;
            }
            finally
            {
                thread.IsCheck = was;
            }
        }
    }
}
