using System;
using System.Collections.Generic;
using CYVEFEN.LotView;
using CYVEFEN.LotView.Components;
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
    /// The wall tool: drags a straight wall along the tile edges from the corner pressed on, snapped to the longer
    /// axis, in the style of Parameters[1] with the pattern of Parameters[0] on both faces. Ctrl+drag removes the
    /// walls along the line, and the planter row edges on it (UIPellenorRowPlacer.EraseEdges). The whole stroke is
    /// one architecture command, so one undo takes it back; the price of the new segments shows while dragging, and
    /// a stroke over the budget is not built.
    /// </summary>
    public class UIWallPlacer : UICustomLotControl
    {
        VMMultitileGroup WallCursor;
        VM vm;
        World World;
        UILotControl Parent;
        ushort Style;
        ushort Pattern;

        bool Drawing;
        Point Start;
        Point End;
        bool LastDisallowed;
        int LastTotal = -1;

        // the edges along the stroke, as PellenorPlantFence keys them.
        List<long> All = new List<long>();

        public UIWallPlacer(VM vm, World world, UILotControl parent, List<int> parameters)
        {
            Pattern = (ushort)parameters[0];
            Style = (ushort)parameters[1];
            this.vm = vm;
            World = parent.World;
            Parent = parent;

            try
            {
                WallCursor = vm.Context.CreateObjectInstance(0x0439, LotTilePos.OUT_OF_WORLD, Direction.NORTH, true);
                ((ObjectComponent)WallCursor.Objects[0].WorldUI).ForceDynamic = true; // the cursor shows through walls
            }
            catch (Exception) { }
        }

        private void SetCursorGraphic(short id)
        {
            try
            {
                WallCursor.Objects[0].SetValue(VMStackObjectVariable.Graphic, id);
                ((VMGameObject)WallCursor.Objects[0]).RefreshGraphic();
            }
            catch (Exception) { }
        }

        // the tile corner nearest the mouse.
        private Point CornerAt(UpdateState state)
        {
            var pos = World.EstTileAtPosWithScroll(Parent.GetScaledPoint(state.MouseState.Position).ToVector2(), -1);
            return new Point((int)Math.Round(pos.X), (int)Math.Round(pos.Y));
        }

        private bool BudgetOk(int total)
        {
            return Parent.ActiveEntity == null || total <= Parent.ActiveEntity.TSOState.Budget.Value;
        }

        // the edges of the straight line from Start to End: x edges (axis 0) along a row, y edges (axis 1) down a
        // column.
        private void FillEdges()
        {
            All.Clear();
            if (End.Y == Start.Y)
            {
                for (int x = Math.Min(Start.X, End.X); x < Math.Max(Start.X, End.X); x++) All.Add(PellenorPlantFence.EK(x, Start.Y, 0));
            }
            else
            {
                for (int y = Math.Min(Start.Y, End.Y); y < Math.Max(Start.Y, End.Y); y++) All.Add(PellenorPlantFence.EK(Start.X, y, 1));
            }
        }

        /// <summary>
        /// The architecture records (PELLENOR_WALL, one a changed tile) that build or remove the walls on these edges,
        /// and what the new segments cost. An x edge is the TopRight wall of its tile, a y edge the TopLeft; its back
        /// half is the BottomLeft of the tile above or the BottomRight of the tile left of it. Each tile keeps the
        /// patterns of the faces turned to it. Edges that stand already (or, removing, that are not there or hold an
        /// object) are left as they are.
        /// </summary>
        private List<VMArchitectureCommand> Records(List<long> edges, bool removing, int level, out int cost)
        {
            var arch = vm.Context.Architecture;
            var tiles = new Dictionary<int, WallTile>();
            var order = new List<int>();
            Func<int, int, WallTile> get = (x, y) =>
            {
                int off = y * arch.Width + x;
                WallTile t;
                if (!tiles.TryGetValue(off, out t)) { t = arch.GetWall((short)x, (short)y, (sbyte)level); tiles[off] = t; order.Add(off); }
                return t;
            };
            foreach (var e in edges)
            {
                int x = PellenorPlantFence.EX(e), y = PellenorPlantFence.EY(e);
                bool right = PellenorPlantFence.EA(e) == 0;
                if (x < 0 || y < 0 || x >= arch.Width || y >= arch.Height) continue;
                var seg = right ? WallSegments.TopRight : WallSegments.TopLeft;
                var t = get(x, y);
                bool stands = (t.Segments & seg) != 0;
                if (removing ? !stands || (t.OccupiedWalls & seg) != 0 : stands) continue;
                if (removing) t.Segments &= ~seg;
                else t.Segments |= seg;
                ushort style = removing ? (ushort)0 : Style;
                ushort pattern = removing ? (ushort)0 : Pattern;
                if (right) { t.TopRightStyle = style; t.TopRightPattern = pattern; }
                else { t.TopLeftStyle = style; t.TopLeftPattern = pattern; }
                tiles[y * arch.Width + x] = t;

                // the face on the other side belongs to the tile above (x edge) or left (y edge).
                int nx = right ? x : x - 1, ny = right ? y - 1 : y;
                if (nx < 0 || ny < 0) continue;
                var back = right ? WallSegments.BottomLeft : WallSegments.BottomRight;
                var n = get(nx, ny);
                if (removing) n.Segments &= ~back;
                else n.Segments |= back;
                if (right) n.BottomLeftPattern = pattern;
                else n.BottomRightPattern = pattern;
                tiles[ny * arch.Width + nx] = n;
            }

            // as the architecture command charges: the style price of each top segment added.
            cost = 0;
            var cmds = new List<VMArchitectureCommand>();
            foreach (int off in order)
            {
                var was = arch.Walls[level - 1][off];
                var w = tiles[off];
                if (PellenorArchUndo.Wall.Of(was).Same(PellenorArchUndo.Wall.Of(w))) continue;
                var added = w.Segments & ~was.Segments;
                if ((added & WallSegments.TopLeft) != 0) cost += StylePrice(w.TopLeftStyle);
                if ((added & WallSegments.TopRight) != 0) cost += StylePrice(w.TopRightStyle);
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

        private static int StylePrice(ushort style)
        {
            return Content.Content.Get().WorldWalls.GetWallStyle(style)?.Price ?? 0;
        }

        #region UICustomToolMode
        public void MouseDown(UpdateState state)
        {
            if (!Drawing)
            {
                HITVM.Get().PlaySoundEvent(UISounds.BuildDragToolDown);
                Drawing = true;
                Start = CornerAt(state);
                End = Start;
                LastTotal = -1;
            }
        }

        public void MouseUp(UpdateState state)
        {
            if (Drawing)
            {
                bool placed = false;
                try
                {
                    int level = World.State.Level;
                    // ctrl as it is at release decides, as the row tool does.
                    bool removing = state.CtrlDown;
                    int cost;
                    var records = Records(All, removing, level, out cost);
                    if (removing && All.Count > 0 && UIPellenorRowPlacer.EraseEdges(vm, new List<long>(All), level)) placed = true;
                    if (records.Count > 0 && BudgetOk(cost))
                    {
                        vm.SendCommand(new VMNetArchitectureCmd { Commands = records });
                        placed = true;
                    }
                }
                catch (Exception) { }
                HITVM.Get().PlaySoundEvent(placed ? UISounds.BuildDragToolPlace : UISounds.BuildDragToolUp);
            }
            Drawing = false;
            All.Clear();
            state.UIState.TooltipProperties.Show = false;
            state.UIState.TooltipProperties.Opacity = 0f;
        }

        public void Update(UpdateState state, bool scrolled)
        {
            try
            {
                var now = CornerAt(state);
                if (Drawing)
                {
                    int qx = now.X - Start.X, qy = now.Y - Start.Y;
                    if (Math.Abs(qx) >= Math.Abs(qy)) End = new Point(now.X, Start.Y);
                    else End = new Point(Start.X, now.Y);
                    now = End;              // the cursor shows where the line ends
                    FillEdges();

                    var props = state.UIState;
                    props.TooltipProperties.Show = true;
                    props.TooltipProperties.Opacity = 1f;
                    props.TooltipProperties.Position = new Vector2(state.MouseState.X, state.MouseState.Y);
                    props.TooltipProperties.UpdateDead = false;
                    if (state.CtrlDown)
                    {
                        props.TooltipProperties.Color = Color.Black;
                        props.Tooltip = "Remove";
                        LastTotal = -1;
                    }
                    else
                    {
                        int total;
                        Records(All, false, World.State.Level, out total);
                        bool disallow = !BudgetOk(total);
                        props.TooltipProperties.Color = disallow ? Color.DarkRed : Color.Black;
                        props.Tooltip = "$" + total;
                        // the error sound plays once a new total, not every frame.
                        if (disallow && (total != LastTotal || !LastDisallowed)) HITVM.Get().PlaySoundEvent(UISounds.Error);
                        LastTotal = total;
                        LastDisallowed = disallow;
                    }
                }

                if (WallCursor != null)
                {
                    WallCursor.SetVisualPosition(new Vector3(now.X, now.Y, (World.State.Level - 1) * 2.95f), Direction.NORTH, vm.Context);
                }
                SetCursorGraphic((short)(state.CtrlDown ? 1 : 0));
            }
            catch (Exception) { }
        }

        public void Release()
        {
            try { if (WallCursor != null) WallCursor.Delete(vm.Context); }
            catch (Exception) { }
            WallCursor = null;
        }
        #endregion
    }
}
