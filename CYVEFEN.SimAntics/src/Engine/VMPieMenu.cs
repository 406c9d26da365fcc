using System.Collections.Generic;

namespace CYVEFEN.SimAntics.Engine
{
    /// <summary>
    /// What a sim is offered on an object: its interactions whose check trees pass (a community
    /// buffet's without a price), the price a Chef meal or a drink costs that sim, a cook's gift
    /// toggle and a workbench's "Bring an object..."; and the object's hover text.
    /// </summary>
    public static class VMPieMenu
    {
        public static List<VMPieMenuInteraction> Build(VM vm, VMEntity obj, VMAvatar caller)
        {
            var pie = new List<VMPieMenuInteraction>();
            if (obj == null || caller == null) return pie;
            if (obj.TreeTable != null)
            {
                foreach (var ia in obj.TreeTable.Interactions)
                {
                    var action = obj.GetAction((int)ia.TTAIndex, caller, vm.Context, false);
                    if (action == null) continue;
                    var frame = new VMStackFrame { VM = vm, Caller = caller, Callee = obj, StackObject = obj, CodeOwner = obj.Object, Routine = action.CheckRoutine };
                    if (action.CheckRoutine != null && VMThread.EvaluateCheck(vm.Context, caller, frame, action, pie) != VMPrimitiveExitCode.RETURN_TRUE) continue;
                    pie.Add(new VMPieMenuInteraction { Name = PellenorChef.BuffetName(frame, action.Name), ID = (int)ia.TTAIndex, Callee = obj });
                }
            }
            PellenorChefMeal.PieNames(vm, obj, caller, pie);
            PellenorNightOut.PieNames(vm, obj, caller, pie);
            var gift = PellenorChefMeal.GiftEntry(vm, obj, caller);
            if (gift != null) pie.Add(gift);
            var bring = PellenorCraft.BringEntry(vm, obj, caller);
            if (bring != null) pie.Add(bring);
            return pie;
        }

        /// <summary>The text shown when a sim hovers over an object, or null.</summary>
        public static string Hover(VM vm, VMEntity obj, VMAvatar me)
        {
            return PellenorChefMeal.Hover(vm, obj, me) ?? PellenorNightOut.Hover(vm, obj, me);
        }
    }
}
