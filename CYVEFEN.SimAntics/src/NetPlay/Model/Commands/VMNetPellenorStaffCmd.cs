using System;
using System.IO;
using CYVEFEN.SimAntics.Engine;

namespace CYVEFEN.SimAntics.NetPlay.Model.Commands
{
    /// <summary>
    /// The server's orders for hired staff, run on every VM: 0 spawn at a post, 1 sit (work) on
    /// a seat, 2 stand at the post, 3 dismiss, 4 open the laptop, 5 do a job, 6 walk to a tile,
    /// 7 do a job in place, 8 cook (get ready, then do the job).
    /// </summary>
    public class VMNetPellenorStaffCmd : VMNetCommandBodyAbstract
    {
        public byte Kind;
        /// <summary>The post (kinds 0, 4) or the staff sim.</summary>
        public short Target;
        /// <summary>The object worked on, or the tile x for a walk.</summary>
        public short Other;
        /// <summary>The interaction (TTA index), or the tile y for a walk.</summary>
        public short Interaction;
        public sbyte Level;

        public override bool Execute(VM vm, VMAvatar caller)
        {
            var target = vm.GetObjectById(Target);
            if (target == null || target.Dead) return false;
            if (Kind == 0) return PellenorStaff.Spawn(vm, target) != null;
            if (Kind == 4) { PellenorStaff.Open(target); return true; }
            var sim = target as VMAvatar;
            if (sim == null || !PellenorStaff.IsStaff(sim)) return false;
            var other = vm.GetObjectById(Other);
            switch (Kind)
            {
                case 1: return other != null && PellenorStaff.Work(vm, sim, other, Interaction);
                case 2: return PellenorStaff.Stand(vm, sim, vm.GetObjectById(sim.PellenorStaffOf));
                case 3: sim.Delete(true, vm.Context); return true;
                case 5:
                    if (other == null) return false;
                    PellenorMaid.GetUp(sim);
                    return PellenorMaid.Do(vm, sim, other, Interaction);
                case 6: PellenorMaid.Walk(vm, sim, Other, Interaction, Level); return true;
                case 7: return other != null && PellenorMaid.Do(vm, sim, other, Interaction, true);
                case 8:
                    if (other == null) return false;
                    PellenorChef.Ready(sim, other);
                    PellenorMaid.GetUp(sim);
                    return PellenorMaid.Do(vm, sim, other, Interaction);
            }
            return false;
        }

        /// <summary>Only the server's own staff tick gives these orders.</summary>
        public override bool Verify(VM vm, VMAvatar caller)
        {
            return ActorUID == 0 && caller == null && Kind <= 8;
        }

        public override void SerializeInto(BinaryWriter writer)
        {
            base.SerializeInto(writer);
            writer.Write(Kind);
            writer.Write(Target);
            writer.Write(Other);
            writer.Write(Interaction);
            writer.Write(Level);
        }

        public override void Deserialize(BinaryReader reader)
        {
            base.Deserialize(reader);
            Kind = reader.ReadByte();
            Target = reader.ReadInt16();
            Other = reader.ReadInt16();
            Interaction = reader.ReadInt16();
            Level = reader.ReadSByte();
        }
    }
}
