using System;
using System.Linq;
using CYVEFEN.SimAntics.Entities;
using CYVEFEN.SimAntics.Model;

namespace CYVEFEN.SimAntics.Engine
{
    /// <summary>
    /// The Boost system: a sim's seven needs can each be boosted, which slows
    /// or halts their decay for a while.
    ///
    /// State is 28 persistent shorts (196..223), four per need:
    ///   slot 0  OFF, or the mode the boost runs in.
    ///   slot 1  bits 1..9 the kinds she has been fed, bits 10..13 the best
    ///           quality tier received, bit 15 the pause flag of a timer boost.
    ///   slot 2  fed mode: the length in minutes.
    ///   slot 3  fed mode: the minute she was last fed (low 16 bits).
    ///           Timer mode: slot 2 and slot 3 together are the expiry in
    ///           epoch minutes.
    ///
    /// Three modes:
    ///
    ///  Fed (1). The length grows as she is fed: a second different kind
    ///  multiplies it, a kind matching the lot's category lengthens it. A fed
    ///  boost not fed again within the tuned window is cleared; once the need
    ///  reaches 100 it turns into a timer.
    ///
    ///  Infinite (2). The need does not decay; it is turned into a timer on the
    ///  next tick and when saved.
    ///
    ///  Timer (3). The need decays at a reduced pace until the expiry.
    /// </summary>
    public static class PellenorBoost
    {
        public const int First = 196;
        public const int Size = 224;
        public const int DataLen = Needs * PerNeed;
        public const int Needs = 7;
        public const int PerNeed = 4;
        public const int AgainBit = 15;
        public const int MaxKind = 9;
        public const int KindsMask = 0x3FE; // bits 1..9
        public const int StarShift = 10;
        public const int StarMask = 0x3C00; // bits 10..13, the best quality received
        public const int NeedFun = 5;
        public const int NeedSocial = 6;
        // The needs the night-out boosts feed: a drink at the bar is social, dancing is fun.
        public const int ModeDrinkNorm = NeedSocial;
        public const int ModeDanceNorm = NeedFun;

        public const int ModeNone = 0;
        public const int ModeFed = 1;
        public const int ModeInf = 2;
        public const int ModeTimer = 3;

        public const int Drink = 1;
        public const int Dance = 2;
        public const int Meal = 3;
        public const int SpaTreat = 4;
        public const int Tonic = 5;
        public const int Art = 6;
        public static readonly string[] Names = new string[] { "", "Drink", "Dance", "Meal", "Spa", "Tonic", "Art" };
        /// <summary>The lot category each kind matches, or 0.</summary>
        public static readonly byte[] Category = new byte[] { 0, 9, 9, 8, 4, 4, 3 };
        public static readonly string[] NeedNames = new string[] { "Hunger", "Comfort", "Hygiene", "Bladder", "Energy", "Fun", "Social" };

        private static float T(VM vm, int i, float def)
        {
            var v = vm?.Tuning?.GetTuning("pellenor", 0, i);
            return v.HasValue ? v.Value : def;
        }

        // Tuning switch for the whole boost system.
        public static bool Enabled(VM vm) => T(vm, 53, 1f) > 0f;

        // Minutes since the Unix epoch in UTC.
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        /// <summary>
        /// The cast truncates to whole minutes.
        /// </summary>
        public static int NowMinutes(VM vm) => (int)((vm.Context.Clock.UTCNow - Epoch).TotalMinutes);

        /// <summary>
        /// For example, need 5, field 2 is 196+20+2 = 218.
        /// </summary>
        private static int Slot(int need, int field) => First + need * PerNeed + field;

        private static int Get(VMAvatar a, int need, int field) =>
            a.GetPersonData((VMPersonDataVariable)Slot(need, field));

        private static void Set(VMAvatar a, int need, int field, int v) =>
            a.SetPersonData((VMPersonDataVariable)Slot(need, field), (short)v);

        public static int Mode(VMAvatar a, int need)
        {
            if (a == null || !a.PellenorHasBoost || need < 0 || need >= Needs) return ModeNone;
            return Get(a, need, 0);
        }

        public static int Kinds(VMAvatar a, int need)
        {
            if (a == null || !a.PellenorHasBoost || need < 0 || need >= Needs) return 0;
            return Get(a, need, 1) & KindsMask;
        }

        public static int Stars(VMAvatar a, int need)
        {
            if (a == null || !a.PellenorHasBoost || need < 0 || need >= Needs) return 0;
            return (Get(a, need, 1) & StarMask) >> StarShift;
        }

        /// <summary>A timer boost's expiry in epoch minutes.</summary>
        public static int Expiry(VMAvatar a, int need)
        {
            if (a == null || !a.PellenorHasBoost || need < 0 || need >= Needs) return 0;
            int lo = Get(a, need, 2), hi = Get(a, need, 3);
            // Masking undoes the sign extension of each short. For example, 28000000 is stored as
            // lo 0x3F00 and hi 0x1AB.
            return (lo & 0xFFFF) | ((hi & 0xFFFF) << 16);
        }

        private static void SetExpiry(VMAvatar a, int need, int minutes)
        {
            Set(a, need, 2, minutes & 0xFFFF);
            Set(a, need, 3, (minutes >> 16) & 0xFFFF);
        }

        private static void Clear(VMAvatar a, int need)
        {
            for (int i = 0; i < PerNeed; i++) Set(a, need, i, 0);
        }

        private static int BitCount(int m)
        {
            int n = 0;
            for (; m != 0; m >>= 1) n += m & 1;
            return n;
        }

        /// <summary>A boost's length in minutes from its kinds and quality tier.
        /// baseMinutes &gt; 0 replaces the tuned base length.</summary>
        public static int Length(VM vm, int kinds, int stars, int baseMinutes)
        {
            // With the defaults, base 60 at tier 2 gives 60*150/100 = 90, and two kinds give 135.
            // The result is held to 1..60000.
            double len = baseMinutes > 0 ? baseMinutes : T(vm, 51, 60f);
            len = len * (100 + stars * T(vm, 62, 25f)) / 100;
            if (BitCount(kinds & KindsMask) >= 2) len = len * T(vm, 63, 150f) / 100;
            return Math.Max(1, Math.Min(60000, (int)Math.Round(len)));
        }

        // The fed boost's length, kept in slot 2.
        private static int GetLen(VMAvatar a, int need) => Get(a, need, 2) & 0xFFFF;

        /// <summary>Sets the fed boost's length and clears slot 3.</summary>
        private static void SetLen(VMAvatar a, int need, int len)
        {
            Set(a, need, 2, Math.Max(0, Math.Min(60000, len)));
            Set(a, need, 3, 0);
        }

        /// <summary>True when one of the kinds matches the lot's category.</summary>
        private static bool Matches(VM vm, int kinds)
        {
            int pc = vm.TSOState.PropertyCategory;
            for (int k = 1; k < Category.Length && k <= MaxKind; k++)
                if ((kinds & (1 << k)) != 0 && Category[k] == pc) return true;
            return false;
        }

        /// <summary>She has been given something for a need. kind is a number in
        /// 1..6 (see Names), stars the quality tier.</summary>
        public static void Feed(VM vm, VMAvatar a, int need, int kind, int stars = 0, int baseMinutes = 0)
        {
            if (vm == null || a == null || !a.PellenorHasBoost || !Enabled(vm)) return;
            if (need < 0 || need >= Needs || kind < 1 || kind >= Category.Length || kind > MaxKind) return;
            stars = Math.Max(0, Math.Min(AgainBit, stars));

            int mode = Get(a, need, 0);
            // Masked to drop the sign extension, so bit 15 stays a positive bit.
            int kinds = Get(a, need, 1) & 0xFFFF;
            // A new boost starts fed with length 0, so this feed's length sets it.
            if (mode == ModeNone) { kinds = 0; mode = ModeFed; Set(a, need, 0, ModeFed); SetLen(a, need, 0); }

            // A second DIFFERENT kind multiplies the boost length. Evaluated
            // before this kind's bit is set.
            bool doubled = BitCount(kinds & KindsMask) == 1 && (kinds & (1 << kind)) == 0;
            kinds |= 1 << kind;

            // The best quality received is kept.
            if (stars > ((kinds & StarMask) >> StarShift)) kinds = (kinds & ~StarMask) | (stars << StarShift);
            int len = Length(vm, kinds, stars, baseMinutes);
            // A kind matching the lot's category lengthens the boost.
            if (Matches(vm, 1 << kind)) len = Math.Min(60000, (int)Math.Round(len * T(vm, 66, 150f) / 100));

            // An infinite boost being fed becomes a timer first, then takes the timer path below.
            if (mode == ModeInf)
            {
                ToTimer(vm, a, need);
                mode = ModeTimer;
            }

            // A fed boost never shrinks here. The stored length is multiplied on doubling, and
            // then the larger of it and this feed's length is kept.
            if (mode == ModeFed)
            {
                Set(a, need, 1, kinds);
                int cur = GetLen(a, need);
                if (doubled) cur = (int)Math.Round(cur * T(vm, 63, 150f) / 100);
                SetLen(a, need, Math.Max(cur, len));
                // Must follow SetLen, which zeroes slot 3. Only the low 16 bits of the minute are
                // stored.
                Set(a, need, 3, NowMinutes(vm) & 0xFFFF);
                return;
            }
            Set(a, need, 1, kinds);
            // A full need re-times the boost through Gold with at least this feed's length.
            if (a.GetMotiveData(Motive(need)) >= 100)
            {
                Gold(vm, a, need, len);
                return;
            }
            // Expiry only moves later. A feed shorter than what is left does not shorten the
            // timer.
            SetExpiry(a, need, Math.Max(Expiry(a, need), NowMinutes(vm) + len));
            // Bit 15 marks the boost for Tick. Once the need reaches 100, Gold re-times it and
            // clears the bit.
            Set(a, need, 1, kinds | 0x8000);   // the pause window opens
        }

        /// <summary>Scales a boost by pct percent: a fed boost's length, or what
        /// is left of a timer boost.</summary>
        public static void Extend(VM vm, VMAvatar a, int need, int pct)
        {
            if (vm == null || a == null || !a.PellenorHasBoost || need < 0 || need >= Needs) return;
            int mode = Get(a, need, 0);
            if (mode == ModeFed)
            {
                // SetLen zeroes slot 3, so the last-fed minute is saved and restored.
                int t = Get(a, need, 3);   // keep the minute she was last fed
                // For example, pct 50 halves the length. pct 0 leaves 0, which a later Gold or
                // ToTimer rebuilds.
                SetLen(a, need, (int)Math.Round(GetLen(a, need) * pct / 100.0));
                Set(a, need, 3, t);
                return;
            }
            if (mode == ModeTimer)
            {
                int nowMin = NowMinutes(vm);
                // For example, 40 minutes left at pct 150 gives 60. Infinite and empty boosts are
                // untouched.
                int left = Math.Max(0, Expiry(a, need) - nowMin);
                SetExpiry(a, need, nowMin + (int)Math.Round(left * pct / 100.0));
            }
        }

        /// <summary>The seven needs in motive order.</summary>
        public static VMMotive Motive(int need) => VMAvatarMotiveDecay.DecrementMotives[need];

        /// <summary>Turns infinite boosts into timers, clears fed boosts not fed
        /// within the tuned window and expired timers, and turns a boost whose
        /// need has reached 100 into a timer.</summary>
        public static void Tick(VM vm, VMAvatar a)
        {
            // Runs even when Enabled is off.
            if (vm == null || a == null || !a.PellenorHasBoost) return;
            // The clock is read at most once per tick, and only if a boost needs it.
            int nowMin = -1;
            for (int need = 0; need < Needs; need++)
            {
                int mode = Get(a, need, 0);
                if (mode == ModeInf)
                {
                    ToTimer(vm, a, need);
                    mode = ModeTimer;
                }
                if (mode == ModeFed)
                {
                    if (nowMin < 0) nowMin = NowMinutes(vm);
                    // Elapsed time is taken mod 65536 to match the 16-bit stamp. For example, a
                    // stamp of 65530 and now ending in 10 give 16 minutes. The window is tuning 65
                    // (default 120), at least 1.
                    if (((nowMin - Get(a, need, 3)) & 0xFFFF) > Math.Max(1, (int)T(vm, 65, 120f))) Clear(a, need);
                    else if (a.GetMotiveData(Motive(need)) >= 100) Gold(vm, a, need, 0);
                }
                else if (mode == ModeTimer)
                {
                    if (nowMin < 0) nowMin = NowMinutes(vm);
                    // Reaching the expiry minute clears the timer.
                    if (nowMin >= Expiry(a, need)) Clear(a, need);
                    else if ((Get(a, need, 1) & 0x8000) != 0 && a.GetMotiveData(Motive(need)) >= 100) Gold(vm, a, need, 0);
                }
            }
        }

        /// <summary>Turns a need's boost into a timer boost running at least len
        /// minutes, or what it had left; the pause flag is cleared.</summary>
        public static void Gold(VM vm, VMAvatar a, int need, int len)
        {
            int mode = Get(a, need, 0);
            // 0x3FFE keeps the kind and tier bits and drops bit 15, the pause flag.
            int kinds = Get(a, need, 1) & 0x3FFE, nowMin = NowMinutes(vm);
            // What is left is the remaining time for a timer, or the stored length for fed and
            // infinite boosts.
            int left = mode == ModeTimer ? Math.Max(0, Expiry(a, need) - nowMin)
                : (mode == ModeFed || mode == ModeInf ? GetLen(a, need) : 0);
            int minutes = Math.Max(len, left);
            // With nothing left and no len, the length is rebuilt from kinds and tier.
            if (minutes <= 0) minutes = Length(vm, kinds, (kinds & StarMask) >> StarShift, 0);
            Set(a, need, 0, ModeTimer);
            Set(a, need, 1, kinds);
            SetExpiry(a, need, nowMin + minutes);
        }

        private static void ToTimer(VM vm, VMAvatar a, int need)
        {
            int kinds = Get(a, need, 1) & 0x3FFE;
            int len = GetLen(a, need);
            // A length of 0, as from an unfed infinite boost, falls back to the computed length.
            if (len <= 0) len = Length(vm, kinds, (kinds & StarMask) >> StarShift, 0);
            Set(a, need, 0, ModeTimer);
            Set(a, need, 1, kinds);
            SetExpiry(a, need, NowMinutes(vm) + len);
        }

        /// <summary>True while the motive is held by an infinite or running timer boost.</summary>
        public static bool Protects(VM vm, VMAvatar a, VMMotive m)
        {
            if (vm == null || a == null || !a.PellenorHasBoost || !Enabled(vm)) return false;
            for (int need = 0; need < Needs; need++)
            {
                // Only the first need mapped to m decides. Fed boosts never protect.
                if (Motive(need) == m)
                {
                    int mode = Get(a, need, 0);
                    return mode == ModeInf || (mode == ModeTimer && NowMinutes(vm) < Expiry(a, need));
                }
            }
            return false;
        }

        /// <summary>The percentage of normal decay a need suffers.</summary>
        public static int DecayFactorPct(VM vm, VMAvatar a, int need)
        {
            // a is not null-checked here.
            if (!a.PellenorHasBoost || need < 0 || need >= Needs || !Enabled(vm)) return 100;
            int mode = Get(a, need, 0);
            if (mode == ModeInf) return 0;
            if (mode == ModeTimer && NowMinutes(vm) < Expiry(a, need))
                return Math.Max(0, Math.Min(100, 100 - (int)T(vm, 50, 75f)));
            return 100;
        }

        public static int SecondsLeft(VM vm, VMAvatar a, int need)
        {
            if (vm == null || Mode(a, need) != ModeTimer) return 0;
            double s = (Epoch.AddMinutes(Expiry(a, need)) - vm.Context.Clock.UTCNow).TotalSeconds;
            return s > 0 ? (int)Math.Ceiling(s) : 0;
        }

        public static string LeftText(VM vm, VMAvatar a, int need)
        {
            int s = SecondsLeft(vm, a, need);
            if (s <= 0) return "";
            if (s < 60) return s.ToString() + "s";
            // Rounds up. For example, 61 seconds shows as "2m".
            return ((s + 59) / 60).ToString() + "m";
        }

        public static int MinutesLeft(VM vm, VMAvatar a, int need)
        {
            if (vm == null || Mode(a, need) != ModeTimer) return 0;
            double m = (Epoch.AddMinutes(Expiry(a, need)) - vm.Context.Clock.UTCNow).TotalMinutes;
            // Reports at least 1 while any time remains.
            return m > 0 ? Math.Max(1, (int)Math.Ceiling(m)) : 0;
        }

        public static short[] Read(VMAvatar a)
        {
            var r = new short[DataLen];
            // Without PellenorHasBoost, reads give zeros and writes are ignored.
            if (!a.PellenorHasBoost) return r;
            for (int i = 0; i < r.Length; i++) r[i] = a.GetPersonData((VMPersonDataVariable)(First + i));
            return r;
        }

        public static void Write(VMAvatar a, short[] v)
        {
            if (v == null || !a.PellenorHasBoost) return;
            for (int i = 0; i < DataLen && i < v.Length; i++)
                a.SetPersonData((VMPersonDataVariable)(First + i), v[i]);
        }

        /// <summary>A copy of the boost data for saving, with infinite boosts
        /// turned into timers.</summary>
        public static short[] ForSave(VM vm, short[] data)
        {
            var r = new short[DataLen];
            // A null or short input is padded with zeros. A null vm returns the copy with infinite
            // boosts kept.
            if (data != null) Array.Copy(data, r, Math.Min(DataLen, data.Length));
            if (vm == null) return r;
            for (int need = 0; need < Needs; need++)
            {
                int i = need * PerNeed;
                // Same conversion as ToTimer, applied to the copy only and not the avatar.
                if (r[i] == ModeInf)
                {
                    int kinds = r[i + 1] & 0x3FFE;
                    int len = r[i + 2] & 0xFFFF;
                    if (len <= 0) len = Length(vm, kinds, (kinds & StarMask) >> StarShift, 0);
                    int exp = NowMinutes(vm) + len;
                    r[i] = ModeTimer;
                    r[i + 1] = (short)kinds;
                    r[i + 2] = (short)(exp & 0xFFFF);
                    r[i + 3] = (short)((exp >> 16) & 0xFFFF);
                }
            }
            return r;
        }
    }
}
