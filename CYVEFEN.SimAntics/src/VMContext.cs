using System;
using System.Collections.Generic;
using System.Linq;
using CYVEFEN.Content;
using CYVEFEN.Files.Formats.IFF.Chunks;
using CYVEFEN.LotView;
using CYVEFEN.LotView.Components;
using CYVEFEN.LotView.Model;
using CYVEFEN.SimAntics.Entities;
using CYVEFEN.SimAntics.Model;
using CYVEFEN.SimAntics.Model.TSOPlatform;

namespace CYVEFEN.SimAntics
{
    /// <summary>
    /// What the simulation runs in: the lot's architecture and rooms, the clock, object lookups,
    /// the random stream and object creation.
    /// </summary>
    public class VMContext
    {
        public VM VM;
        public VMClock Clock = new VMClock();
        public VMArchitecture Architecture;
        public Blueprint Blueprint;
        public VMObjectQueries ObjectQueries;
        public VMRoomInfo[] RoomInfo = new VMRoomInfo[] { new VMRoomInfo { Room = new VMRoom { IsOutside = true } } };
        /// <summary>Rooms of each tile per story (0 = none).</summary>
        public VMRoomMap[] RoomMaps;
        private int RoomsVersion = -1;
        public ulong RandomSeed = 0x5DEECE66DUL;
        /// <summary>Object heights by GUID (the top of a surface above its base).</summary>
        public static Dictionary<uint, short> PellenorHeights = new Dictionary<uint, short>();
        /// <summary>Lifts asked for a group's next placement.</summary>
        public static Dictionary<VMMultitileGroup, short> PellenorAsked = new Dictionary<VMMultitileGroup, short>();
        public static bool PellenorSpill;
        /// <summary>How near (tiles) a light spills to ("spill.near").</summary>
        public static float PellenorSpillNear = 5f;
        /// <summary>The lot's view, when it has one.</summary>
        public World World;

        public VMContext(VM vm)
        {
            VM = vm;
            ObjectQueries = new VMObjectQueries(this);
        }

        /// <summary>A number in 0..max-1 from the lot's deterministic random stream.</summary>
        public ulong NextRandom(ulong max)
        {
            if (max == 0) return 0;
            RandomSeed = (RandomSeed * 0x5DEECE66DUL + 0xBUL) & ((1UL << 48) - 1);
            return (RandomSeed >> 16) % max;
        }

        public static short PellenorLiftOf(VMEntity e)
        {
            short h;
            var guid = e?.Object?.OBJ?.GUID ?? 0;
            return PellenorHeights.TryGetValue(guid, out h) ? h : (short)0;
        }

        /// <summary>
        /// Whether an object may stand lifted off the floor: a loose single-tile object (not a
        /// sim, not held in a slot), as only those can stand on a surface.
        /// </summary>
        public static bool PellenorMayLift(VMEntity e)
        {
            return e is VMGameObject && !e.Dead && e.Container == null
                && (e.MultitileGroup == null || e.MultitileGroup.Objects.Count <= 1);
        }

        public static void PellenorAsk(VMMultitileGroup g, short lift)
        {
            if (g == null) return;
            if (lift == short.MinValue) PellenorAsked.Remove(g);
            else PellenorAsked[g] = lift;
        }

        public ushort GetRoomAt(LotTilePos pos)
        {
            if (RoomMaps == null || Architecture == null || pos == LotTilePos.OUT_OF_WORLD) return 0;
            int tx = pos.TileX, ty = pos.TileY;
            if (tx < 0 || ty < 0 || tx >= Architecture.Width || ty >= Architecture.Height || pos.Level < 1 || pos.Level > RoomMaps.Length) return 0;
            return (ushort)RoomMaps[pos.Level - 1].Map[ty * Architecture.Width + tx];
        }

        /// <summary>
        /// Rebuilds the rooms when the walls changed: per story, tiles joined without a tile-edge
        /// wall between them make one room (the one holding the corner tile is that story's
        /// outside), rooms meeting across a fence are adjacent, and then the quarter walls split
        /// them further (PellenorQuarterRooms.Split).
        /// </summary>
        public void UpdateRooms()
        {
            var arch = Architecture;
            if (arch == null || arch.Version == RoomsVersion) return;
            RoomsVersion = arch.Version;
            int w = arch.Width, h = arch.Height;
            var rooms = new List<VMRoom> { new VMRoom() };
            RoomMaps = new VMRoomMap[arch.Stories];
            for (int f = 0; f < arch.Stories; f++)
            {
                var map = new VMRoomMap(w, h);
                var walls = arch.Walls[f];
                int first = rooms.Count;
                var stack = new Stack<int>();
                for (int start = 0; start < w * h; start++)
                {
                    if (map.Map[start] != 0) continue;
                    var room = new VMRoom { RoomID = (ushort)rooms.Count, Floor = (sbyte)f, IsOutside = rooms.Count == first };
                    room.LightBaseRoom = room.RoomID;
                    rooms.Add(room);
                    int x0 = w, y0 = h, x1 = 0, y1 = 0, area = 0;
                    map.Map[start] = room.RoomID;
                    stack.Push(start);
                    while (stack.Count > 0)
                    {
                        int i = stack.Pop(), x = i % w, y = i / w;
                        area++;
                        x0 = Math.Min(x0, x); y0 = Math.Min(y0, y); x1 = Math.Max(x1, x); y1 = Math.Max(y1, y);
                        // A step to the east crosses the TopLeft wall of the tile east of here,
                        // a step to the south the TopRight wall of the tile south of here.
                        Step(map, walls, stack, room.RoomID, x + 1, y, x + 1 < w && (walls[i + 1].Segments & WallSegments.TopLeft) != 0, w, h);
                        Step(map, walls, stack, room.RoomID, x - 1, y, (walls[i].Segments & WallSegments.TopLeft) != 0, w, h);
                        Step(map, walls, stack, room.RoomID, x, y + 1, y + 1 < h && (walls[i + w].Segments & WallSegments.TopRight) != 0, w, h);
                        Step(map, walls, stack, room.RoomID, x, y - 1, (walls[i].Segments & WallSegments.TopRight) != 0, w, h);
                    }
                    room.Bounds = new Microsoft.Xna.Framework.Rectangle(x0, y0, x1 - x0 + 1, y1 - y0 + 1);
                    room.Area = (ushort)Math.Min(ushort.MaxValue, area);
                }
                // Rooms parted only by a fence (a wall of any style but 1) stay adjacent.
                for (int i = 0; i < w * h; i++)
                {
                    ushort a = (ushort)map.Map[i];
                    if (i % w + 1 < w && walls[i + 1].TopLeftStyle != 1) Adjoin(rooms, a, (ushort)map.Map[i + 1]);
                    if (i + w < w * h && walls[i + w].TopRightStyle != 1) Adjoin(rooms, a, (ushort)map.Map[i + w]);
                }
                PellenorQuarterRooms.Split(map, walls, rooms, first, (sbyte)f, this);
                RoomMaps[f] = map;
            }
            RoomInfo = rooms.Select(r => new VMRoomInfo { Room = r }).ToArray();
        }

        private static void Adjoin(List<VMRoom> rooms, ushort a, ushort b)
        {
            if (a == b) return;
            rooms[a].AdjRooms.Add(b);
            rooms[b].AdjRooms.Add(a);
        }

        private static void Step(VMRoomMap map, WallTile[] walls, Stack<int> stack, ushort room, int x, int y, bool blocked, int w, int h)
        {
            if (blocked || x < 0 || y < 0 || x >= w || y >= h || map.Map[y * w + x] != 0) return;
            map.Map[y * w + x] = room;
            stack.Push(y * w + x);
        }

        public ushort GetObjectRoom(VMEntity e)
        {
            return e == null ? (ushort)0 : GetRoomAt(e.Position);
        }

        public bool CheckWallValid(LotTilePos pos, WallTile wall)
        {
            if (Architecture == null) return false;
            var cur = Architecture.GetWall(pos.TileX, pos.TileY, pos.Level);
            // A wall segment that an object hangs on can't be taken away.
            return (cur.OccupiedWalls & ~wall.Segments) == 0;
        }

        public bool CheckFloorValid(LotTilePos pos, FloorTile floor)
        {
            if (Architecture == null) return false;
            if (pos.Level <= 1 || floor.Pattern == 0) return true;
            return Architecture.Supported[pos.Level - 1][pos.TileY * Architecture.Width + pos.TileX];
        }

        public bool CheckSlopeValid(LotTilePos pos)
        {
            // No wall or floor above ground may stand on a corner step of more than 10 units.
            var t = Architecture?.Terrain;
            if (t == null) return false;
            int x = pos.TileX, y = pos.TileY;
            if (x < 0 || y < 0 || x + 1 >= t.Width || y + 1 >= t.Height) return true;
            short a = t.Heights[y * t.Width + x], b = t.Heights[y * t.Width + x + 1];
            short c = t.Heights[(y + 1) * t.Width + x], d = t.Heights[(y + 1) * t.Width + x + 1];
            return Math.Max(Math.Max(a, b), Math.Max(c, d)) - Math.Min(Math.Min(a, b), Math.Min(c, d)) <= 10;
        }

        /// <summary>Door spans on the quarter grid: {axis, line, from, to} in 1/16 tiles.</summary>
        public IEnumerable<int[]> PellenorQuarterDoors(sbyte level)
        {
            var list = new List<int[]>();
            foreach (var e in VM.Entities)
            {
                if (e.Dead || e.Position == LotTilePos.OUT_OF_WORLD || e.Position.Level != level) continue;
                var arch = Architecture;
                var w = arch.GetWall(e.Position.TileX, e.Position.TileY, level);
                if ((w.OccupiedWalls & WallSegments.TopLeft) != 0)
                    list.Add(new[] { 1, e.Position.TileX * 16, e.Position.TileY * 16, e.Position.TileY * 16 + 16 });
                if ((w.OccupiedWalls & WallSegments.TopRight) != 0)
                    list.Add(new[] { 0, e.Position.TileY * 16, e.Position.TileX * 16, e.Position.TileX * 16 + 16 });
            }
            return list;
        }

        public VMMultitileGroup CreateObjectInstance(uint guid, LotTilePos pos, Direction dir)
        {
            return CreateObjectInstance(guid, pos, dir, false);
        }

        /// <summary>
        /// Makes an object (or a sim for TEMPLATE_PERSON) from content, gives it an id and places
        /// it; null when the GUID is unknown or the place is taken.
        /// </summary>
        public VMMultitileGroup CreateObjectInstance(uint guid, LotTilePos pos, Direction dir, bool ghostImage)
        {
            var obj = Content.Content.Get()?.WorldObjects?.Get(guid);
            if (obj == null && guid != VMAvatar.TEMPLATE_PERSON) return null;
            // A sim needs no content file of its own.
            if (obj == null) obj = new GameObject { GUID = guid, OBJ = new OBJD { GUID = guid, ChunkLabel = "Sim" } };
            return CreateObjectInstance(obj, pos, dir, ghostImage);
        }

        /// <summary>Makes one object (a sim for TEMPLATE_PERSON) of a content object and places it.</summary>
        public VMMultitileGroup CreateObjectInstance(GameObject obj, LotTilePos pos, Direction dir, bool ghostImage)
        {
            uint guid = obj.OBJ?.GUID ?? obj.GUID;
            VMEntity e = guid == VMAvatar.TEMPLATE_PERSON ? (VMEntity)new VMAvatar(obj) : new VMGameObject(obj);
            if (e is VMGameObject) e.PlatformState = new VMTSOObjectState();
            // How the lot view shows it: where it is drawn, and the view's switches for it (a tool's ghost, a hidden box).
            if (e is VMGameObject) e.WorldUI = new ObjectComponent();
            if (e.Name == "" && e is VMAvatar) e.Name = "Sim";
            e.GhostImage = ghostImage;
            var group = new VMMultitileGroup { Name = e.Name, Price = obj?.OBJ?.Price ?? 0 };
            group.AddObject(e);
            VM.AddEntity(e);
            if (pos != LotTilePos.OUT_OF_WORLD && e.SetPosition(pos, dir, this).Status != VMPlacementError.Success)
            {
                e.Delete(true, this);
                return null;
            }
            e.Direction = dir;
            return group;
        }
    }
}
