/*
 * A network command that links a stove to a serving surface through PellenorChef.SetSurface.
 * Verify admits it only from admins on TSO community lots with a HasLook stove and an in-world
 * surface, and Execute checks the object kinds again before linking.
 */
using CYVEFEN.SimAntics.Engine;
using CYVEFEN.SimAntics.Model.TSOPlatform;
using CYVEFEN.SimAntics.NetPlay.Model;
using CYVEFEN.SimAntics.NetPlay.Model.Commands;
using System;
using System.IO;

namespace CYVEFEN.SimAntics.Engine
{
    public class VMNetPellenorChefTableCmd : VMNetCommandBodyAbstract
    {
        /// <summary>
        /// Object IDs of the stove and surface, written and read after the base fields in the order
        /// Stove then Surface; both ends must keep that order.
        /// </summary>
        public short Stove = 0;

        public short Surface = 0;

        public override bool Execute(VM vm, VMAvatar caller)
        {
            try
            {
                var s = vm.GetObjectById(Stove);
                var t = vm.GetObjectById(Surface);
                if (!PellenorChef.IsStove(s) || !PellenorChef.IsSurface(t)) return false;
                PellenorChef.SetSurface(s, t);
            }
            catch (Exception) { }
            // Returns false only when the IDs no longer resolve to a stove and a surface; an
            // exception inside the block is swallowed and still returns true.
            return true;
        }

        public override bool Verify(VM vm, VMAvatar caller)
        {
            // Only lot admins on community lots may send this, and the stove must pass
            // PellenorStaff.HasLook.
            if (caller == null || vm.TS1 || vm.TSOState == null || !vm.TSOState.CommunityLot) return false;
            // Avatars with permissions below Admin are refused.
            if (caller.AvatarState.Permissions < VMTSOAvatarPermissions.Admin) return false;
            var s = vm.GetObjectById(Stove);
            var t = vm.GetObjectById(Surface);
            return PellenorChef.IsStove(s) && PellenorStaff.HasLook(s)
                && PellenorChef.IsSurface(t) && t.Position != CYVEFEN.LotView.Model.LotTilePos.OUT_OF_WORLD;
        }

        public override void SerializeInto(BinaryWriter writer)
        {
            base.SerializeInto(writer);
            writer.Write(Stove);
            writer.Write(Surface);
        }

        public override void Deserialize(BinaryReader reader)
        {
            base.Deserialize(reader);
            Stove = reader.ReadInt16();
            Surface = reader.ReadInt16();
        }
    }
}
