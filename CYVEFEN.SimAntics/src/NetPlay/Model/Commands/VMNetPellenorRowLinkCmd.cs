using System;
using System.Collections.Generic;
using System.IO;
using CYVEFEN.LotView.Model;
using CYVEFEN.SimAntics.Model;
using CYVEFEN.SimAntics.Model.TSOPlatform;

namespace CYVEFEN.SimAntics.NetPlay.Model.Commands
{
    /// <summary>
    /// The last command of a planter-row stroke (UIPellenorRowPlacer): for each spot (X, Y in
    /// 1/16 tiles, on Level) the planter box standing there takes its link mask (attribute 20:
    /// 0x100 and the side bits 1, 4, 16, 64) and the piece VM.PellenorRowPiece gives for those
    /// sides: its graphic and facing (from east on the middle of a y edge, else north). False
    /// when a spot has no box. A player may only do so on a lot they live on, and not while the
    /// Repo Man locks it.
    /// </summary>
    public class VMNetPellenorRowLinkCmd : VMNetCommandBodyAbstract
    {
        /// <summary>The attribute a planter box keeps its link mask in.</summary>
        public const int MaskAttribute = 20;

        public sbyte Level;
        public List<short> X = new List<short>();
        public List<short> Y = new List<short>();
        public List<short> Mask = new List<short>();

        public override bool Execute(VM vm, VMAvatar caller)
        {
            bool all = true;
            for (int i = 0; i < X.Count; i++)
            {
                var box = BoxAt(vm, X[i], Y[i]);
                if (box == null) { all = false; continue; }
                short graphic = 0;
                var dir = X[i] % 16 == 0 && Y[i] % 16 == 8 ? Direction.EAST : Direction.NORTH;
                VM.PellenorRowPiece(Mask[i] & 0xFF, ref graphic, ref dir);
                box.SetAttribute(MaskAttribute, Mask[i]);
                foreach (var o in box.MultitileGroup.Objects)
                {
                    o.SetValue(VMStackObjectVariable.Graphic, graphic);
                    o.Direction = dir;
                    (o as VMGameObject)?.RefreshGraphic();
                }
            }
            return all;
        }

        private VMEntity BoxAt(VM vm, short x, short y)
        {
            foreach (var e in vm.Entities)
            {
                if (e.Dead || e.GhostImage || !PellenorPlantFence.IsBox(e) || e.MultitileGroup?.BaseObject != e) continue;
                var p = e.Position;
                if (p != LotTilePos.OUT_OF_WORLD && p.x == x && p.y == y && p.Level == Level) return e;
            }
            return null;
        }

        public override bool Verify(VM vm, VMAvatar caller)
        {
            return caller != null && !PellenorBills.Locked(vm)
                && caller.AvatarState.Permissions >= VMTSOAvatarPermissions.Roommate;
        }

        public override void SerializeInto(BinaryWriter writer)
        {
            base.SerializeInto(writer);
            // One spot for each whole (X, Y, Mask) triple.
            int n = Math.Min(X.Count, Math.Min(Y.Count, Mask.Count));
            writer.Write(Level);
            writer.Write(n);
            for (int i = 0; i < n; i++)
            {
                writer.Write(X[i]);
                writer.Write(Y[i]);
                writer.Write(Mask[i]);
            }
        }

        public override void Deserialize(BinaryReader reader)
        {
            base.Deserialize(reader);
            Level = reader.ReadSByte();
            int n = reader.ReadInt32();
            X = new List<short>(n);
            Y = new List<short>(n);
            Mask = new List<short>(n);
            for (int i = 0; i < n; i++)
            {
                X.Add(reader.ReadInt16());
                Y.Add(reader.ReadInt16());
                Mask.Add(reader.ReadInt16());
            }
        }
    }
}
