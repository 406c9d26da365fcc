using System;
using CYVEFEN.LotView.Model;

namespace CYVEFEN.SimAntics.Engine.Primitives
{
    /// <summary>
    /// Create Object Instance: makes an object of the operand's GUID (uint32) and puts it (byte):
    /// 0 in the caller's hand, 1 in the stack object's first free slot, 2 on the caller's tile. The
    /// new object becomes the stack object, and a meal made from a fridge or split off a Chef meal
    /// takes its cook and price. False when it can't be made or put there.
    /// </summary>
    public static class VMCreateObjectInstance
    {
        public static VMPrimitiveExitCode Execute(VMStackFrame frame, byte[] o)
        {
            uint guid = BitConverter.ToUInt32(o, 0);
            byte where = o[4];
            var ctx = frame.VM.Context;
            var source = frame.StackObject;
            var caller = frame.Caller;
            var group = ctx.CreateObjectInstance(guid, where == 2 ? caller.Position : LotTilePos.OUT_OF_WORLD, caller.Direction);
            var made = group?.BaseObject;
            if (made == null) return VMPrimitiveExitCode.RETURN_FALSE;
            bool placed = where == 2
                || (where == 0 && caller.PlaceInSlot(made, 0, false, ctx))
                || (where == 1 && source != null && VMPlaceInSlot.FreeSlot(source) >= 0
                    && source.PlaceInSlot(made, VMPlaceInSlot.FreeSlot(source), false, ctx));
            if (!placed)
            {
                made.Delete(true, ctx);
                return VMPrimitiveExitCode.RETURN_FALSE;
            }
            frame.StackObject = made;
            PellenorChefMeal.Created(frame, source, made);
            return VMPrimitiveExitCode.RETURN_TRUE;
        }
    }
}
