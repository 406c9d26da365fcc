using System;
using System.Collections.Generic;
using CYVEFEN.SimAntics.Engine.TSOTransaction;
using CYVEFEN.SimAntics.NetPlay.Model.Commands;

namespace CYVEFEN.SimAntics.Engine.Primitives
{
    /// <summary>
    /// Farm Step: a step of a planter's (the stack object's) or a fishing spot's code. Operand:
    /// byte step, byte value, 6 zero bytes. Steps: 0 plant (crop kind = value, 1 to 4 for
    /// VMNetPellenorStandCmd.Seeds and Crops in order; takes one seed of that kind from the
    /// caller's tokens; false without one or when the caller may plant no more), 1 grow (run each
    /// game hour: one hour less to ripe; true when ripe), 2 harvest (harvest size = value; the
    /// yield goes to the planter as crop tokens at the plot's star grade, and to temp 0; false
    /// when nothing is ripe), 3 fish (a catch's kind and stars go to temps 0 and 1; false when
    /// nothing bites). A planted crop's kind is in attribute CropAttr and its hours to ripe in
    /// attribute HoursLeft. The lot's global link answers token requests before they return.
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
                    var who = frame.Caller as VMAvatar;
                    if (plot == null || o[1] < 1 || o[1] > VMNetPellenorStandCmd.Seeds.Length || !PellenorFarm.MayPlant(vm, who, plot)) return VMPrimitiveExitCode.RETURN_FALSE;
                    uint seed = VMNetPellenorStandCmd.Seeds[o[1] - 1];
                    bool took = false;
                    PellenorFarm.Take(vm, who?.PersistID ?? 0, seed, 1, (ok, taken, left) =>
                    {
                        took = ok;
                        if (ok && who?.PersistID == vm.MyUID) PellenorFarm.SetLocal(vm, seed, left);
                    });
                    if (!took) return VMPrimitiveExitCode.RETURN_FALSE;
                    PellenorFarm.Stamp(vm, plot, who);
                    plot.SetAttribute(PellenorFarm.CropAttr, o[1]);
                    plot.SetAttribute(HoursLeft, (short)PellenorFarm.GrowHours(vm, plot));
                    return VMPrimitiveExitCode.RETURN_TRUE;
                case 1:
                    if (plot == null || plot.GetAttribute(PellenorFarm.CropAttr) == 0) return VMPrimitiveExitCode.RETURN_FALSE;
                    if (!ripe) plot.SetAttribute(HoursLeft, (short)(plot.GetAttribute(HoursLeft) - 1));
                    return plot.GetAttribute(HoursLeft) <= 0 ? VMPrimitiveExitCode.RETURN_TRUE : VMPrimitiveExitCode.RETURN_FALSE;
                case 2:
                    if (!ripe) return VMPrimitiveExitCode.RETURN_FALSE;
                    int planted = plot.GetAttribute(PellenorFarm.CropAttr);
                    int yield = PellenorFarm.Harvest(vm, plot, planted, o[1]);
                    frame.Thread.TempRegisters[0] = (short)yield;
                    plot.SetAttribute(PellenorFarm.CropAttr, 0);
                    uint planter = PellenorFarm.Planter(plot);
                    if (planter == 0 || planted < 1 || planted > VMNetPellenorStandCmd.Seeds.Length || vm.GlobalLink == null) return VMPrimitiveExitCode.RETURN_TRUE;
                    uint crop = VMNetPellenorStandCmd.Crops[planted - 1];
                    int star = Math.Max(0, Math.Min(3, plot.GetAttribute(PellenorFarm.StarAttr) - 1));
                    vm.GlobalLink.TokenRequest(vm, planter, crop, VMTokenRequestMode.ModifyAttribute, new List<int> { star, yield }, (ok, res) =>
                    {
                        if (!ok || planter != vm.MyUID || res == null || res.Count < 2) return;
                        var counts = new[] { -1, -1, -1, -1 };
                        counts[star] = res[1];
                        PellenorFarm.SetLocal(vm, crop, counts);
                    });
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
