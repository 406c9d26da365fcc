/*
 * Keeps a per-skill countdown in person data slots 101 to 106, one for each entry in Skills.
 * Trained fills the countdown, Tick lowers every slot by one each 60 scheduler ticks, and Keep
 * reports true for a drop made from the degrade object while that skill's countdown is above zero.
 * Tuning overrides a few tuning table reads in the job degrade and skill object files. Trained,
 * Tick and Tuning do nothing on TS1.
 */
using System;
using CYVEFEN.SimAntics;
using CYVEFEN.SimAntics.Engine;
using CYVEFEN.SimAntics.Model;

namespace CYVEFEN.SimAntics.Engine
{
    //after training, a skill's decay is held off for a while, unless the tuning is off
    public static class PellenorSkillRest
    {
        public static readonly int[] Skills = { 10, 11, 12, 15, 17, 18 };
        public const int First = 101; //per-skill rest slots
        public const int Count = 6;
        public const uint DegradeGUID = 0x534564D5;
        public const int UnitTicks = 60;
        /// <summary>
        /// A missing VM, tuning table or entry falls back to def.
        /// </summary>
        private static float T(VM vm, int i, float def) { float? v = vm == null ? (float?)null : vm.Tuning?.GetTuning("pellenor", 0, i); return v == null ? def : v.Value; }
        public static int Slot(int skillVar)
        {
            int i = Array.IndexOf(Skills, skillVar);
            // Skill variable 12 is third in Skills, so its slot is 103; an unknown skill gives -1.
            return i < 0 ? -1 : First + i;
        }
        private static VM FrameVM(VMStackFrame ctx) { return ctx == null ? null : (ctx.Thread?.Context?.VM ?? ctx.Caller?.Thread?.Context?.VM); }
        public static void Trained(VMAvatar av, int skillVar, VM vm)
        {
            if (vm == null || vm.TS1) { return; }
            int i = Slot(skillVar);
            if (i < 0 || !av.PellenorHasRest) { return; }
            // Tuning 31 (default 120) sets the length; on property category 6 with tuning 83 on,
            // tuning 81 (default 240) replaces it.
            float s = T(vm, 31, 120f);
            if (s > 0 && vm.TSOState != null && vm.TSOState.PropertyCategory == 6 && T(vm, 83, 1f) > 0) { s = T(vm, 81, 240f); }
            // Times 30 and capped at 30000: the default 120 stores 3600, which Tick counts down
            // over 3600*60 ticks.
            int u = (int)Math.Round(s * 30);
            if (u <= 0) { return; }
            av.SetPersonData((CYVEFEN.SimAntics.Model.VMPersonDataVariable)i, (short)Math.Min(30000, u));
        }
        public static bool Keep(VMStackFrame ctx, VMAvatar av, int skillVar, short value)
        {
            // Applies only when the caller's object has the degrade GUID, and only to a value
            // below the current skill.
            if (ctx?.Caller?.Object?.OBJ == null || ctx.Caller.Object.OBJ.GUID != DegradeGUID) { return false; }
            int i = Slot(skillVar);
            if (i < 0 || !av.PellenorHasRest) { return false; }
            if (value >= av.GetPersonData((CYVEFEN.SimAntics.Model.VMPersonDataVariable)skillVar)) { return false; }
            if (T(FrameVM(ctx), 31, 120f) <= 0) { return false; }
            return av.GetPersonData((CYVEFEN.SimAntics.Model.VMPersonDataVariable)i) > 0;
        }
        public static void Tick(VMAvatar av, VM vm)
        {
            if (vm == null || vm.TS1 || !av.PellenorHasRest) { return; }
            if (vm.Scheduler.CurrentTickID % 60 != 0) { return; }
            for (int i = 0; i < Count; i++)
            {
                var v = (VMPersonDataVariable)(First + i);
                short r = av.GetPersonData(v);
                if (r > 0) { av.SetPersonData(v, (short)(r - 1)); }
            }
        }
        /// <summary>
        /// Returns an override for a tuning constant lookup, or null to keep the file's own value.
        /// </summary>
        public static short? Tuning(VMStackFrame ctx, int mode, ushort tableID, ushort keyID)
        {
            VM vm = FrameVM(ctx);
            if (vm == null || vm.TS1) { return null; }
            if (mode == 0 && tableID == 4096)
            {
                string f = ctx.ScopeResource?.MainIff?.Filename;
                if (f == null || !f.Equals("jobdegrade.iff", StringComparison.OrdinalIgnoreCase)) { return null; } //jobdegrade only
                // Keys 0 and 6 come from tunings 32 and 33, capped at 32000; a non-positive tuning
                // keeps the file's value.
                if (keyID == 0) { float m = T(vm, 32, 2145); if (m > 0) { return (short)Math.Min(32000f, m); } }
                if (keyID == 6) { float n = T(vm, 33, 2000); if (n > 0) { return (short)Math.Min(32000f, n); } }
            }
            else if (mode == 1 && (tableID == 8192 || tableID == 8197 || tableID == 8198))
            {
                if (T(vm, 34, 1f) <= 0) { return null; }
                ushort rid = ctx.Routine?.ID ?? 0;
                string iff = ctx.ScopeResource?.SemiGlobal?.Iff?.Filename;
                if (iff == null || iff.IndexOf("skillobjects", StringComparison.OrdinalIgnoreCase) < 0) { return null; }
                // Inside skill object files, these routine and table pairs are forced to fixed
                // values while tuning 34 is on.
                if (rid == 8199 && tableID == 8192 && keyID == 0) { return 99; }
                if (rid == 8201 && tableID == 8197) { return 0; }
                if (rid == 8202 && tableID == 8198) { return 0; }
            }
            return null;
        }
    }
}
