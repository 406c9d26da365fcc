/*
 * Adds the teacher profession on academy lots. When a player student gains skill, an eligible
 * teacher in the same room raises the gain by a tuned percentage and is paid once per 100 counted
 * points. Remainders persist in person data slots 233 (student) and 234 (teacher), so fractions
 * build up across calls. Gain handles the gates and picks a teacher, and GainWith does the
 * arithmetic. Whenever a condition fails, the delta is returned unchanged.
 */
using System;
using CYVEFEN.Content;
using CYVEFEN.SimAntics.Engine.TSOTransaction;
using CYVEFEN.SimAntics.Model;
using CYVEFEN.SimAntics.Model.TSOPlatform;

namespace CYVEFEN.SimAntics.Engine
{
    public static class PellenorTeacher
    {
        public const int TeacherProf = 9;
        public const int Carry = 233;
        public const int Pending = 234;
        public const int AcademyCategory = 6;

        private static float T(CYVEFEN.SimAntics.VM vm, int i, float def)
        {
            var v = vm?.Tuning?.GetTuning("pellenor", 0, i);
            return v.HasValue ? v.Value : def;
        }

        public static bool On(CYVEFEN.SimAntics.VM vm) { return vm != null && !vm.TS1 && vm.TSOState != null && T(vm, 83, 1) > 0; }
        private static bool Player(VMAvatar a) { return a != null && !a.IsPet && a.PersistID != 0 && !PellenorStaff.IsStaff(a); }
        private static int Get(VMAvatar a, int slot) { return a.GetPersonData((VMPersonDataVariable)slot); }
        private static void Set(VMAvatar a, int slot, int v) { a.SetPersonData((VMPersonDataVariable)slot, (short)v); }

        /// <summary>
        /// Eligible teachers are players with the profession, at least MaxSkill in the skill and in
        /// the student's room; the lowest ObjectID wins, so the choice is the same every call.
        /// </summary>
        public static VMAvatar Teacher(CYVEFEN.SimAntics.VM vm, VMAvatar student, int skillVar)
        {
            VMAvatar best = null;
            ushort room = vm.Context.GetObjectRoom(student);
            foreach (VMEntity e in vm.Context.ObjectQueries.Avatars)
            {
                VMAvatar a = e as VMAvatar;
                if (a == null || ReferenceEquals(a, student) || !Player(a) || !a.PellenorHasProf) continue;
                if (!PellenorProfession.Has(a, TeacherProf)) continue;
                if (a.GetPersonData((VMPersonDataVariable)skillVar) < PellenorProfession.MaxSkill(vm)) continue;
                if (vm.Context.GetObjectRoom(a) != room) continue;
                if (best == null || a.ObjectID < best.ObjectID) best = a;
            }
            return best;
        }

        public static int Gain(CYVEFEN.SimAntics.VM vm, VMAvatar student, int skillVar, int delta)
        {
            try
            {
                if (!On(vm) || delta <= 0 || vm.TSOState.PropertyCategory != AcademyCategory) return delta;
                if (!Player(student) || !student.PellenorHasVisit2) return delta;
                VMAvatar teacher = Teacher(vm, student, skillVar);
                if (teacher == null) return delta;
                return GainWith(vm, student, teacher, skillVar, delta);
            }
            catch (Exception) { return delta; }
        }

        public static int GainWith(CYVEFEN.SimAntics.VM vm, VMAvatar student, VMAvatar teacher, int skillVar, int delta)
        {
            if (teacher == null || !teacher.PellenorHasVisit2 || !student.PellenorHasVisit2 || delta <= 0) return delta;
            // Carry holds hundredths of a point. Example at 50%: delta 3 gives acc 150 plus carry,
            // so bonus 1, carry 50 and counted 4. A later delta of 1 then makes 100, giving bonus
            // 1 and carry 0.
            int acc = Get(student, Carry) + delta * (int)T(vm, 79, 50f);
            int bonus = acc / 100;
            Set(student, Carry, acc % 100);
            int counted = delta + bonus;

            // Pending builds up counted points, and every full 100 triggers one payment of tuning
            // 80 (default 10).
            int left = Get(teacher, Pending) + counted;
            int pay = Math.Max(0, (int)T(vm, 80, 10f));
            while (left >= 100)
            {
                left -= 100;
                if (pay > 0)
                {
                    if (vm.GlobalLink != null)
                    {
                        uint pid = teacher.PersistID;
                        // The transaction is asynchronous and a failure is only logged; the money
                        // headline is shown whether or not the link exists or the payment
                        // succeeds.
                        vm.GlobalLink.PerformTransaction(vm, false, uint.MaxValue, pid, pay,
                            delegate(bool success, int transferAmount, uint uid1, uint budget1, uint uid2, uint budget2)
                            {
                                if (!success) Console.WriteLine($"Pellenor teacher: could not pay $" + pay + " to teacher " + pid);
                            });
                    }
                    teacher.ShowMoneyHeadline(pay);
                }
            }
            // The leftover is stored capped at 30000.
            Set(teacher, Pending, Math.Min(30000, left));
            // The customer is recorded on every call, even one that pays nothing.
            PellenorProfession.RecordCustomer(vm, teacher, student, TeacherProf);
            return counted;
        }
    }
}
