using System;
using CYVEFEN.SimAntics.Model.TSOPlatform;
using CYVEFEN.SimAntics.Primitives;

namespace CYVEFEN.SimAntics.Engine.Primitives
{
    /// <summary>
    /// Transfer Funds: moves money between the caller, the stack object (a sim, or an object's
    /// owner; nobody is the city) and the city. Operand: int16 amount data, byte amount scope (as
    /// Expression's), byte VMTransferFundsType, byte VMTransferFundsExpenseType. A community lot's
    /// buffet is free, as is what staff sent to feed an object feed it; a payout to the caller
    /// shrinks when repeated and goes to the maker of what was sold. The server's global link moves the money; false when the payer can't pay.
    /// </summary>
    public static class VMTransferFunds
    {
        public const uint City = uint.MaxValue;

        public static VMPrimitiveExitCode Execute(VMStackFrame frame, byte[] o)
        {
            var vm = frame.VM;
            int amount = VMExpression.Get(frame, o[2], BitConverter.ToUInt16(o, 0));
            var type = (VMTransferFundsType)o[3];
            var kind = (VMTransferFundsExpenseType)o[4];
            if (PellenorChef.FreeBuffet(frame, type) || PellenorMaid.Feeding(frame)) return VMPrimitiveExitCode.RETURN_TRUE;
            var me = frame.Caller as VMAvatar;
            uint mine = me?.PersistID ?? 0;
            uint theirs = Payer(frame.StackObject);
            uint from, to;
            switch (type)
            {
                case VMTransferFundsType.FromCityToMe: from = City; to = mine; break;
                case VMTransferFundsType.MeToMaxis: from = mine; to = City; break;
                case VMTransferFundsType.FromMeToStackObject: from = mine; to = theirs; break;
                case VMTransferFundsType.FromStackObjectToMe: from = theirs; to = mine; break;
                default: return VMPrimitiveExitCode.ERROR;
            }
            if (from == 0 || to == 0) return VMPrimitiveExitCode.RETURN_FALSE;
            if (to == mine)
            {
                amount = PellenorTired.Apply(vm, me, kind, amount);
                PellenorMoney.Payee(frame, ref to, ref amount);
            }
            bool ok = true;
            if (vm.GlobalLink != null && vm.IsServer && !frame.Thread.IsCheck)
                vm.GlobalLink.PerformTransaction(vm, false, from, to, amount, (success, a, u1, b1, u2, b2) => ok = success);
            if (ok && me != null && !frame.Thread.IsCheck && !PellenorChef.QuietBuffet(frame))
                me.ShowMoneyHeadline(to == mine ? amount : from == mine ? -amount : 0);
            return ok ? VMPrimitiveExitCode.RETURN_TRUE : VMPrimitiveExitCode.RETURN_FALSE;
        }

        /// <summary>Whose money the stack object stands for: a sim's own, an object's owner's, else the city's.</summary>
        private static uint Payer(VMEntity e)
        {
            if (e is VMAvatar) return e.PersistID;
            uint owner = (e?.PlatformState as VMTSOObjectState)?.OwnerID ?? 0;
            return owner != 0 ? owner : City;
        }
    }
}
