using System.Collections.Generic;
using System.IO;
using CYVEFEN.LotView.Model;
using CYVEFEN.SimAntics.Model;
using CYVEFEN.SimAntics.Model.TSOPlatform;

namespace CYVEFEN.SimAntics.NetPlay.Model.Commands
{
    /// <summary>
    /// A player's architecture edit. A commit is a list of records in the undo package's own
    /// layout, each giving a cell's new state (PELLENOR_WALL, _FLOOR, _HEIGHT, _GRASS, the quarter
    /// floor and wall records); it must pass the placement rules, is applied, charged for its new
    /// wall segments and recorded as the player's undo step. An undo or redo request is a Layer
    /// record (x = the step's signature, y = 1 for redo): the server adds the step's package
    /// behind it, and every VM checks, applies and moves the step, and moves the cost back or
    /// again; a request that can't be met sets PellenorRefused. Nothing is built while the lot is
    /// locked by the Repo Man.
    /// </summary>
    public class VMNetArchitectureCmd : VMNetCommandBodyAbstract
    {
        public List<VMArchitectureCommand> Commands = new List<VMArchitectureCommand>();

        private bool IsRequest
        {
            get { return Commands.Count > 0 && Commands[0].Type == VMArchitectureCommandType.Layer; }
        }

        public override bool Verify(VM vm, VMAvatar caller)
        {
            var arch = vm.Context.Architecture;
            if (caller == null || arch == null || Commands.Count == 0 || PellenorBills.Locked(vm)
                || caller.AvatarState.Permissions < VMTSOAvatarPermissions.BuildBuyRoommate) return false;
            if (IsRequest)
            {
                var req = Commands[0];
                Commands = new List<VMArchitectureCommand> { req };
                if (PellenorArchUndo.Has(arch, ActorUID, req.x, req.y != 0))
                    Commands.AddRange(PellenorArchUndo.Build(arch, ActorUID, req.x, req.y != 0));
            }
            return true;
        }

        public override bool Execute(VM vm, VMAvatar caller)
        {
            var arch = vm.Context.Architecture;
            if (arch == null || Commands.Count == 0) return false;
            arch.PellenorRefused = false;
            bool ok = IsRequest ? Restore(vm, arch) : Commit(vm, arch);
            arch.PellenorRefused = !ok;
            return ok;
        }

        private bool Restore(VM vm, VMArchitecture arch)
        {
            bool redo = Commands[0].y != 0;
            int end;
            var step = Commands.Count > 1 && Commands[1].Type == VMArchitectureCommandType.PELLENOR_RESTORE
                ? PellenorArchUndo.Decode(Commands, 1, out end) : null;
            // Undo takes the lot back from the step's end state, redo forward from its start.
            if (step == null || step.Sig != Commands[0].x || !PellenorArchUndo.Matches(arch, step, !redo)
                || !PellenorArchUndo.Valid(arch, step, !redo)) return false;
            PellenorArchUndo.Apply(arch, step, !redo);
            PellenorArchUndo.Moved(arch, ActorUID, step.Sig, redo);
            // The header's x2 is the cost: charged on redo, negative (a refund) on undo.
            Pay(vm, Commands[1].x2);
            return true;
        }

        private bool Commit(VM vm, VMArchitecture arch)
        {
            var step = new PellenorArchUndo.Step();
            int cost = 0;
            foreach (var c in Commands)
            {
                int n = c.level - 1, off = c.x;
                bool tile = n >= 0 && n < arch.Stories && off >= 0 && off < arch.Width * arch.Height;
                var ch = new PellenorArchUndo.Change { Level = c.level, Off = (ushort)off };
                switch (c.Type)
                {
                    case VMArchitectureCommandType.PELLENOR_WALL:
                        if (!tile) return false;
                        ch.P = PellenorArchUndo.Part.Wall;
                        ch.WFrom = PellenorArchUndo.Wall.Of(arch.Walls[n][off]);
                        ch.WTo = new PellenorArchUndo.Wall { Seg = (WallSegments)c.y, TLP = (ushort)c.x2, TRP = (ushort)(c.x2 >> 16),
                            BLP = (ushort)c.y2, BRP = (ushort)(c.y2 >> 16), TLS = c.pattern, TRS = c.style };
                        var added = ch.WTo.Seg & ~ch.WFrom.Seg;
                        if ((added & WallSegments.TopLeft) != 0) cost += StylePrice(ch.WTo.TLS);
                        if ((added & WallSegments.TopRight) != 0) cost += StylePrice(ch.WTo.TRS);
                        break;
                    case VMArchitectureCommandType.PELLENOR_FLOOR:
                        if (!tile) return false;
                        ch.P = PellenorArchUndo.Part.Floor;
                        ch.From = arch.Floors[n][off].Pattern;
                        ch.To = c.style;
                        break;
                    case VMArchitectureCommandType.PELLENOR_HEIGHT:
                    case VMArchitectureCommandType.PELLENOR_GRASS:
                        bool height = c.Type == VMArchitectureCommandType.PELLENOR_HEIGHT;
                        if (off < 0 || off >= arch.Terrain.Heights.Length) return false;
                        ch.P = height ? PellenorArchUndo.Part.Height : PellenorArchUndo.Part.Grass;
                        ch.Level = 1;
                        ch.From = height ? arch.Terrain.Heights[off] : arch.Terrain.GrassState[off];
                        ch.To = height ? (int)(short)c.style : c.style;
                        break;
                    case VMArchitectureCommandType.PELLENOR_QFLOOR_U:
                        if (!tile) return false;
                        ch.P = PellenorArchUndo.Part.QFloor;
                        ch.From = arch.PellenorQFloors[n][off];
                        ch.To = c.style;
                        break;
                    case VMArchitectureCommandType.PELLENOR_QWALL_U:
                        if (!tile) return false;
                        ch.P = PellenorArchUndo.Part.QWall;
                        ch.QFrom = arch.PellenorQWalls[n][off];
                        ch.QTo = new PellenorQWall { Mask = (uint)c.x2, Pattern = c.pattern, Style = c.style };
                        break;
                    case VMArchitectureCommandType.PELLENOR_QSIDE_U:
                        // A side value of the quarter wall just before it.
                        int last = step.Changes.Count - 1;
                        if (last < 0 || step.Changes[last].P != PellenorArchUndo.Part.QWall || step.Changes[last].Off != off
                            || c.y < 0 || c.y >= PellenorQWall.SideLength) return false;
                        step.Changes[last].QTo.Side = PellenorQWall.WithSide(step.Changes[last].QTo.Side, c.y, (ushort)c.y2);
                        continue;
                    default:
                        return false;
                }
                step.Changes.Add(ch);
            }
            if (!PellenorArchUndo.Valid(arch, step, false)) return false;
            var before = PellenorArchUndo.Take(arch);
            PellenorArchUndo.Apply(arch, step, false);
            PellenorArchUndo.Record(arch, ActorUID, before, cost);
            Pay(vm, cost);
            return true;
        }

        private static int StylePrice(ushort style)
        {
            return Content.Content.Get()?.WorldWalls?.GetWallStyle(style)?.Price ?? 0;
        }

        /// <summary>The server moves the cost from the player to the city (a negative cost back).</summary>
        private void Pay(VM vm, int cost)
        {
            if (cost == 0 || !vm.IsServer || vm.GlobalLink == null) return;
            vm.GlobalLink.PerformTransaction(vm, false, ActorUID, uint.MaxValue, cost, (success, amount, uid1, budget1, uid2, budget2) => { });
        }

        public override void SerializeInto(BinaryWriter writer)
        {
            base.SerializeInto(writer);
            writer.Write(Commands.Count);
            foreach (var c in Commands)
            {
                writer.Write((byte)c.Type);
                writer.Write(c.x);
                writer.Write(c.y);
                writer.Write(c.x2);
                writer.Write(c.y2);
                writer.Write(c.level);
                writer.Write(c.pattern);
                writer.Write(c.style);
                writer.Write(c.CallerUID);
            }
        }

        public override void Deserialize(BinaryReader reader)
        {
            base.Deserialize(reader);
            int n = reader.ReadInt32();
            Commands = new List<VMArchitectureCommand>(n);
            for (int i = 0; i < n; i++)
            {
                Commands.Add(new VMArchitectureCommand
                {
                    Type = (VMArchitectureCommandType)reader.ReadByte(),
                    x = reader.ReadInt32(),
                    y = reader.ReadInt32(),
                    x2 = reader.ReadInt32(),
                    y2 = reader.ReadInt32(),
                    level = reader.ReadSByte(),
                    pattern = reader.ReadUInt16(),
                    style = reader.ReadUInt16(),
                    CallerUID = reader.ReadUInt32()
                });
            }
        }
    }
}
