using System;
using CYVEFEN.SimAntics.Engine;
using CYVEFEN.SimAntics.NetPlay.Model.Commands;

namespace CYVEFEN.SimAntics.Primitives
{
    /// <summary>
    /// Garden Pocket: the step of a growers stand's or a fridge's (the stack object's) code that
    /// opens the window where a sim trades from the produce in their pocket. Operand: byte step,
    /// 7 zero bytes. Steps: 0 the stand's window (raised on the client whose sim the caller is),
    /// 1 the fridge's restock window (the server asks the caller's client for it with
    /// VMNetPellenorFridgeCmd). False when the caller is no player or the object is none of these.
    /// </summary>
    public static class VMPellenorGardenPocket
    {
        /// <summary>The client opens the stand's window: the VM and the stand.</summary>
        public static Action<VM, VMEntity> PellenorOpenStand;
        /// <summary>The pocket's texts, which the client puts in its own words.</summary>
        public static string PellenorNeedVeg = "You need vegetables or fish for that.";
        public static string PellenorTitle = "Garden";
        public static string PellenorNone = "Your pocket holds no produce.";
        public static string PellenorPlotLimit = "You tend as many planters as you may.";

        public const byte OpenStand = 0;
        public const byte OpenFridge = 1;

        public static VMPrimitiveExitCode Execute(VMStackFrame frame, byte[] o)
        {
            var vm = frame.VM;
            var who = frame.Caller as VMAvatar;
            var obj = frame.StackObject;
            if (who == null || who.PersistID == 0 || obj == null) return VMPrimitiveExitCode.RETURN_FALSE;
            switch (o[0])
            {
                case OpenStand:
                    if (!VMNetPellenorStandCmd.IsStand(VMNetPellenorStandCmd.Lead(obj))) return VMPrimitiveExitCode.RETURN_FALSE;
                    if (who.PersistID == vm.MyUID) PellenorOpenStand?.Invoke(vm, obj);
                    return VMPrimitiveExitCode.RETURN_TRUE;
                case OpenFridge:
                    if (!PellenorChefMeal.IsFridge(obj)) return VMPrimitiveExitCode.RETURN_FALSE;
                    if (vm.IsServer)
                        vm.SendDirectCommand(who.PersistID, new VMNetPellenorFridgeCmd { ActorUID = who.PersistID, ObjectID = obj.ObjectID, Open = true });
                    return VMPrimitiveExitCode.RETURN_TRUE;
                default: return VMPrimitiveExitCode.ERROR;
            }
        }
    }
}
