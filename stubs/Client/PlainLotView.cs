// Stands in for the lot renderer (the world view of the lot's architecture, objects and avatars), a host that is not
// rebuilt here. It draws the VM's lot plainly, in the oblique view the World's camera sets (WorldState: from above,
// looking down and a little towards the north-west): floors by pattern, walls as bands of their height cut by the
// walls mode, windows in their wall openings (re-cut by PellenorWallHoles), each object and sim a box with its name, a
// roof over each room in roof mode, and tools' ghosts see-through over everything; text from a DejaVu font (Debian's
// fonts-dejavu-core) through FontStashSharp. It lays the view out in World.State and registers what it draws there, in
// draw order, for picking.
using System;
using System.Collections.Generic;
using System.Linq;
using CYVEFEN.Client.UI.Panels;
using CYVEFEN.Files.Formats.IFF.Chunks;
using CYVEFEN.LotView;
using CYVEFEN.LotView.Components;
using CYVEFEN.LotView.Model;
using CYVEFEN.LotView.RC;
using CYVEFEN.SimAntics;
using FontStashSharp;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CYVEFEN.Client.Rendering
{
    public class PlainLotView
    {
        /// <summary>Where a window's opening is in its wall: along the wall (0-1) and its height (tiles).</summary>
        private const float OpenS0 = 0.15f, OpenS1 = 0.85f, OpenH0 = 0.9f, OpenH1 = 2.3f;
        /// <summary>Heights (tiles) of a fence (a wall of any style but 1 and 255), an object box, a sim, and of the
        /// middle of a wall thing.</summary>
        private const float FenceHeight = 1f, BoxHeight = 0.35f, SimHeight = 0.8f, HungHeight = 1.6f;
        /// <summary>Lift units a tile (PellenorLift; "place.lift.step" says 500 = one tile).</summary>
        private const float LiftPerTile = 500f;

        private VM Vm;
        private World World;
        private Texture2D Pixel;
        private FontSystem Fonts;
        /// <summary>The wall mask each window's wall was last drawn with (PellenorWallHoles.Build; null while the wall's
        /// own cut piece is drawn), by the window's object ID.</summary>
        public Dictionary<short, Texture2D> Openings = new Dictionary<short, Texture2D>();
        /// <summary>The wall sprites, per orientation in the view (0 along the screen's x, 1 along its y), for the
        /// tile size they were made at; made again when the wall-hole settings change.</summary>
        private Piece[] Pieces;
        private float PiecesPx;
        private int Generation;
        /// <summary>The light each window-shape mask lets through its glass, by mask.</summary>
        private Dictionary<Texture2D, Texture2D> Glows = new Dictionary<Texture2D, Texture2D>();

        /// <summary>One orientation's wall sprites: the plain band, the band with a window's opening (its own piece)
        /// and the window, all in the same box, and where the wall's ground start lies in that box.</summary>
        private class Piece
        {
            public Point Anchor;
            public SPRFrame Plain, Own, Win;
        }

        /// <summary>Something drawn in depth order: its place in the view (v then u sorts it) and how it draws.</summary>
        private class Item
        {
            public Vector2 Key;
            public Action Draw;
        }

        private class Label
        {
            public string Text;
            public Vector2 At;
            public bool Below;
            public Color Color;
        }

        private List<Label> Labels = new List<Label>();

        public PlainLotView(VM vm, World world)
        {
            Vm = vm;
            World = world;
        }

        /// <summary>
        /// Fits the lot into the screen: the tile size and where tile (0, 0) goes, for the story shown, under a status
        /// line and above the bottom bar.
        /// </summary>
        public void Layout(int width, int height)
        {
            var arch = Vm.Context.Architecture;
            var s = World.State;
            var a = s.Turn(0, 0);
            var b = s.Turn(arch.Width, arch.Height);
            float u0 = Math.Min(a.X, b.X), v0 = Math.Min(a.Y, b.Y);
            float lw = Math.Abs(b.X - a.X) + WorldState.TiltX * WorldState.StoryHeight;
            float lh = Math.Abs(b.Y - a.Y) + WorldState.TiltZ * WorldState.StoryHeight;
            int top = 40, bottom = 60;
            float px = (float)Math.Floor(Math.Max(4f, Math.Min((width - 20) / lw, (height - top - bottom) / lh)));
            float up = WorldState.FloorHeight(s.Level) + WorldState.StoryHeight;
            s.TilePx = px;
            // The lot's left edge (with its walls' tops) centred, its top under the status line.
            s.Origin = new Vector2((float)Math.Floor((width - lw * px) / 2 - px * (u0 - WorldState.TiltX * up)),
                (float)Math.Floor(top - px * (v0 - WorldState.TiltZ * up)));
        }

        public void Draw(SpriteBatch batch, int wallsMode)
        {
            var gd = batch.GraphicsDevice;
            if (Pixel == null)
            {
                Pixel = new Texture2D(gd, 1, 1);
                Pixel.SetData(new[] { Color.White });
                Fonts = CYVEFEN.Client.UI.Framework.TextStyle.Fonts;
            }
            // A change to the wall-hole or light settings: the wall sprites and their masks are made again.
            if (PellenorLive.PellenorHoleRedo || PellenorLive.PellenorSpillRedo > 0)
            {
                PellenorLive.PellenorHoleRedo = false;
                PellenorLive.PellenorSpillRedo = 0;
                Generation++;
                Pieces = null;
                Openings.Clear();
                foreach (var glow in Glows.Values) glow.Dispose();
                Glows.Clear();
            }
            var arch = Vm.Context.Architecture;
            var state = World.State;
            // The window's size, whatever target a pass has bound.
            Layout(gd.PresentationParameters.BackBufferWidth, gd.PresentationParameters.BackBufferHeight);
            if (Pieces == null || PiecesPx != state.TilePx) MakePieces();
            Cutaways();
            World.ClearPicks();
            Labels.Clear();
            batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp);

            sbyte level = state.Level;
            float floorH = WorldState.FloorHeight(level);
            DrawFloors(batch, level, floorH);

            var items = new List<Item>();
            var hung = new Dictionary<long, List<VMEntity>>();
            bool hideOn = GlobalSettings.Default.PellenorHideHung;
            foreach (var e in Vm.Entities)
            {
                if (e.Dead || Ghost(e) || e.Position == LotTilePos.OUT_OF_WORLD || e.Position.Level != level) continue;
                if ((e.WorldUI as ObjectComponent)?.PellenorHeldHide == true) continue;
                // A wall thing that sits in the wall (a window) is drawn with its wall.
                if (e.Container == null && PellenorHide.HowOf(e) == 1 && (e.GetValue(CYVEFEN.SimAntics.Model.VMStackObjectVariable.WallPlacementFlags) & 1) != 0)
                {
                    long k = EdgeBehind(e);
                    List<VMEntity> list;
                    if (!hung.TryGetValue(k, out list)) hung[k] = list = new List<VMEntity>();
                    list.Add(e);
                    continue;
                }
                // The hide switch hides marked ceiling things and things picked; a wall thing goes with its wall.
                if (hideOn && PellenorHide.HowOf(e) != 1 && PellenorHide.Marked(e)) continue;
                AddEntity(batch, items, e, floorH, wallsMode);
            }
            AddWalls(batch, items, level, floorH, wallsMode, hung);

            foreach (var item in items.OrderBy(i => i.Key.Y).ThenBy(i => i.Key.X)) item.Draw();
            // Every name over the boxes and walls, so none hides one; a roof hides the names under it.
            var small = Fonts.GetFont(12);
            foreach (var l in Labels)
            {
                var size = small.MeasureString(l.Text);
                // Objects are named above their box, sims below theirs, so a worker by his post is read apart from it.
                var at = l.At + new Vector2(-size.X / 2, l.Below ? 2 : -size.Y - 2);
                Box(batch, at - new Vector2(2, 0), (int)size.X + 4, (int)size.Y + 2, new Color(0, 0, 0, 160));
                batch.DrawString(small, l.Text, at, l.Color);
            }
            if (wallsMode == 3) DrawRoofs(batch, level, floorH);
            DrawGhosts(batch, floorH);

            var big = Fonts.GetFont(14);
            var me = Vm.GetAvatarByPersist(Vm.MyUID);
            var staff = Vm.Entities.Count(e => e is VMAvatar && e.PersistID == 0 && !e.Dead);
            batch.DrawString(big, "tick " + Vm.Scheduler.CurrentTickID + "   minute " + Vm.Context.Clock.Minutes
                + "   " + (me?.Name ?? "") + " $" + (me?.AvatarState.Budget.Value ?? 0) + "   staff " + staff, new Vector2(10, 10), Color.White);
            batch.End();
        }

        /// <summary>A tool's ghost (a held or placed-to-be object): drawn see-through over everything, never picked.</summary>
        private static bool Ghost(VMEntity e)
        {
            return e.GhostImage || (e.WorldUI as ObjectComponent)?.ForceDynamic == true;
        }

        /// <summary>
        /// Which walls cutaway mode cuts: the camera-side walls of each room. A tile's edge wall is cut when the tile
        /// across it, away from the camera, is in a room indoors that is not the tile's own room (so the near walls of
        /// every room, interior walls between rooms included, and never the far walls one looks at).
        /// </summary>
        private void Cutaways()
        {
            var bp = Vm.Context.Blueprint;
            var arch = Vm.Context.Architecture;
            if (bp == null) return;
            int w = arch.Width, h = arch.Height;
            if (bp.Cutaway == null || bp.Cutaway.Length != w * h) bp.Cutaway = new bool[w * h];
            var cam = World.State.TurnBack(WorldState.TiltX, WorldState.TiltZ);
            sbyte level = World.State.Level;
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    bool cut = Cut(x, y, x, y - 1, cam.Y > 0, level) || Cut(x, y, x - 1, y, cam.X > 0, level);
                    bp.Cutaway[y * w + x] = cut;
                }
            }
        }

        /// <summary>Whether the wall between a tile and its neighbour is a camera-side wall of a room.</summary>
        private bool Cut(int x, int y, int nx, int ny, bool neighbourIsFar, sbyte level)
        {
            var arch = Vm.Context.Architecture;
            if (nx < 0 || ny < 0 || nx >= arch.Width || ny >= arch.Height) return false;
            ushort here = Vm.Context.GetRoomAt(LotTilePos.FromBigTile((short)x, (short)y, level));
            ushort there = Vm.Context.GetRoomAt(LotTilePos.FromBigTile((short)nx, (short)ny, level));
            ushort far = neighbourIsFar ? there : here;
            return here != there && Indoors(far);
        }

        private bool Indoors(ushort room)
        {
            var info = Vm.Context.RoomInfo;
            return room != 0 && room < info.Length && !info[room].Room.IsOutside;
        }

        private void DrawFloors(SpriteBatch batch, sbyte level, float floorH)
        {
            var arch = Vm.Context.Architecture;
            for (short y = 0; y < arch.Height; y++)
            {
                for (short x = 0; x < arch.Width; x++)
                {
                    var pattern = arch.GetFloor(x, y, level).Pattern;
                    Color c;
                    if (pattern != 0) c = PatternColor(pattern, 0.55f);
                    else
                    {
                        // No floor: grass outdoors, bare boards in a room.
                        var room = Vm.Context.GetRoomAt(LotTilePos.FromBigTile(x, y, level));
                        c = Indoors(room) ? new Color(190, 170, 130) : level > 1 ? Color.Transparent : new Color(70, 120, 60);
                    }
                    if (c.A == 0) continue;
                    if ((x + y) % 2 == 0) c = Color.Lerp(c, Color.Black, 0.08f);
                    Fill(batch, TileRect(x, y, 1, floorH), c);
                }
            }
        }

        /// <summary>The screen box of a w-tile square whose north-west corner is (x, y), at a height.</summary>
        private Rectangle TileRect(float x, float y, float w, float height)
        {
            var a = World.State.TileToScreen(x, y, height);
            var b = World.State.TileToScreen(x + w, y + w, height);
            int x0 = (int)Math.Round(Math.Min(a.X, b.X)), y0 = (int)Math.Round(Math.Min(a.Y, b.Y));
            return new Rectangle(x0, y0, (int)Math.Round(Math.Max(a.X, b.X)) - x0, (int)Math.Round(Math.Max(a.Y, b.Y)) - y0);
        }

        /// <summary>A plain colour for a wall or floor pattern or a style: hues spread by the golden ratio.</summary>
        private static Color PatternColor(int id, float value)
        {
            float hue = (id * 0.618034f) % 1f;
            float s = 0.45f;
            float c = value * s, hp = hue * 6f, xx = c * (1 - Math.Abs(hp % 2 - 1)), m = value - c;
            float r = 0, g = 0, b = 0;
            if (hp < 1) { r = c; g = xx; }
            else if (hp < 2) { r = xx; g = c; }
            else if (hp < 3) { g = c; b = xx; }
            else if (hp < 4) { g = xx; b = c; }
            else if (hp < 5) { r = xx; b = c; }
            else { r = c; b = xx; }
            return new Color(r + m, g + m, b + m);
        }

        // ---- objects and sims ----

        private void AddEntity(SpriteBatch batch, List<Item> items, VMEntity e, float floorH, int wallsMode)
        {
            var s = World.State;
            float cx = e.Position.x / 16f, cy = e.Position.y / 16f;
            bool sim = e is VMAvatar;
            if (PellenorHide.HowOf(e) == 1 && e.Container == null)
            {
                // A wall thing: a small box on the wall behind its facing, at hanging height.
                var f = Facing(e.Direction);
                float mx = (float)Math.Floor(cx) + 0.5f - f.X * 0.32f, my = (float)Math.Floor(cy) + 0.5f - f.Y * 0.32f;
                float z = floorH + HungHeight + e.PellenorLift / LiftPerTile - 0.15f;
                // It goes with its wall where the walls mode cuts that below it.
                long edge = EdgeBehind(e);
                float wall = WallHeight((short)(edge >> 32), (short)((edge >> 1) & 0xFFFF), (int)(edge & 1), e.Position.Level, wallsMode);
                if (wall >= 0 && wall < z - floorH) return;
                var key = s.Turn(mx, my);
                items.Add(new Item { Key = key, Draw = () => DrawBox(batch, e, mx, my, 0.15f, z, 0.3f, new Color(250, 225, 140), false) });
                return;
            }
            // What an object holds (a plate on a table) is a smaller box on it, named below like a sim.
            bool held = e.Container != null;
            float half = sim ? 0.22f : held ? 0.16f : 0.4f;
            float height = sim ? SimHeight : held ? 0.15f : BoxHeight;
            float bottom = floorH + (held ? (e.Container is VMAvatar ? SimHeight * 0.5f : BoxHeight) : e.PellenorLift / LiftPerTile);
            var fill = sim ? (e.PersistID != 0 ? new Color(60, 110, 220) : new Color(220, 120, 40)) : new Color(235, 235, 235);
            var k = s.Turn(cx, cy);
            // Held things draw just after their holder, sims after objects on the same spot.
            if (held) k += new Vector2(0.01f, 0.01f);
            else if (sim) k += new Vector2(0.005f, 0.005f);
            items.Add(new Item { Key = k, Draw = () => DrawBox(batch, e, cx, cy, half, bottom, height, fill, sim || held) });
        }

        /// <summary>The unit step in lot tiles (x east, y south) of a facing; diagonals take their north-south part.</summary>
        private static Vector2 Facing(Direction d)
        {
            switch (d)
            {
                case Direction.NORTH: case Direction.NORTHEAST: case Direction.NORTHWEST: return new Vector2(0, -1);
                case Direction.EAST: return new Vector2(1, 0);
                case Direction.WEST: return new Vector2(-1, 0);
                default: return new Vector2(0, 1);
            }
        }

        /// <summary>
        /// Draws a box standing on the lot (its square footprint around cx, cy, from height bottom up by height):
        /// its sides darker, its top in the colour, outlined; registers it for picking and queues its name.
        /// </summary>
        private void DrawBox(SpriteBatch batch, VMEntity e, float cx, float cy, float half, float bottom, float height, Color fill, bool nameBelow)
        {
            var foot = TileRect(cx - half, cy - half, half * 2, bottom);
            var top = TileRect(cx - half, cy - half, half * 2, bottom + height);
            DrawThing(batch, Pixel, foot, top, fill, 1f);
            World.AddPick(Rectangle.Union(foot, top), e.ObjectID);
            Labels.Add(new Label
            {
                Text = e.Name,
                At = nameBelow ? new Vector2(top.Center.X, foot.Bottom) : new Vector2(top.Center.X, top.Top),
                Below = nameBelow,
                Color = e is VMAvatar ? Color.Yellow : Color.White
            });
        }

        /// <summary>
        /// The plain box the view draws for a thing: its body swept from the footprint (foot) up to its top face (top),
        /// in a darker shade, then the top outlined in black and filled with the colour; opacity for ghosts.
        /// </summary>
        public static void DrawThing(SpriteBatch batch, Texture2D pixel, Rectangle foot, Rectangle top, Color fill, float opacity)
        {
            var side = Color.Lerp(fill, Color.Black, 0.35f) * opacity;
            int steps = Math.Max(Math.Abs(foot.X - top.X), Math.Abs(foot.Y - top.Y));
            for (int i = 0; i <= steps; i++)
            {
                float t = steps == 0 ? 0 : (float)i / steps;
                var r = new Rectangle((int)Math.Round(foot.X + (top.X - foot.X) * t), (int)Math.Round(foot.Y + (top.Y - foot.Y) * t), foot.Width, foot.Height);
                batch.Draw(pixel, r, side);
            }
            batch.Draw(pixel, top, Color.Black * opacity);
            batch.Draw(pixel, new Rectangle(top.X + 1, top.Y + 1, Math.Max(0, top.Width - 2), Math.Max(0, top.Height - 2)), fill * opacity);
        }

        private void DrawGhosts(SpriteBatch batch, float floorH)
        {
            foreach (var e in Vm.Entities)
            {
                if (e.Dead || !Ghost(e)) continue;
                if ((e.WorldUI as ObjectComponent)?.PellenorHeldHide == true) continue;
                float cx, cy, z;
                if (e.Position != LotTilePos.OUT_OF_WORLD)
                {
                    if (e.Position.Level != World.State.Level) continue;
                    cx = e.Position.x / 16f; cy = e.Position.y / 16f; z = floorH;
                }
                else if (e.WorldUI != null)
                {
                    // A tool shows it where it is about to go (SetVisualPosition: tiles, and height in tiles).
                    cx = e.WorldUI.Position.X; cy = e.WorldUI.Position.Y; z = e.WorldUI.Position.Z;
                }
                else continue;
                var foot = TileRect(cx - 0.4f, cy - 0.4f, 0.8f, z);
                var top = TileRect(cx - 0.4f, cy - 0.4f, 0.8f, z + BoxHeight);
                DrawThing(batch, Pixel, foot, top, new Color(235, 235, 235), 0.5f);
            }
        }

        // ---- walls ----

        /// <summary>A tile edge: (x, y, 0) the north edge of tile (x, y) (its TopRight wall), (x, y, 1) the west edge
        /// (its TopLeft wall).</summary>
        private static long EdgeKey(int x, int y, int axis)
        {
            return ((long)(x & 0xFFFF) << 32) | ((long)(y & 0xFFFF) << 1) | (long)axis;
        }

        /// <summary>The edge of a wall thing: the one behind its facing, where the VM places it (VMEntity.WallBehind).</summary>
        private static long EdgeBehind(VMEntity e)
        {
            short x, y;
            WallSegments side;
            VMEntity.WallBehind(e.Position, e.Direction, out x, out y, out side);
            return EdgeKey(x, y, side == WallSegments.TopRight ? 0 : 1);
        }

        private void AddWalls(SpriteBatch batch, List<Item> items, sbyte level, float floorH, int wallsMode, Dictionary<long, List<VMEntity>> hung)
        {
            var arch = Vm.Context.Architecture;
            var s = World.State;
            var cam = s.TurnBack(WorldState.TiltX, WorldState.TiltZ);
            for (short y = 0; y < arch.Height; y++)
            {
                for (short x = 0; x < arch.Width; x++)
                {
                    var w = arch.GetWall(x, y, level);
                    if (w.Segments == 0) continue;
                    for (int axis = 0; axis < 2; axis++)
                    {
                        float height = WallHeight(x, y, axis, level, wallsMode);
                        if (height < 0) continue;
                        ushort style = axis == 0 ? w.TopRightStyle : w.TopLeftStyle;
                        // The face the camera sees: this tile's side of the wall, or its neighbour's.
                        ushort pattern;
                        if (axis == 0) pattern = cam.Y > 0 ? w.TopRightPattern : arch.GetWall(x, (short)(y - 1), level).BottomLeftPattern;
                        else pattern = cam.X > 0 ? w.TopLeftPattern : arch.GetWall((short)(x - 1), y, level).BottomRightPattern;
                        bool plainWall = style == 1 || style == 255;
                        var color = plainWall ? (pattern != 0 ? PatternColor(pattern, 0.8f) : new Color(225, 220, 205)) : PatternColor(style + 7, 0.75f);
                        List<VMEntity> windows;
                        hung.TryGetValue(EdgeKey(x, y, axis), out windows);
                        var a = new Vector2(x, y);
                        var b = axis == 0 ? new Vector2(x + 1, y) : new Vector2(x, y + 1);
                        var mid = s.Turn((a.X + b.X) / 2, (a.Y + b.Y) / 2);
                        items.Add(new Item { Key = mid, Draw = () => DrawWall(batch, a, b, floorH, height, color, windows) });
                    }
                }
            }
        }

        /// <summary>
        /// How high (tiles) the wall on a tile's edge (axis 0 its north edge, its TopRight wall; 1 its west edge) is
        /// drawn, -1 when there is none: a story high, a fence (any style but 1 and 255) lower, and walls down cuts
        /// every wall to the cut height ("pick.wall.cut" of a story, as the eyedropper's pick), cutaway the ones the
        /// blueprint marks; walls up and roof cut none.
        /// </summary>
        private float WallHeight(int x, int y, int axis, sbyte level, int wallsMode)
        {
            var arch = Vm.Context.Architecture;
            var bp = Vm.Context.Blueprint;
            if (x < 0 || y < 0 || x >= arch.Width || y >= arch.Height) return -1;
            var w = arch.GetWall((short)x, (short)y, level);
            if ((w.Segments & (axis == 0 ? WallSegments.TopRight : WallSegments.TopLeft)) == 0) return -1;
            ushort style = axis == 0 ? w.TopRightStyle : w.TopLeftStyle;
            float height = style == 1 || style == 255 ? WorldState.StoryHeight : FenceHeight;
            bool cut = wallsMode == 0 || (wallsMode == 1 && bp?.Cutaway != null && bp.Cutaway[y * arch.Width + x]);
            if (cut) height = Math.Min(height, WorldState.StoryHeight * PellenorLive.F("pick.wall.cut", 0.12f));
            return height;
        }

        /// <summary>
        /// Draws one wall segment from a to b (tile corners) as a band up to height: the plain band, or where windows
        /// sit in it, the band with their opening, re-cut where they are lifted (PellenorWallHoles.Build); then each
        /// window, and with the window-shape switches the light mask of its glass (WindowFill, JointFit).
        /// </summary>
        private void DrawWall(SpriteBatch batch, Vector2 a, Vector2 b, float floorH, float height, Color color,
            List<VMEntity> windows)
        {
            var s = World.State;
            var gd = batch.GraphicsDevice;
            float P = s.TilePx;
            var ta = s.Turn(a.X, a.Y);
            var tb = s.Turn(b.X, b.Y);
            int orient = Math.Abs(ta.X - tb.X) > 0.5f ? 0 : 1;
            var start = orient == 0 ? (ta.X < tb.X ? a : b) : (ta.Y < tb.Y ? a : b);
            var g = s.TileToScreen(start.X, start.Y, floorH);
            var gp = new Point((int)Math.Round(g.X), (int)Math.Round(g.Y));
            var piece = Pieces[orient];
            var at = new Point(gp.X - piece.Anchor.X, gp.Y - piece.Anchor.Y);
            var tint = orient == 0 ? color : Color.Lerp(color, Color.Black, 0.2f);
            var clip = Clip(orient, gp, height);

            var lifts = new List<float>();
            if (windows == null || windows.Count == 0) DrawClipped(batch, piece.Plain.GetTexture(gd), at, clip, tint);
            else
            {
                var holes = new List<PellenorWallHoles.Hole>();
                string key = "b/" + Generation + "/" + orient + "/" + (int)P;
                foreach (var win in windows)
                {
                    float lift = win.PellenorLift / LiftPerTile;
                    lifts.Add(lift);
                    int dx, up;
                    Shift(lift, out dx, out up);
                    holes.Add(new PellenorWallHoles.Hole { Shape = piece.Own, Plain = piece.Plain, Dx = dx, Up = up });
                    key += "/" + dx + "," + up;
                }
                // The opening re-cut where the windows are; null when it stays where the wall's own piece has it.
                var mask = PellenorWallHoles.Build(gd, key, piece.Own, piece.Plain, true, holes);
                foreach (var win in windows) Openings[win.ObjectID] = mask;
                DrawClipped(batch, mask ?? piece.Own.GetTexture(gd), at, clip, tint);
                for (int i = 0; i < windows.Count; i++)
                {
                    var win = windows[i];
                    float l = lifts[i];
                    // A window shows where its wall stands up to it.
                    if (height <= OpenH0 + l) continue;
                    int dx, up;
                    Shift(l, out dx, out up);
                    DrawClipped(batch, piece.Win.GetTexture(gd), new Point(at.X + dx, at.Y - up), clip, Color.White);
                    var open = OpeningRect(gp, orient, l);
                    Glass(batch, piece, at, clip, mask, dx, up, orient);
                    World.AddPick(open, win.ObjectID, (px, py) => InBand(gp, orient, px, py, OpenH0 + l, Math.Min(height, OpenH1 + l), OpenS0, OpenS1));
                    Labels.Add(new Label { Text = win.Name, At = new Vector2(open.Center.X, open.Top), Color = Color.White });
                }
            }
            // The band hides what is behind it, but not through a window's opening.
            World.AddPick(new Rectangle(at.X, at.Y, piece.Plain.Width, piece.Plain.Height), 0, (px, py) =>
            {
                if (!InBand(gp, orient, px, py, 0, height, 0, 1)) return false;
                foreach (var l in lifts) if (InBand(gp, orient, px, py, OpenH0 + l, OpenH1 + l, OpenS0, OpenS1)) return false;
                return true;
            });
        }

        /// <summary>With the window-shape switches on: the light mask of the window's glass fitted into its opening
        /// (jointly, with PellenorGroupFit), drawn over the window as the light through its glass.</summary>
        private void Glass(SpriteBatch batch, Piece piece, Point at, Rectangle clip, Texture2D opening, int dx, int up, int orient)
        {
            if (!WallComponentRC.PellenorWindowShapes) return;
            var gd = batch.GraphicsDevice;
            var win = piece.Win;
            int[] force = null;
            if (WallComponentRC.PellenorGroupFit)
            {
                var part = new PellenorWallHoles.FitPart { Own = piece.Own, Plain = piece.Plain, Win = win.Pixels, Ww = win.Width, Wh = win.Height };
                var fit = PellenorWallHoles.JointFit(gd, new List<PellenorWallHoles.FitPart> { part });
                if (fit != null)
                {
                    // The joint fit places the window in the wall's own opening; the lift moves it with the opening.
                    force = PellenorWallHoles.PartPlace(part, fit[0], fit[1], fit[2]);
                    force[0] += dx;
                    force[1] -= up;
                }
            }
            string key = "w/" + Generation + "/" + orient + "/" + (int)World.State.TilePx + "/" + dx + "," + up + "/" + (force == null ? "fit" : "joint");
            var light = PellenorWallHoles.WindowFill(gd, key, piece.Own, piece.Plain, win.Pixels, win.Width, win.Height, null, opening, force);
            if (light == null) return;
            // The mask's glass carries its colour at alpha 0: drawn alone, it adds that light over the window.
            Texture2D glow;
            if (!Glows.TryGetValue(light, out glow))
            {
                var px = new Color[light.Width * light.Height];
                light.GetData(px);
                // Open and clear pixels are white at alpha 0; glass is its own colour.
                for (int i = 0; i < px.Length; i++)
                    px[i] = px[i].A == 0 && px[i].PackedValue != 0x00FFFFFF ? new Color(px[i].R / 4, px[i].G / 4, px[i].B / 4, 0) : Color.Transparent;
                glow = new Texture2D(gd, light.Width, light.Height);
                glow.SetData(px);
                Glows[light] = glow;
            }
            DrawClipped(batch, glow, at, clip, Color.White);
        }

        /// <summary>Pixels a window's opening moves for a lift (tiles): left (dx, negative) and up.</summary>
        private void Shift(float lift, out int dx, out int up)
        {
            float P = World.State.TilePx;
            dx = -(int)Math.Round(WorldState.TiltX * lift * P);
            up = (int)Math.Round(WorldState.TiltZ * lift * P);
        }

        /// <summary>The screen half-plane a band cut to a height keeps: rows (along the screen's x) or columns below it.</summary>
        private Rectangle Clip(int orient, Point g, float height)
        {
            float P = World.State.TilePx;
            if (orient == 0)
            {
                int top = (int)Math.Ceiling(g.Y - WorldState.TiltZ * height * P);
                return new Rectangle(-100000, top, 200000, 200000);
            }
            int left = (int)Math.Ceiling(g.X - WorldState.TiltX * height * P);
            return new Rectangle(left, -100000, 200000, 200000);
        }

        private void DrawClipped(SpriteBatch batch, Texture2D tex, Point at, Rectangle clip, Color tint)
        {
            var dest = Rectangle.Intersect(new Rectangle(at.X, at.Y, tex.Width, tex.Height), clip);
            if (dest.Width <= 0 || dest.Height <= 0) return;
            batch.Draw(tex, dest, new Rectangle(dest.X - at.X, dest.Y - at.Y, dest.Width, dest.Height), tint);
        }

        /// <summary>Where a screen point lies on a wall whose ground starts at g: along it (s, 0-1) and its height (tiles).</summary>
        private void WallPoint(Point g, int orient, float px, float py, out float s, out float h)
        {
            float P = World.State.TilePx;
            px -= g.X;
            py -= g.Y;
            if (orient == 0)
            {
                h = -py / (WorldState.TiltZ * P);
                s = (px + WorldState.TiltX * h * P) / P;
            }
            else
            {
                h = -px / (WorldState.TiltX * P);
                s = (py + WorldState.TiltZ * h * P) / P;
            }
        }

        private bool InBand(Point g, int orient, float px, float py, float h0, float h1, float s0, float s1)
        {
            float s, h;
            WallPoint(g, orient, px + 0.5f, py + 0.5f, out s, out h);
            return s >= s0 && s < s1 && h >= h0 && h < h1;
        }

        /// <summary>The screen box of a window's opening, lifted.</summary>
        private Rectangle OpeningRect(Point g, int orient, float lift)
        {
            var s = World.State;
            float P = s.TilePx;
            Vector2 c0, c1;
            if (orient == 0)
            {
                c0 = new Vector2(g.X + P * (OpenS0 - WorldState.TiltX * (OpenH1 + lift)), g.Y - P * WorldState.TiltZ * (OpenH1 + lift));
                c1 = new Vector2(g.X + P * (OpenS1 - WorldState.TiltX * (OpenH0 + lift)), g.Y - P * WorldState.TiltZ * (OpenH0 + lift));
            }
            else
            {
                c0 = new Vector2(g.X - P * WorldState.TiltX * (OpenH1 + lift), g.Y + P * (OpenS0 - WorldState.TiltZ * (OpenH1 + lift)));
                c1 = new Vector2(g.X - P * WorldState.TiltX * (OpenH0 + lift), g.Y + P * (OpenS1 - WorldState.TiltZ * (OpenH0 + lift)));
            }
            return new Rectangle((int)Math.Floor(c0.X), (int)Math.Floor(c0.Y), (int)Math.Ceiling(c1.X - c0.X), (int)Math.Ceiling(c1.Y - c0.Y));
        }

        /// <summary>
        /// Makes the wall sprites for the tile size: per orientation a white band a full story high (tinted as it is
        /// drawn), the same band with a window's opening cut, and the window (a wooden frame round the opening, glass
        /// in it), each in the same box.
        /// </summary>
        private void MakePieces()
        {
            var s = World.State;
            float P = s.TilePx;
            float H = WorldState.StoryHeight;
            Pieces = new Piece[2];
            for (int o = 0; o < 2; o++)
            {
                var anchor = new Point((int)Math.Ceiling(WorldState.TiltX * H * P), (int)Math.Ceiling(WorldState.TiltZ * H * P));
                int w = o == 0 ? anchor.X + (int)Math.Ceiling(P) + 1 : anchor.X + 1;
                int h = o == 0 ? anchor.Y + 1 : anchor.Y + (int)Math.Ceiling(P) + 1;
                var plain = new Color[w * h];
                var own = new Color[w * h];
                var win = new Color[w * h];
                // One pixel's worth of the wall's length and height: the frame's width.
                float ds = 1.2f / P, dh = 1.2f / ((o == 0 ? WorldState.TiltZ : WorldState.TiltX) * P);
                var g = new Point(anchor.X, anchor.Y);
                var frame = new Color(110, 72, 38);
                var glass = new Color(150, 200, 235);
                for (int y = 0; y < h; y++)
                {
                    for (int x = 0; x < w; x++)
                    {
                        float ws, wh;
                        WallPoint(g, o, x + 0.5f, y + 0.5f, out ws, out wh);
                        int i = y * w + x;
                        if (ws >= 0 && ws < 1 && wh >= 0 && wh < H)
                        {
                            plain[i] = Color.White;
                            bool open = ws >= OpenS0 && ws < OpenS1 && wh >= OpenH0 && wh < OpenH1;
                            own[i] = open ? Color.Transparent : Color.White;
                        }
                        if (ws >= OpenS0 - ds && ws < OpenS1 + ds && wh >= OpenH0 - dh && wh < OpenH1 + dh)
                        {
                            bool pane = ws >= OpenS0 + ds && ws < OpenS1 - ds && wh >= OpenH0 + dh && wh < OpenH1 - dh;
                            win[i] = pane ? glass : frame;
                        }
                    }
                }
                Pieces[o] = new Piece
                {
                    Anchor = anchor,
                    Plain = new SPRFrame(plain, w, h),
                    Own = new SPRFrame(own, w, h),
                    Win = new SPRFrame(win, w, h)
                };
            }
            PiecesPx = P;
        }

        // ---- roofs ----

        /// <summary>Roof mode: a roof over each room of the story, at the walls' top, in the lot's roof style; its ridge
        /// along the room's longer side, raised by the pitch, the half towards the camera shaded.</summary>
        private void DrawRoofs(SpriteBatch batch, sbyte level, float floorH)
        {
            var arch = Vm.Context.Architecture;
            var color = PatternColor((int)arch.RoofStyle + 3, 0.6f);
            float top = floorH + WorldState.StoryHeight;
            foreach (var info in Vm.Context.RoomInfo)
            {
                var room = info.Room;
                if (room.IsOutside || room.Floor != level - 1 || room.RoomID == 0) continue;
                var r = room.Bounds;
                var eaves = TileRect(r.X, r.Y, 1, top);
                var far = TileRect(r.Right - 1, r.Bottom - 1, 1, top);
                var box = Rectangle.Union(eaves, far);
                Fill(batch, box, color);
                bool alongX = r.Width >= r.Height;
                float rise = arch.RoofPitch * (alongX ? r.Height : r.Width) / 2f;
                Vector2 a, b;
                if (alongX) { a = new Vector2(r.X, r.Y + r.Height / 2f); b = new Vector2(r.Right, r.Y + r.Height / 2f); }
                else { a = new Vector2(r.X + r.Width / 2f, r.Y); b = new Vector2(r.X + r.Width / 2f, r.Bottom); }
                var sa = World.State.TileToScreen(a.X, a.Y, top + rise);
                var sb = World.State.TileToScreen(b.X, b.Y, top + rise);
                var ridge = new Rectangle((int)Math.Min(sa.X, sb.X), (int)Math.Min(sa.Y, sb.Y), (int)Math.Abs(sb.X - sa.X) + 3, (int)Math.Abs(sb.Y - sa.Y) + 3);
                // The slope facing the camera: from the ridge to the near eaves.
                var near = Math.Abs(sb.X - sa.X) > Math.Abs(sb.Y - sa.Y)
                    ? new Rectangle(box.X, ridge.Y, box.Width, box.Bottom - ridge.Y)
                    : new Rectangle(ridge.X, box.Y, box.Right - ridge.X, box.Height);
                Fill(batch, Rectangle.Intersect(near, box), Color.Lerp(color, Color.Black, 0.15f));
                Fill(batch, ridge, Color.Lerp(color, Color.Black, 0.45f));
                World.AddPick(box, 0);
            }
        }

        private void Fill(SpriteBatch batch, Rectangle r, Color c)
        {
            if (r.Width > 0 && r.Height > 0) batch.Draw(Pixel, r, c);
        }

        private void Box(SpriteBatch batch, Vector2 at, int w, int h, Color c)
        {
            batch.Draw(Pixel, new Rectangle((int)at.X, (int)at.Y, w, h), c);
        }
    }
}
