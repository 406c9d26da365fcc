using System.IO;
using System.Linq;
using CYVEFEN.SimAntics.Engine;
using CYVEFEN.SimAntics.Model.TSOPlatform;

namespace CYVEFEN.SimAntics.NetPlay.Model.Commands
{
    /// <summary>
    /// An admin hires a worker for a post (its look and 1-based name index) or, with Clear,
    /// lets the worker go. The staff tick then spawns or dismisses the sim.
    /// </summary>
    public class VMNetPellenorCashierCmd : VMNetCommandBodyAbstract
    {
        public short Laptop;
        public short LookA, LookB;
        public short NameIdx;
        public bool Clear;

        public override bool Execute(VM vm, VMAvatar caller)
        {
            var post = vm.GetObjectById(Laptop);
            if (post == null || !PellenorStaff.IsPost(post)) return false;
            PellenorStaff.WriteLook(post, Clear ? (short)0 : LookA, Clear ? (short)0 : LookB);
            post.SetAttribute(PellenorStaff.NameSlot, Clear ? (short)0 : NameIdx);
            // The post's worker leaves; the staff tick brings in one with the new look.
            foreach (var e in vm.Entities.ToList())
                if (PellenorStaff.IsStaff(e) && ((VMAvatar)e).PellenorStaffOf == post.ObjectID) e.Delete(true, vm.Context);
            return true;
        }

        /// <summary>Admins of a community lot only, on a post, with a whole look to hire.</summary>
        public override bool Verify(VM vm, VMAvatar caller)
        {
            if (caller == null || vm.TS1 || vm.TSOState == null || !vm.TSOState.CommunityLot) return false;
            if (caller.AvatarState.Permissions < VMTSOAvatarPermissions.Admin) return false;
            var post = vm.GetObjectById(Laptop);
            if (post == null || !PellenorStaff.IsPost(post)) return false;
            return Clear || ((LookA & PellenorStaff.Set) != 0 && NameIdx >= 1);
        }

        public override void SerializeInto(BinaryWriter writer)
        {
            base.SerializeInto(writer);
            writer.Write(Laptop);
            writer.Write(LookA);
            writer.Write(LookB);
            writer.Write(NameIdx);
            writer.Write(Clear);
        }

        public override void Deserialize(BinaryReader reader)
        {
            base.Deserialize(reader);
            Laptop = reader.ReadInt16();
            LookA = reader.ReadInt16();
            LookB = reader.ReadInt16();
            NameIdx = reader.ReadInt16();
            Clear = reader.ReadBoolean();
        }
    }
}
