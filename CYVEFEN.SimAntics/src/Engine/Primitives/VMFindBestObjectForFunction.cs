using System;
using System.Linq;
using CYVEFEN.LotView.Model;

namespace CYVEFEN.SimAntics.Engine.Primitives
{
    /// <summary>
    /// The entry point that serves each object function a sim searches for (function 1 cook is
    /// entry point 19, 7 eating surface 16, 10 serving surface 14), and the primitive that finds
    /// the best object for a function.
    /// </summary>
    public static class VMFindBestObjectForFunction
    {
        public static readonly int[] FunctionToEntryPoint =
        {
            18, 19, 22, 24, 25, 26, 27, 16, 17, 21, 14, 29, 30, 31, 32
        };

        /// <summary>
        /// Sets the stack object to the object that serves the operand's function: where the rules
        /// steer the search (a chef's own stove and table, a plate's counter), else the nearest in
        /// the world whose entry point has an action and whose condition, if any, passes. Then a
        /// chef's meal at his stove is stamped, and a seated sim's plate is put down facing her.
        /// </summary>
        public static VMPrimitiveExitCode Execute(VMStackFrame frame, byte[] o)
        {
            ushort function = BitConverter.ToUInt16(o, 0);
            if (function >= FunctionToEntryPoint.Length) return VMPrimitiveExitCode.ERROR;
            int ep = FunctionToEntryPoint[function];
            var vm = frame.VM;
            var steered = PellenorChef.Steer(frame, function) ?? PellenorEat.Steer(frame, function);
            VMEntity best;
            if (steered != null)
                best = steered.Objects.FirstOrDefault(e => Serves(e, ep)) ?? steered.BaseObject;
            else
            {
                var me = frame.Caller;
                best = vm.Entities.Where(e => e is VMGameObject && !e.Dead && e.Position != LotTilePos.OUT_OF_WORLD
                        && Serves(e, ep) && Passes(frame, e, ep))
                    .OrderBy(e => Math.Abs(e.Position.x - me.Position.x) + Math.Abs(e.Position.y - me.Position.y))
                    .ThenBy(e => e.ObjectID).FirstOrDefault();
            }
            if (best == null) return VMPrimitiveExitCode.RETURN_FALSE;
            frame.StackObject = best;
            PellenorChefMeal.Cooked(frame, function);
            PellenorEat.SeatedPut(frame, function);
            return VMPrimitiveExitCode.RETURN_TRUE;
        }

        private static bool Serves(VMEntity e, int ep)
        {
            return e.EntryPoints != null && e.EntryPoints.Length > ep && e.EntryPoints[ep].ActionFunction != 0;
        }

        private static bool Passes(VMStackFrame frame, VMEntity e, int ep)
        {
            ushort cond = e.EntryPoints[ep].ConditionFunction;
            if (cond == 0) return true;
            var check = e.GetRoutineWithOwner(cond, frame.VM.Context);
            if (check == null) return false;
            var probe = new VMStackFrame { Caller = frame.Caller, Callee = e, StackObject = e, CodeOwner = check.owner, Routine = check.routine };
            return VMThread.EvaluateCheck(frame.VM.Context, frame.Caller, probe, null, null) == VMPrimitiveExitCode.RETURN_TRUE;
        }
    }
}
