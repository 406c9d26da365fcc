using System.Collections.Generic;
using System.IO;
using CYVEFEN.SimAntics.NetPlay.Model;

namespace CYVEFEN.SimAntics.NetPlay.Drivers
{
    /// <summary>
    /// The command driver of a VM that is both server and client. A submitted command goes
    /// through its wire form; at the start of each tick every queued command is read back, the
    /// server verifies those that are not yet verified, and each is executed in the order sent.
    /// Commands sent while the queue runs (a verify that forwards itself) run in the same pass.
    /// </summary>
    public class VMNetDriver
    {
        private Queue<byte[]> Queued = new Queue<byte[]>();
        /// <summary>
        /// Commands executed so far, and those the server's Verify did not pass as they came
        /// (refused, or held back until a transaction lets them be forwarded).
        /// </summary>
        public int Executed, Unverified;

        public void Submit(VM vm, VMNetCommand cmd)
        {
            using (var ms = new MemoryStream())
            {
                using (var w = new BinaryWriter(ms)) cmd.SerializeInto(w);
                lock (Queued) Queued.Enqueue(ms.ToArray());
            }
        }

        public void RunQueued(VM vm)
        {
            while (true)
            {
                byte[] data;
                lock (Queued)
                {
                    if (Queued.Count == 0) return;
                    data = Queued.Dequeue();
                }
                var cmd = new VMNetCommand();
                using (var r = new BinaryReader(new MemoryStream(data))) cmd.Deserialize(r);
                Run(vm, cmd);
            }
        }

        private void Run(VM vm, VMNetCommand cmd)
        {
            var caller = vm.GetAvatarByPersist(cmd.ActorUID);
            if (!cmd.Forwarded && !(vm.IsServer && cmd.Command.Verify(vm, caller)))
            {
                Unverified++;
                return;
            }
            if (cmd.To != 0 && cmd.To != vm.MyUID) return;
            VMNetCommandBodyAbstract.PellenorBefore?.Invoke(vm, cmd.Command);
            bool ok = cmd.Command.Execute(vm, caller);
            VMNetCommandBodyAbstract.PellenorAfter?.Invoke(vm, cmd.Command, ok);
            Executed++;
        }
    }
}
