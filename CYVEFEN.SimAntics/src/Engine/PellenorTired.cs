/*
 * Shrinks repeated payouts of expense kinds 41 to 50 using a per-day tally in person data: slot
 * 108 holds the day number and slots 109 to 118 one count per kind. Apply resets the tally when
 * the day changes, and Read and Write copy all eleven slots out and back.
 */
using System;
using CYVEFEN.SimAntics;
using CYVEFEN.SimAntics.Model;
using CYVEFEN.SimAntics.Primitives;

namespace CYVEFEN.SimAntics.Engine
{
    //repeated payouts of the same kind shrink, the tally resets daily
    public static class PellenorTired
    {
        public const int Slot = 108;
        public const int Count = 10;
        public const int Size = Slot + Count + 1; //108 is the day, 109..118 the tally
        public const int FirstKind = 41; //the expense kind doubles as the index
        private static float T(VM vm, int i, float def) { float? v = vm == null ? (float?)null : vm.Tuning?.GetTuning("pellenor", 0, i); return v == null ? def : v.Value; }
        public static int Day(VM vm)
        { return (int)Math.Floor((vm.Context.Clock.UTCNow.AddHours(-T(vm, 42, 4)) - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalDays); }
        public static int Apply(VM vm, VMAvatar who, VMTransferFundsExpenseType kind, int amount)
        {
            if (who == null || amount <= 0 || !who.PellenorHasTired) { return amount; }
            float loss = T(vm, 40, 5);
            if (loss <= 0) { return amount; }
            int i = (int)kind - FirstKind;
            if (i < 0 || i >= Count) { return amount; }
            float floor = T(vm, FirstKind, 50);
            short day = (short)Day(vm);
            if (who.GetPersonData((VMPersonDataVariable)Slot) != day) { who.SetPersonData((VMPersonDataVariable)Slot, day); for (int k = 0; k < Count; k++) { who.SetPersonData((VMPersonDataVariable)(Slot + 1 + k), 0); } }
            var v = (VMPersonDataVariable)(Slot + 1 + i);
            int c = who.GetPersonData(v);
            // Each earlier payout that day removes loss percent, down to floor percent: with 5 and
            // 50, the fourth payout (c=3) pays 85 of 100, and from c=10 on it pays 50.
            float mult = Math.Max(floor / 100f, 1f - loss / 100f * c);
            // The count is capped at 1000 so it stays within short range.
            who.SetPersonData(v, (short)Math.Min(c + 1, 1000));
            // A payout never rounds down below 1.
            return Math.Max(1, (int)Math.Round(amount * mult));
        }
        public static short[] Read(VMAvatar a)
        {
            var t = new short[Count + 1];
            for (int i = 0; i < t.Length; i++) { t[i] = a.GetPersonData((VMPersonDataVariable)(Slot + i)); }
            return t;
        }
        public static void Write(VMAvatar a, short[] v)
        {
            if (v == null) { return; }
            for (int i = 0; i < Count + 1 && i < v.Length; i++) { a.SetPersonData((VMPersonDataVariable)(Slot + i), v[i]); }
        }
    }
}
