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
using Microsoft.Xna.Framework;

namespace CYVEFEN.Client.UI.Panels.LotControls
{
    /// <summary>
    /// The floor painter: lays the pattern of Parameters[0] on the tiles of the rectangle dragged from the tile
    /// pressed on to the tile under the mouse (a click paints one tile), on the story shown. Tiles that already
    /// have it, and upper-story tiles with nothing under them, are left out. The stroke is sent at release as one
    /// architecture command, so one undo takes it back. Patterns cost nothing.
    /// </summary>
    public class UIFloorPainter : UICustomLotControl
    {
        VM vm;
        World World;
        UILotControl Parent;
        ushort Pattern;

        bool Drawing;
        Point Start;
        Point End;

        public UIFloorPainter(VM vm, World world, UILotControl parent, List<int> parameters)
        {
            Pattern = (ushort)parameters[0];
            this.vm = vm;
            World = parent.World;
            Parent = parent;
        }

        // the tile under the mouse, kept on the lot.
        private Point TileAt(UpdateState state)
        {
            var arch = vm.Context.Architecture;
            var pos = World.EstTileAtPosWithScroll(Parent.GetScaledPoint(state.MouseState.Position).ToVector2(), -1);
            return new Point(Math.Max(0, Math.Min(arch.Width - 1, (int)Math.Floor(pos.X))),
                Math.Max(0, Math.Min(arch.Height - 1, (int)Math.Floor(pos.Y))));
        }

        // one PELLENOR_FLOOR record a tile of the rectangle that changes.
        private List<VMArchitectureCommand> Records(int level)
        {
            var arch = vm.Context.Architecture;
            var cmds = new List<VMArchitectureCommand>();
            for (int y = Math.Min(Start.Y, End.Y); y <= Math.Max(Start.Y, End.Y); y++)
            {
                for (int x = Math.Min(Start.X, End.X); x <= Math.Max(Start.X, End.X); x++)
                {
                    if (arch.GetFloor((short)x, (short)y, (sbyte)level).Pattern == Pattern) continue;
                    if (!vm.Context.CheckFloorValid(LotTilePos.FromBigTile((short)x, (short)y, (sbyte)level), new FloorTile { Pattern = Pattern })) continue;
                    cmds.Add(new VMArchitectureCommand
                    {
                        Type = VMArchitectureCommandType.PELLENOR_FLOOR, x = y * arch.Width + x, level = (sbyte)level, style = Pattern
                    });
                }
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
                Start = TileAt(state);
                End = Start;
            }
        }

        public void MouseUp(UpdateState state)
        {
            if (Drawing)
            {
                bool placed = false;
                try
                {
                    End = TileAt(state);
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
        }

        public void Update(UpdateState state, bool scrolled)
        {
            try
            {
                if (Drawing) End = TileAt(state);
            }
            catch (Exception) { }
        }

        public void Release()
        {
            Drawing = false;
        }
        #endregion
    }
}
