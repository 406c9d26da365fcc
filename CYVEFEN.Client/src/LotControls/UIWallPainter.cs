using System;
using System.Collections.Generic;
using CYVEFEN.LotView;
using CYVEFEN.LotView.Model;
using CYVEFEN.Common.Rendering.Framework.Model;
using CYVEFEN.Client.UI.Model;
using CYVEFEN.HIT;
using CYVEFEN.SimAntics;
using CYVEFEN.SimAntics.Model;
using CYVEFEN.SimAntics.NetPlay.Model.Commands;

namespace CYVEFEN.Client.UI.Panels.LotControls
{
    /// <summary>
    /// The wall painter: a click paints the face of the wall nearest the mouse, on the side the mouse is on, with the
    /// pattern of Parameters[0]; a drag paints every face it passes. Patterns go on plain walls only (styles 1 and
    /// 255, the ones the eyedropper reads a pattern from). The stroke is sent at release as one architecture command,
    /// so one undo takes it back. Patterns cost nothing.
    /// </summary>
    public class UIWallPainter : UICustomLotControl
    {
        VM vm;
        World World;
        UILotControl Parent;
        ushort Pattern;

        bool Drawing;
        // the faces painted so far: tile offset and which of its four patterns.
        List<KeyValuePair<int, WallSegments>> Faces = new List<KeyValuePair<int, WallSegments>>();

        public UIWallPainter(VM vm, World world, UILotControl parent, List<int> parameters)
        {
            Pattern = (ushort)parameters[0];
            this.vm = vm;
            World = parent.World;
            Parent = parent;
        }

        private static bool Plain(ushort style)
        {
            return style == 1 || style == 255;
        }

        /// <summary>
        /// The face under the mouse: of the walls around the tile the mouse is on, the nearest plain one. A tile holds
        /// the patterns of the faces turned to it: TopLeft its west wall (its own TopLeft), TopRight its north wall
        /// (its own TopRight), BottomRight its east wall (the TopLeft of the tile to the east), BottomLeft its south
        /// wall (the TopRight of the tile to the south).
        /// </summary>
        private KeyValuePair<int, WallSegments>? FaceAt(UpdateState state)
        {
            var arch = vm.Context.Architecture;
            sbyte level = World.State.Level;
            var pos = World.EstTileAtPosWithScroll(Parent.GetScaledPoint(state.MouseState.Position).ToVector2(), -1);
            int tx = (int)Math.Floor(pos.X), ty = (int)Math.Floor(pos.Y);
            if (tx < 0 || ty < 0 || tx >= arch.Width || ty >= arch.Height) return null;
            float fx = pos.X - tx, fy = pos.Y - ty;
            var own = arch.GetWall((short)tx, (short)ty, level);
            var east = arch.GetWall((short)(tx + 1), (short)ty, level);
            var south = arch.GetWall((short)tx, (short)(ty + 1), level);
            var faces = new List<Tuple<float, WallSegments, bool>>
            {
                Tuple.Create(fx, WallSegments.TopLeft, (own.Segments & WallSegments.TopLeft) != 0 && Plain(own.TopLeftStyle)),
                Tuple.Create(fy, WallSegments.TopRight, (own.Segments & WallSegments.TopRight) != 0 && Plain(own.TopRightStyle)),
                Tuple.Create(1 - fx, WallSegments.BottomRight, tx + 1 < arch.Width && (east.Segments & WallSegments.TopLeft) != 0 && Plain(east.TopLeftStyle)),
                Tuple.Create(1 - fy, WallSegments.BottomLeft, ty + 1 < arch.Height && (south.Segments & WallSegments.TopRight) != 0 && Plain(south.TopRightStyle))
            };
            faces.Sort((a, b) => a.Item1.CompareTo(b.Item1));
            foreach (var f in faces)
            {
                if (f.Item3) return new KeyValuePair<int, WallSegments>(ty * arch.Width + tx, f.Item2);
            }
            return null;
        }

        private void Paint(UpdateState state)
        {
            var face = FaceAt(state);
            if (face != null && !Faces.Contains(face.Value)) Faces.Add(face.Value);
        }

        // one PELLENOR_WALL record a tile whose faces change.
        private List<VMArchitectureCommand> Records(int level)
        {
            var arch = vm.Context.Architecture;
            var tiles = new Dictionary<int, WallTile>();
            var order = new List<int>();
            foreach (var f in Faces)
            {
                WallTile t;
                if (!tiles.TryGetValue(f.Key, out t)) { t = arch.Walls[level - 1][f.Key]; order.Add(f.Key); }
                switch (f.Value)
                {
                    case WallSegments.TopLeft: t.TopLeftPattern = Pattern; break;
                    case WallSegments.TopRight: t.TopRightPattern = Pattern; break;
                    case WallSegments.BottomRight: t.BottomRightPattern = Pattern; break;
                    default: t.BottomLeftPattern = Pattern; break;
                }
                tiles[f.Key] = t;
            }
            var cmds = new List<VMArchitectureCommand>();
            foreach (int off in order)
            {
                var w = tiles[off];
                if (PellenorArchUndo.Wall.Of(arch.Walls[level - 1][off]).Same(PellenorArchUndo.Wall.Of(w))) continue;
                cmds.Add(new VMArchitectureCommand
                {
                    Type = VMArchitectureCommandType.PELLENOR_WALL, x = off, level = (sbyte)level,
                    y = (int)w.Segments, x2 = w.TopLeftPattern | (w.TopRightPattern << 16),
                    y2 = w.BottomLeftPattern | (w.BottomRightPattern << 16),
                    pattern = w.TopLeftStyle, style = w.TopRightStyle
                });
            }
            return cmds;
        }

        #region UICustomToolMode
        public void MouseDown(UpdateState state)
        {
            if (!Drawing)
            {
                HITVM.Get().PlaySoundEvent(UISounds.BuildDragToolDown);
                Drawing = true;
                Faces.Clear();
                try { Paint(state); }
                catch (Exception) { }
            }
        }

        public void MouseUp(UpdateState state)
        {
            if (Drawing)
            {
                bool placed = false;
                try
                {
                    var records = Records(World.State.Level);
                    if (records.Count > 0)
                    {
                        vm.SendCommand(new VMNetArchitectureCmd { Commands = records });
                        placed = true;
                    }
                }
                catch (Exception) { }
                HITVM.Get().PlaySoundEvent(placed ? UISounds.BuildDragToolPlace : UISounds.BuildDragToolUp);
            }
            Drawing = false;
            Faces.Clear();
        }

        public void Update(UpdateState state, bool scrolled)
        {
            try
            {
                if (Drawing) Paint(state);
            }
            catch (Exception) { }
        }

        public void Release()
        {
            Drawing = false;
            Faces.Clear();
        }
        #endregion
    }
}
