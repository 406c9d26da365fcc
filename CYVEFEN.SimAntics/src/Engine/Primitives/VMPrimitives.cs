namespace CYVEFEN.SimAntics.Engine.Primitives
{
    /// <summary>
    /// The primitives object code runs, by opcode (below 256), and the step that runs one.
    /// </summary>
    public static class VMPrimitives
    {
        public const ushort Sleep = 0;
        public const ushort Expression = 1;
        public const ushort PushInteraction = 2;
        public const ushort FindBestObjectForFunction = 3;
        public const ushort CreateObjectInstance = 4;
        public const ushort TransferFunds = 5;
        public const ushort GotoRoutingSlot = 6;
        public const ushort RemoveObjectInstance = 7;
        public const ushort PlaceInSlot = 8;
        public const ushort SetToNext = 9;
        public const ushort AnimateSim = 10;
        public const ushort RandomNumber = 11;
        public const ushort FarmStep = 12;
        public const ushort FinishPainting = 13;
        public const ushort Burn = 14;
        public const ushort GardenPocket = 15;

        /// <summary>Runs one primitive step; an opcode with no primitive is an error.</summary>
        public static VMPrimitiveExitCode Execute(VMStackFrame frame, VMInstruction inst)
        {
            var o = inst.Operand as byte[] ?? new byte[8];
            switch (inst.Opcode)
            {
                case Sleep: return VMSleep.Execute(frame, o);
                case Expression: return VMExpression.Execute(frame, o);
                case PushInteraction: return VMPushInteraction.Execute(frame, (VMPushInteractionOperand)inst.Operand);
                case FindBestObjectForFunction: return VMFindBestObjectForFunction.Execute(frame, o);
                case CreateObjectInstance: return VMCreateObjectInstance.Execute(frame, o);
                case TransferFunds: return VMTransferFunds.Execute(frame, o);
                case GotoRoutingSlot: return VMGotoRoutingSlot.Execute(frame, o);
                case RemoveObjectInstance: return VMRemoveObjectInstance.Execute(frame, o);
                case PlaceInSlot: return VMPlaceInSlot.Execute(frame, o);
                case SetToNext: return VMSetToNext.Execute(frame, o);
                case AnimateSim: return VMAnimateSim.Execute(frame, o);
                case RandomNumber: return VMRandomNumber.Execute(frame, o);
                case FarmStep: return VMFarmStep.Execute(frame, o);
                case FinishPainting: return VMFinishPainting.Execute(frame, o);
                case Burn: return VMBurn.Execute(frame, o);
                case GardenPocket: return CYVEFEN.SimAntics.Primitives.VMPellenorGardenPocket.Execute(frame, o);
                default: return VMPrimitiveExitCode.ERROR;
            }
        }
    }
}
