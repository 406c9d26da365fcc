using System.IO;
using System.Linq;
using CYVEFEN.SimAntics.Engine;

namespace CYVEFEN.SimAntics.NetPlay.Model.Commands
{
    /// <summary>
    /// A player's pick from a pie menu: interaction number Interaction of the object ObjectID,
    /// queued on the sender's avatar under the queue's rules (VMThread.EnqueueAction); false when
    /// they refuse it. The server passes only an entry the pie menu offers that avatar on that
    /// object (VMPieMenu.Build).
    /// </summary>
    public class VMNetInteractionCmd : VMNetCommandBodyAbstract
    {
        public short ObjectID;
        public int Interaction;

        public override bool Execute(VM vm, VMAvatar caller)
        {
            var obj = vm.GetObjectById(ObjectID);
            if (caller == null || caller.Thread == null || obj == null || obj.Dead) return false;
            return caller.Thread.EnqueueAction(obj.GetAction(Interaction, caller, vm.Context, false));
        }

        public override bool Verify(VM vm, VMAvatar caller)
        {
            var obj = vm.GetObjectById(ObjectID);
            return caller != null && obj != null && !obj.Dead
                && VMPieMenu.Build(vm, obj, caller).Any(p => p.ID == Interaction && p.Callee == obj);
        }

        public override void SerializeInto(BinaryWriter writer)
        {
            base.SerializeInto(writer);
            writer.Write(ObjectID);
            writer.Write(Interaction);
        }

        public override void Deserialize(BinaryReader reader)
        {
            base.Deserialize(reader);
            ObjectID = reader.ReadInt16();
            Interaction = reader.ReadInt32();
        }
    }
}
