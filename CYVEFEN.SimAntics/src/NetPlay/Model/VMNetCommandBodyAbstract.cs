using System;
using System.IO;

namespace CYVEFEN.SimAntics.NetPlay.Model
{
    /// <summary>
    /// The body of a net command. The server calls Verify with the sending avatar; every VM then
    /// calls Execute. A command may override either Execute form: the two-argument one runs the
    /// one-argument one unless overridden.
    /// </summary>
    public abstract class VMNetCommandBodyAbstract
    {
        /// <summary>Raised by the driver just before a command executes, and after it (with its result).</summary>
        public static Action<VM, VMNetCommandBodyAbstract> PellenorBefore;
        public static Action<VM, VMNetCommandBodyAbstract, bool> PellenorAfter;

        /// <summary>The persist id of the player who sent it.</summary>
        public uint ActorUID;

        public virtual bool Execute(VM vm)
        {
            return true;
        }

        public virtual bool Execute(VM vm, VMAvatar caller)
        {
            return Execute(vm);
        }

        public virtual bool Verify(VM vm, VMAvatar caller)
        {
            return true;
        }

        public virtual void SerializeInto(BinaryWriter writer)
        {
            writer.Write(ActorUID);
        }

        public virtual void Deserialize(BinaryReader reader)
        {
            ActorUID = reader.ReadUInt32();
        }
    }
}
