namespace CYVEFEN.SimAntics.Engine.Primitives
{
    /// <summary>
    /// Random Number: sets a value to a roll from 0 to range - 1. Operand: uint16 destination
    /// data, byte destination scope (as Expression's), a zero byte, uint16 range. At a crafting
    /// bench a sim who is not a crafter never rolls the rare top value.
    /// </summary>
    public static class VMRandomNumber
    {
        public static VMPrimitiveExitCode Execute(VMStackFrame frame, byte[] o)
        {
            ulong range = System.BitConverter.ToUInt16(o, 4);
            if (range > 1 && PellenorCraft.NoRare(frame)) range--;
            short roll = (short)frame.VM.Context.NextRandom(range);
            return VMExpression.Set(frame, o[2], System.BitConverter.ToUInt16(o, 0), roll) ? VMPrimitiveExitCode.RETURN_TRUE : VMPrimitiveExitCode.ERROR;
        }
    }
}
