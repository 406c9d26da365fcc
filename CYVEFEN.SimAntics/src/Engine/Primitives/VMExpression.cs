using System;
using CYVEFEN.Files.Formats.IFF.Chunks;
using CYVEFEN.SimAntics.Model;

namespace CYVEFEN.SimAntics.Engine.Primitives
{
    /// <summary>
    /// Expression: compares two values (true or false) or assigns to the left one (true). Operand:
    /// uint16 left data, uint16 right data, byte op, byte left scope, byte right scope. Ops: 0 :=,
    /// 1 +=, 2 -=, 3 *=, 4 /=, 5 ==, 6 !=, 7 &lt;, 8 &lt;=, 9 &gt;, 10 &gt;=. Scopes: 0 literal, 1
    /// argument, 2 local, 3 temp, 4 callee attribute, 5 stack object attribute, 6 caller person
    /// data, 7 stack object person data, 8 stack object ID, 9 callee object data, 10 stack object
    /// data, 11 own tuning, 12 semi-global tuning ((table - base) &lt;&lt; 8 | key), 13 caller
    /// attribute, 14 caller motive.
    /// </summary>
    public static class VMExpression
    {
        public static VMPrimitiveExitCode Execute(VMStackFrame frame, byte[] o)
        {
            ushort lhsData = BitConverter.ToUInt16(o, 0), rhsData = BitConverter.ToUInt16(o, 2);
            byte op = o[4], lhsScope = o[5], rhsScope = o[6];
            int rhs = Get(frame, rhsScope, rhsData);
            if (op >= 5)
            {
                int lhs = Get(frame, lhsScope, lhsData);
                bool r;
                switch (op)
                {
                    case 5: r = lhs == rhs; break;
                    case 6: r = lhs != rhs; break;
                    case 7: r = lhs < rhs; break;
                    case 8: r = lhs <= rhs; break;
                    case 9: r = lhs > rhs; break;
                    case 10: r = lhs >= rhs; break;
                    default: return VMPrimitiveExitCode.ERROR;
                }
                return r ? VMPrimitiveExitCode.RETURN_TRUE : VMPrimitiveExitCode.RETURN_FALSE;
            }
            int value;
            switch (op)
            {
                case 0: value = rhs; break;
                case 1: value = Get(frame, lhsScope, lhsData) + rhs; break;
                case 2: value = Get(frame, lhsScope, lhsData) - rhs; break;
                case 3: value = Get(frame, lhsScope, lhsData) * rhs; break;
                case 4: if (rhs == 0) return VMPrimitiveExitCode.ERROR; value = Get(frame, lhsScope, lhsData) / rhs; break;
                default: return VMPrimitiveExitCode.ERROR;
            }
            return Set(frame, lhsScope, lhsData, (short)value) ? VMPrimitiveExitCode.RETURN_TRUE : VMPrimitiveExitCode.ERROR;
        }

        public static short Get(VMStackFrame frame, byte scope, ushort data)
        {
            switch (scope)
            {
                case 0: return (short)data;
                case 1: return frame.Args[data];
                case 2: return frame.Locals[data];
                case 3: return frame.Thread.TempRegisters[data];
                case 4: return frame.Callee.GetAttribute(data);
                case 5: return frame.StackObject.GetAttribute(data);
                case 6: return ((VMAvatar)frame.Caller).GetPersonData((VMPersonDataVariable)data);
                case 7: return ((VMAvatar)frame.StackObject).GetPersonData((VMPersonDataVariable)data);
                case 8: return frame.StackObject?.ObjectID ?? 0;
                case 9: return frame.Callee.GetValue((VMStackObjectVariable)data);
                case 10: return frame.StackObject.GetValue((VMStackObjectVariable)data);
                case 11: return Tuning(frame, 0, (ushort)(4096 + (data >> 8)), (ushort)(data & 0xFF));
                case 12: return Tuning(frame, 1, (ushort)(8192 + (data >> 8)), (ushort)(data & 0xFF));
                case 13: return frame.Caller.GetAttribute(data);
                case 14: return ((VMAvatar)frame.Caller).GetMotiveData((VMMotive)data);
                default: throw new ArgumentException("scope " + scope);
            }
        }

        /// <summary>
        /// A tuning constant: what the skill-rest rules put in its place, else the BCON table's
        /// value in the code owner's file (mode 0) or its semi-global (mode 1).
        /// </summary>
        private static short Tuning(VMStackFrame frame, int mode, ushort table, ushort key)
        {
            var over = PellenorSkillRest.Tuning(frame, mode, table, key);
            if (over.HasValue) return over.Value;
            var bcon = mode == 0 ? frame.ScopeResource?.Get<BCON>(table) : frame.ScopeResource?.SemiGlobal?.Resource?.Get<BCON>(table);
            return bcon.Constants[key];
        }

        public static bool Set(VMStackFrame frame, byte scope, ushort data, short value)
        {
            switch (scope)
            {
                case 1: frame.Args[data] = value; return true;
                case 2: frame.Locals[data] = value; return true;
                case 3: frame.Thread.TempRegisters[data] = value; return true;
                case 4: frame.Callee.SetAttribute(data, value); return true;
                case 5: frame.StackObject.SetAttribute(data, value); return true;
                case 6: SetPersonData(frame, (VMAvatar)frame.Caller, data, value); return true;
                case 7: SetPersonData(frame, (VMAvatar)frame.StackObject, data, value); return true;
                case 8: frame.StackObject = frame.VM.GetObjectById(value); return true;
                case 9: SetValue(frame.Callee, data, value); return true;
                case 10: SetValue(frame.StackObject, data, value); return true;
                case 13: frame.Caller.SetAttribute(data, value); return true;
                case 14: ((VMAvatar)frame.Caller).SetMotiveData((VMMotive)data, value); return true;
                default: return false;
            }
        }

        /// <summary>
        /// Writes a sim's person data. A skill drop the skill-rest rules hold off is not written; a
        /// skill gain takes a teacher's extra and starts the skill's rest.
        /// </summary>
        private static void SetPersonData(VMStackFrame frame, VMAvatar av, int index, short value)
        {
            var v = (VMPersonDataVariable)index;
            if (PellenorSkillRest.Keep(frame, av, index, value)) return;
            int old = av.GetPersonData(v);
            if (value > old && PellenorSkillRest.Slot(index) >= 0 && !frame.Thread.IsCheck)
            {
                value = (short)Math.Min(short.MaxValue, old + PellenorTeacher.Gain(frame.VM, av, index, value - old));
                PellenorSkillRest.Trained(av, index, frame.VM);
            }
            av.SetPersonData(v, value);
        }

        private static void SetValue(VMEntity e, ushort data, short value)
        {
            e.SetValue((VMStackObjectVariable)data, value);
            if ((VMStackObjectVariable)data == VMStackObjectVariable.Graphic) (e as VMGameObject)?.RefreshGraphic();
        }
    }
}
