using System;
using System.Linq;
using CYVEFEN.SimAntics.Entities;
using CYVEFEN.SimAntics.Model;
using CYVEFEN.Vitaboy;

namespace CYVEFEN.SimAntics.Engine
{
    /// <summary>
    /// Pellenor Professions: any of the nine professions, two per Sim, progress
    /// counted in customers. Three stars at 25 / 100 / 200 customers by default
    /// (tunable), usable only once a skill the profession draws on is maxed.
    ///
    /// Professions live in 119..195: slots 119 and 120 hold the two chosen
    /// professions, slot 121+(p-1) is profession p's customer count, 130 the
    /// day the per-day dedupe marks belong to, 131 the used-mark count, 132+
    /// the mark ring.
    /// </summary>
    public static class PellenorProfession
    {
        public const int First = 119;
        public const int Size = 196;
        public const int DataLen = Size - First;
        public const int Count = 9;
        public const int CustSlot = 121;   // nine customer counts: 121..129
        public const int DaySlot = 130;
        public const int UsedSlot = 131;
        public const int MarkSlot = 132;
        public const int MaxMarks = 64;

        /// <summary>Server hook: (professionalPid, profession, customerPid, day) to
        /// credit once the professional is loaded again.</summary>
        public static System.Action<uint, int, uint, int> OfflineCustomer;

        /// <summary>
        /// Reads tuning table "pellenor", row 0, index i. A missing entry falls back to def.
        /// </summary>
        private static float T(VM vm, int i, float def)
        {
            var v = vm?.Tuning?.GetTuning("pellenor", 0, i);
            return v.HasValue ? v.Value : def;
        }

        /// <summary>
        /// A negative tuned price is treated as free.
        /// </summary>
        public static int Price(VM vm) => Math.Max(0, (int)T(vm, 46, 25000f));
        public static int MaxSkill(VM vm) => (int)T(vm, 47, 2000f);

        /// <summary>
        /// Tuning indices 43..45 hold stars 1..3. With the defaults, 150 customers give 2 stars.
        /// </summary>
        public static int Threshold(VM vm, int star) =>
            (int)T(vm, 42 + star, star == 1 ? 25f : (star == 2 ? 100f : 200f));

        /// <summary>
        /// Index 0 is empty so a profession number indexes these arrays directly.
        /// </summary>
        public static readonly string[] Names = new string[]
        {
            "", "Chef", "Farmer", "Fisherman", "Crafter", "Artist", "Herbalist", "Bartender", "Performer", "Teacher"
        };
        public static readonly string[] Icons = new string[]
        {
            "", "chef-hat", "plant", "fish", "tools", "brush", "leaf", "glass-cocktail", "microphone-2", "book"
        };

        public static byte Get(VMAvatar a, int slot)
        {
            if (a == null || !a.PellenorHasProf || slot < 0 || slot > 1) return 0;
            return (byte)a.GetPersonData((VMPersonDataVariable)(First + slot));
        }

        /// <summary>
        /// prof 0 never counts as held, although an empty slot reads 0.
        /// </summary>
        public static bool Has(VMAvatar a, int prof) =>
            prof > 0 && (Get(a, 0) == prof || Get(a, 1) == prof);

        public static int Customers(VMAvatar a, int prof)
        {
            if (a == null || !a.PellenorHasProf || prof < 1 || prof > 9) return 0;
            // Profession p's count is at 121+(p-1); for example, p=3 reads slot 123.
            return a.GetPersonData((VMPersonDataVariable)(CustSlot + prof - 1));
        }

        public static int Stars(VM vm, VMAvatar a, int prof)
        {
            int c = Customers(a, prof);
            if (c >= Threshold(vm, 3)) return 3;
            if (c >= Threshold(vm, 2)) return 2;
            if (c >= Threshold(vm, 1)) return 1;
            return 0;
        }

        // The skill(s) a profession draws on: every skill for a Teacher,
        // one skill for the other eight.
        public static readonly string[] SkillNames = new string[]
        {
            "", "Cooking", "Body", "Body", "Mechanical", "Creativity", "Logic", "Logic", "Charisma", "any skill"
        };

        private static VMPersonDataVariable[] SkillVars(int prof)
        {
            switch (prof)
            {
                case 1: return new[] { VMPersonDataVariable.CookingSkill };
                case 2: case 3: return new[] { VMPersonDataVariable.BodySkill };
                case 4: return new[] { VMPersonDataVariable.MechanicalSkill };
                case 5: return new[] { VMPersonDataVariable.CreativitySkill };
                case 6: case 7: return new[] { VMPersonDataVariable.LogicSkill };
                case 8: return new[] { VMPersonDataVariable.CharismaSkill };
                case 9:
                    return new[] { VMPersonDataVariable.CookingSkill,
                        VMPersonDataVariable.CharismaSkill, VMPersonDataVariable.MechanicalSkill,
                        VMPersonDataVariable.CreativitySkill, VMPersonDataVariable.BodySkill,
                        VMPersonDataVariable.LogicSkill };
                default:
                    return new VMPersonDataVariable[0];
            }
        }

        /// <summary>True once any skill the profession draws on has reached the cap.</summary>
        public static bool SkillMaxed(VM vm, VMAvatar a, int prof)
        {
            if (a == null) return false;
            int cap = MaxSkill(vm);
            foreach (var v in SkillVars(prof))
                if (a.GetPersonData(v) >= cap) return true;
            return false;
        }

        /// <summary>Stars a sim has earned but may only wear once maxed.</summary>
        public static int UsableStars(VM vm, VMAvatar a, int prof) =>
            SkillMaxed(vm, a, prof) ? Stars(vm, a, prof) : 0;

        // A professional records up to MaxMarks (tunable) marks per day, and a
        // customer counts at most once a day for each profession.
        public static bool RecordCustomer(VM vm, VMAvatar pro, VMAvatar customer, int prof)
        {
            // A sim serving herself is not counted.
            if (customer == null || pro == customer) return false;
            return RecordCustomerPid(vm, pro, customer.PersistID, prof);
        }

        /// <summary>RecordCustomer for a customer who is not loaded; the mark
        /// is taken against today's dedupe marks.</summary>
        public static bool RecordCustomerPid(VM vm, VMAvatar pro, uint customerPid, int prof)
        {
            if (pro == null || customerPid == 0 || customerPid == pro.PersistID || !pro.PellenorHasProf || !Has(pro, prof)) return false;
            // A professional without a persistent id earns nothing.
            if (pro.PersistID == 0) return false;
            // Customers are not counted until the skill is maxed, so stars are only earned while
            // usable.
            if (!SkillMaxed(vm, pro, prof)) return false;
            var person = pro;
            short day = (short)PellenorTired.Day(vm);
            if (person.GetPersonData((VMPersonDataVariable)DaySlot) != day)
            {
                // A new day clears the used count and the marks.
                person.SetPersonData((VMPersonDataVariable)DaySlot, day);
                // Clears the used count and all 64 mark slots, 131..195, leaving the day and the
                // customer counts alone.
                for (int s = UsedSlot; s < Size; s++)
                    person.SetPersonData((VMPersonDataVariable)s, 0);
            }
            // The token folds customer and profession into 16 bits, so the same customer gets a
            // different mark per profession. Two customers can share a token, and the second then
            // counts as already seen that day.
            short tok = (short)(unchecked(customerPid * 2654435761u) + prof * 40503u >> 16);
            // 0 is kept out of the marks so a mark never equals a cleared slot.
            if (tok == 0) tok = 1;
            int used = person.GetPersonData((VMPersonDataVariable)UsedSlot);
            // The tuned daily cap is held to 1..MaxMarks, since only 64 mark slots exist.
            int cap = Math.Max(1, Math.Min(PellenorProfession.MaxMarks, (int)T(vm, 48, PellenorProfession.MaxMarks)));
            // Clamps a stored count that is out of range so the scan stays inside the mark ring.
            if (used < 0) used = 0;
            if (used > PellenorProfession.MaxMarks) used = PellenorProfession.MaxMarks;
            // The repeat check runs before the cap check. Either way the customer is not counted.
            for (int j = 0; j < used; j++)
                if (person.GetPersonData((VMPersonDataVariable)(MarkSlot + j)) == tok) return false;
            if (used >= cap) return false;
            person.SetPersonData((VMPersonDataVariable)(MarkSlot + used), tok);
            person.SetPersonData((VMPersonDataVariable)UsedSlot, (short)(used + 1));
            var cust = (VMPersonDataVariable)(CustSlot + prof - 1);
            // Counts stop at 30000 to stay inside a short.
            person.SetPersonData(cust, (short)Math.Min(30000, person.GetPersonData(cust) + 1));
            return true;
        }

        /// <summary>Credits an ingestion, whether or not the professional is
        /// loaded. An offline professional is handed to the OfflineCustomer
        /// hook on the server.</summary>
        public static void CreditCustomer(VM vm, uint proPid, VMAvatar customer, int prof)
        {
            if (vm == null || proPid == 0 || customer == null || customer.PersistID == 0 || customer.PersistID == proPid || prof < 1 || prof > 9) return;
            var pro = vm.GetAvatarByPersist(proPid);
            if (pro != null)
            {
                // RecordCustomer repeats all the checks. The result is not reported.
                RecordCustomer(vm, pro, customer, prof);
                return;
            }
            var cb = OfflineCustomer;
            if (vm.IsServer && cb != null)
            {
                // The credit carries today's day. Without a hook, or off the server, the credit is
                // dropped.
                try { cb(proPid, prof, customer.PersistID, PellenorTired.Day(vm)); }
                catch (Exception) { /* a handler fault must not break the caller */ }
            }
        }

        /// <summary>The offline-ingestion path: apply a deferred credit with
        /// its original day. A credit from an earlier day is counted without
        /// touching today's marks.</summary>
        public static bool ApplyCredit(VM vm, VMAvatar pro, int prof, uint customerPid, int day)
        {
            if (pro == null || !pro.PellenorHasProf || prof < 1 || prof > 9 || !Has(pro, prof) || !SkillMaxed(vm, pro, prof)) return false;
            if (customerPid == 0 || customerPid == pro.PersistID) return false;   // see RecordCustomerPid
            // A credit for today or later goes through the marks and the daily cap. A credit from
            // an earlier day bypasses both and is always counted.
            if (day >= PellenorTired.Day(vm)) return RecordCustomerPid(vm, pro, customerPid, prof);
            var cust = (VMPersonDataVariable)(CustSlot + prof - 1);
            pro.SetPersonData(cust, (short)Math.Min(30000, pro.GetPersonData(cust) + 1));
            return true;
        }

        public static void SetProfession(VMAvatar a, int slot, int prof, bool keep)
        {
            if (a == null || !a.PellenorHasProf || slot < 0 || slot > 1 || prof < 0 || prof > 9) return;
            int old = Get(a, slot);
            // Replacing a profession, including with 0, zeroes the old one's count unless keep is
            // set. Setting the same profession again keeps it.
            if (old != 0 && old != prof && !keep)
                a.SetPersonData((VMPersonDataVariable)(CustSlot + old - 1), 0);
            a.SetPersonData((VMPersonDataVariable)(First + slot), (short)prof);
        }

        public static short[] Read(VMAvatar a)
        {
            var r = new short[DataLen];
            // Copies all 77 shorts, 119..195, whether or not PellenorHasProf is set.
            for (int i = 0; i < r.Length; i++) r[i] = a.GetPersonData((VMPersonDataVariable)(First + i));
            return r;
        }

        public static void Write(VMAvatar a, short[] v)
        {
            if (v == null) return;
            // A longer array is cut at DataLen. A shorter one leaves the remaining slots
            // untouched.
            for (int i = 0; i < DataLen && i < v.Length; i++)
                a.SetPersonData((VMPersonDataVariable)(First + i), v[i]);
        }
    }
}
