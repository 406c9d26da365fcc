using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using CYVEFEN.LotView.Model;
using CYVEFEN.SimAntics.Engine;
using CYVEFEN.SimAntics.Engine.TSOTransaction;
using CYVEFEN.SimAntics.Marshals;
using CYVEFEN.SimAntics.Model;
using CYVEFEN.SimAntics.Model.TSOPlatform;
using CYVEFEN.SimAntics.NetPlay.Drivers;
using CYVEFEN.SimAntics.NetPlay.Model;
using CYVEFEN.SimAntics.NetPlay.Model.Commands;

namespace CYVEFEN.SimAntics
{
    /// <summary>
    /// One lot's simulation: its entities, context, lot state and the command driver that runs
    /// every net command (serialized, verified, executed, in order) at the start of each tick.
    /// </summary>
    public class VM
    {
        public static bool UseWorld = true;
        /// <summary>The longest tick of all threads, of the light, and of one object's thread
        /// (stopwatch ticks), and that object's name, since the perf log last took them.</summary>
        public static long PellenorSlowSched, PellenorSlowLight, PellenorSlowEntTicks;
        public static string PellenorSlowEnt = "";
        /// <summary>Whether the drawn positions hold between ticks ("vm.fraction.hold").</summary>
        public static bool PellenorHoldFraction = true;

        public VMContext Context;
        public List<VMEntity> Entities = new List<VMEntity>();
        public bool TS1;
        public bool IsServer = true;
        public uint MyUID;
        public VMTSOLotState TSOState = new VMTSOLotState();
        public IVMTSOGlobalLink GlobalLink;
        public VMScheduler Scheduler = new VMScheduler();
        public VMTuning Tuning = new VMTuning();
        public List<VMInventoryItem> MyInventory = new List<VMInventoryItem>();
        public Model.PellenorPlantDecor PellenorDecor { get; set; }
        public VMNetDriver Driver;
        /// <summary>True while the server's per-tick rules run.</summary>
        public bool ServerTicking;
        /// <summary>Whether the lot is loaded (LotLoaded has run).</summary>
        public bool Ready;
        /// <summary>What is said on the lot (the chat command), as it runs.</summary>
        public event Action<VMChatEvent> OnChatEvent;

        private Dictionary<short, VMEntity> ObjectsById = new Dictionary<short, VMEntity>();
        private short NextObjectID = 1;

        static VM()
        {
            PellenorOfflineCredits.Install();
        }

        public VM(VMContext context, VMNetDriver driver)
        {
            Context = context ?? new VMContext(this);
            Context.VM = this;
            Driver = driver ?? new VMNetDriver();
        }

        public void AddEntity(VMEntity e)
        {
            while (ObjectsById.ContainsKey(NextObjectID) || NextObjectID <= 0) NextObjectID = (short)(NextObjectID <= 0 ? 1 : NextObjectID + 1);
            e.ObjectID = NextObjectID++;
            ObjectsById[e.ObjectID] = e;
            Entities.Add(e);
            if (e.Thread != null) e.Thread.Context = Context;
            e.Attach(Context);
            if (e is VMGameObject) VMThread.StartMain(e, Context);
        }

        public void RemoveEntity(VMEntity e)
        {
            Entities.Remove(e);
            ObjectsById.Remove(e.ObjectID);
        }

        public VMEntity GetObjectById(short id)
        {
            VMEntity e;
            return ObjectsById.TryGetValue(id, out e) ? e : null;
        }

        /// <summary>The entity with this persist id (null for 0 or none).</summary>
        public VMEntity GetObjectByPersist(uint pid)
        {
            if (pid == 0) return null;
            foreach (var e in Entities) if (e.PersistID == pid) return e;
            return null;
        }

        public VMAvatar GetAvatarByPersist(uint pid)
        {
            if (pid == 0) return null;
            foreach (var e in Entities) if (e is VMAvatar && e.PersistID == pid) return (VMAvatar)e;
            return null;
        }

        /// <summary>Sends a command as this VM's player: the server verifies it before it runs.</summary>
        public void SendCommand(VMNetCommandBodyAbstract cmd)
        {
            // What the server's own tick sends comes from the server (uid 0), not the player.
            if (cmd.ActorUID == 0 && !ServerTicking) cmd.ActorUID = MyUID;
            Driver.Submit(this, new VMNetCommand(cmd) { ActorUID = cmd.ActorUID });
        }

        /// <summary>Server only: a command already verified, to run on every VM as it is.</summary>
        public void ForwardCommand(VMNetCommandBodyAbstract cmd)
        {
            Driver.Submit(this, new VMNetCommand(cmd) { ActorUID = cmd.ActorUID, Forwarded = true });
        }

        /// <summary>Server only: a verified command for one player alone.</summary>
        public void SendDirectCommand(uint uid, VMNetCommandBodyAbstract cmd)
        {
            Driver.Submit(this, new VMNetCommand(cmd) { ActorUID = cmd.ActorUID, Forwarded = true, To = uid });
        }

        /// <summary>Hands a chat event to those listening to the lot's chat.</summary>
        public void SignalChatEvent(VMChatEvent evt)
        {
            OnChatEvent?.Invoke(evt);
        }

        /// <summary>An avatar's rules state, as the server saves it when the avatar leaves the lot.</summary>
        public byte[] SaveAvatar(VMAvatar a)
        {
            using (var ms = new MemoryStream())
            {
                using (var w = new BinaryWriter(ms)) VMAvatarMarshal.Save(this, a).SerializeInto(w);
                return ms.ToArray();
            }
        }

        /// <summary>Gives an avatar loaded onto the lot its saved state back.</summary>
        public void LoadAvatar(VMAvatar a, byte[] data)
        {
            var m = new VMAvatarMarshal();
            using (var r = new BinaryReader(new MemoryStream(data))) m.Deserialize(r);
            m.Load(a);
            if (IsServer && !TS1) PellenorOfflineCredits.Apply(this, a);
        }

        /// <summary>
        /// Called once the lot's architecture and objects are in the VM, before its first tick:
        /// the plant-fence wall styles take their boxes' price and names, and the server clears
        /// the planter boxes and plain plant edges of older lots.
        /// </summary>
        public void LotLoaded()
        {
            PellenorPlantFence.InitStyles();
            PellenorPlantFence.LoadFix(this);
            Ready = true;
        }

        /// <summary>
        /// One tick: the queued commands run first (so what the last tick sent is done), then the
        /// clock moves and the rules' hooks run: the staff every tick, each avatar's upkeep, the
        /// bills each game minute, the Repo Man each second and the stand sweep each game hour.
        /// </summary>
        public void Tick()
        {
            Driver.RunQueued(this);
            Context.UpdateRooms();
            Scheduler.CurrentTickID++;
            bool minute = Context.Clock.Tick();
            long sched = Stopwatch.GetTimestamp();
            foreach (var e in Entities.ToArray())
            {
                if (e.Dead || e.Thread == null) continue;
                long t = Stopwatch.GetTimestamp();
                e.Thread.Tick();
                t = Stopwatch.GetTimestamp() - t;
                if (t > PellenorSlowEntTicks) { PellenorSlowEntTicks = t; PellenorSlowEnt = e.Name; }
            }
            PellenorSlowSched = Math.Max(PellenorSlowSched, Stopwatch.GetTimestamp() - sched);
            ServerTicking = IsServer;
            try
            {
                foreach (var a in Entities.OfType<VMAvatar>().ToArray()) if (!a.Dead) a.Tick(this, minute);
                if (IsServer && !TS1)
                {
                    PellenorStaff.Tick(this);
                    if (minute) PellenorBills.Minute(this);
                    if (Scheduler.CurrentTickID % 30 == 0) PellenorBills.RepoStep(this);
                    if (minute && Context.Clock.Minutes % 60 == 0) VMNetPellenorStandCmd.PellenorSweep(this);
                }
            }
            finally
            {
                ServerTicking = false;
            }
        }

        /// <summary>
        /// The graphic and facing of one plant-fence piece from its sides (1 -y, 4 +x, 16 +y, 64 -x):
        /// graphic 0 end piece, 1 straight, 2 corner, 3 tee, 4 cross; the facing turns the piece
        /// so its open sides match.
        /// </summary>
        public static void PellenorRowPiece(int sides, ref short graphic, ref Direction dir)
        {
            int[] bits = { 1, 4, 16, 64 };
            int n = 0;
            foreach (var b in bits) if ((sides & b) != 0) n++;
            int first = Array.FindIndex(bits, b => (sides & b) != 0);
            switch (n)
            {
                case 0: graphic = 0; dir = Direction.NORTH; return;
                case 1: graphic = 0; break;
                case 2:
                    if ((sides & 0x11) == 0x11 || (sides & 0x44) == 0x44) { graphic = 1; dir = (sides & 1) != 0 ? Direction.NORTH : Direction.EAST; return; }
                    graphic = 2;
                    if ((sides & 0x41) == 0x41) first = 3;
                    break;
                case 3:
                    graphic = 3;
                    first = Array.FindIndex(bits, b => (sides & b) == 0);
                    break;
                default: graphic = 4; dir = Direction.NORTH; return;
            }
            dir = (Direction)(1 << (first * 2));
        }
    }
}
