namespace CYVEFEN.SimAntics.Engine.Primitives
{
    /// <summary>
    /// Farm Step: a step of a planter's (the stack object's) or a fishing spot's code. Operand:
    /// byte step, byte value, 6 zero bytes. Steps: 0 plant (crop kind = value; false when the
    /// caller may plant no more), 1 grow (run each game hour: one hour less to ripe; true when
    /// ripe), 2 harvest (harvest size = value; the yield goes to temp 0; false when nothing is
    /// ripe), 3 fish (a catch's kind and stars go to temps 0 and 1; false when nothing bites). A
    /// planted crop's kind is in attribute CropAttr and its hours to ripe in attribute HoursLeft.
    /// </summary>
    public static class VMFarmStep
    {
        public const int HoursLeft = 6;

        public static VMPrimitiveExitCode Execute(VMStackFrame frame, byte[] o)
        {
            var vm = frame.VM;
            var plot = frame.StackObject;
            bool ripe = plot != null && plot.GetAttribute(PellenorFarm.CropAttr) != 0 && plot.GetAttribute(HoursLeft) <= 0;
            switch (o[0])
            {
                case 0:
                    if (plot == null || !PellenorFarm.MayPlant(vm, frame.Caller as VMAvatar, plot)) return VMPrimitiveExitCode.RETURN_FALSE;
                    PellenorFarm.Stamp(vm, plot, frame.Caller as VMAvatar);
                    plot.SetAttribute(PellenorFarm.CropAttr, o[1]);
                    plot.SetAttribute(HoursLeft, (short)PellenorFarm.GrowHours(vm, plot));
                    return VMPrimitiveExitCode.RETURN_TRUE;
                case 1:
                    if (plot == null || plot.GetAttribute(PellenorFarm.CropAttr) == 0) return VMPrimitiveExitCode.RETURN_FALSE;
                    if (!ripe) plot.SetAttribute(HoursLeft, (short)(plot.GetAttribute(HoursLeft) - 1));
                    return plot.GetAttribute(HoursLeft) <= 0 ? VMPrimitiveExitCode.RETURN_TRUE : VMPrimitiveExitCode.RETURN_FALSE;
                case 2:
                    if (!ripe) return VMPrimitiveExitCode.RETURN_FALSE;
                    frame.Thread.TempRegisters[0] = (short)PellenorFarm.Harvest(vm, plot, plot.GetAttribute(PellenorFarm.CropAttr), o[1]);
                    plot.SetAttribute(PellenorFarm.CropAttr, 0);
                    return VMPrimitiveExitCode.RETURN_TRUE;
                case 3:
                    int kind, stars;
                    if (!PellenorFarm.FishRoll(vm, frame.Caller as VMAvatar, out kind, out stars)) return VMPrimitiveExitCode.RETURN_FALSE;
                    frame.Thread.TempRegisters[0] = (short)kind;
                    frame.Thread.TempRegisters[1] = (short)stars;
                    return VMPrimitiveExitCode.RETURN_TRUE;
                default: return VMPrimitiveExitCode.ERROR;
            }
        }
    }
}
