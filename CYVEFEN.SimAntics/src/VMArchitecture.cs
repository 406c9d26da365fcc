using System;
using System.Collections.Generic;
using CYVEFEN.LotView.Model;
using CYVEFEN.SimAntics.Model;
using Microsoft.Xna.Framework;

namespace CYVEFEN.SimAntics
{
    /// <summary>
    /// The lot's walls, floors and terrain per story, with the quarter-tile layers and every
    /// player's undo history.
    /// </summary>
    public class VMArchitecture
    {
        public int Width, Height, Stories;
        public VMContext Context;
        public WallTile[][] Walls;
        public FloorTile[][] Floors;
        public List<int>[] WallsAt;
        public bool[][] Supported;
        public VMArchitectureTerrain Terrain;
        public bool DisableClip;
        public bool RealMode = true;
        public ushort[][] PellenorQFloors;
        public PellenorQWall[][] PellenorQWalls;
        public PellenorQWall[][] PellenorShownQWalls;
        public WallTile[][] PellenorDecorWalls { get; set; }
        public int PellenorQVersion;
        public bool PellenorRefused;
        public Dictionary<uint, PellenorArchUndo.History> PellenorHistory = new Dictionary<uint, PellenorArchUndo.History>();
        /// <summary>Bumped on every wall or floor change, so rooms and views know to rebuild.</summary>
        public int Version;
        /// <summary>The lot's roof: its style and pitch (VMNetSetRoofCmd).</summary>
        public uint RoofStyle;
        public float RoofPitch;
        /// <summary>The time of day the lot is lit for, as a fraction of the day (SetTimeOfDay).</summary>
        public double TimeOfDay;
        /// <summary>A time of day (fraction of the day) that SetTimeOfDay uses instead of the clock; -1 = off.</summary>
        public static double PellenorTimeOverride = -1;
        /// <summary>
        /// Switches of the view's build try-out ("build.preview.narrow", "build.preview.light"):
        /// rebuild only what the held tool changes, and redo the light at each try-out step.
        /// </summary>
        public static bool PellenorNarrow = true;
        public static bool PellenorTryLight;

        public VMArchitecture(int width, int height, int stories, VMContext context)
        {
            Width = width;
            Height = height;
            Stories = stories;
            Context = context;
            Walls = new WallTile[stories][];
            Floors = new FloorTile[stories][];
            WallsAt = new List<int>[stories];
            Supported = new bool[stories][];
            PellenorQFloors = new ushort[stories][];
            PellenorQWalls = new PellenorQWall[stories][];
            PellenorShownQWalls = PellenorQWalls;
            for (int i = 0; i < stories; i++)
            {
                Walls[i] = new WallTile[width * height];
                Floors[i] = new FloorTile[width * height];
                WallsAt[i] = new List<int>();
                Supported[i] = new bool[width * height];
                PellenorQFloors[i] = new ushort[width * height];
                PellenorQWalls[i] = new PellenorQWall[width * height];
            }
            Terrain = new VMArchitectureTerrain(width, height);
        }

        private bool Inside(int x, int y, int level)
        {
            return x >= 0 && y >= 0 && x < Width && y < Height && level >= 1 && level <= Stories;
        }

        public WallTile GetWall(short x, short y, sbyte level)
        {
            return Inside(x, y, level) ? Walls[level - 1][y * Width + x] : new WallTile();
        }

        public void SetWall(short x, short y, sbyte level, WallTile wall)
        {
            if (!Inside(x, y, level)) return;
            int i = y * Width + x;
            Walls[level - 1][i] = wall;
            var at = WallsAt[level - 1];
            bool any = wall.Segments != 0;
            if (any && !at.Contains(i)) at.Add(i);
            else if (!any) at.Remove(i);
            Version++;
        }

        public FloorTile GetFloor(short x, short y, sbyte level)
        {
            return Inside(x, y, level) ? Floors[level - 1][y * Width + x] : new FloorTile();
        }

        public bool SetFloor(short x, short y, sbyte level, FloorTile floor, bool force)
        {
            if (!Inside(x, y, level)) return false;
            if (!force && level > 1 && floor.Pattern != 0 && !Supported[level - 1][y * Width + x]) return false;
            Floors[level - 1][y * Width + x] = floor;
            Version++;
            return true;
        }

        /// <summary>
        /// The floor pattern under a position in 1/16 tiles (0 = no floor): the pattern of the
        /// tile it lies on.
        /// </summary>
        public ushort GetPreciseFloor(LotTilePos pos)
        {
            return GetFloor(pos.TileX, pos.TileY, pos.Level).Pattern;
        }

        /// <summary>
        /// Sets the time of day the lot is lit for: the override when one is set, else the VM
        /// clock's game minute within its day.
        /// </summary>
        public void SetTimeOfDay()
        {
            if (PellenorTimeOverride >= 0) TimeOfDay = PellenorTimeOverride;
            else TimeOfDay = ((Context?.Clock.Minutes ?? 0) % 1440) / 1440.0;
        }

        public void SetTerrainHeight(short x, short y, short h)
        {
            if (x >= 0 && y >= 0 && x < Terrain.Width && y < Terrain.Height) Terrain.Heights[y * Terrain.Width + x] = h;
            Version++;
        }

        public void SetTerrainGrass(short x, short y, byte g)
        {
            if (x >= 0 && y >= 0 && x < Terrain.Width && y < Terrain.Height) Terrain.GrassState[y * Terrain.Width + x] = g;
        }

        /// <summary>Quarter walls or floors changed: bump the version the views and rooms follow.</summary>
        public void PellenorQChanged(bool walls)
        {
            PellenorQVersion++;
            if (walls) Version++;
        }

        /// <summary>
        /// Whether a straight line between two tile centres crosses a tile-edge wall (walking the
        /// tiles it passes with a DDA step).
        /// </summary>
        public bool RaycastWall(Point from, Point to, sbyte level)
        {
            int x = from.X, y = from.Y;
            int dx = Math.Abs(to.X - x), dy = Math.Abs(to.Y - y);
            int sx = Math.Sign(to.X - x), sy = Math.Sign(to.Y - y);
            int err = dx - dy;
            while (x != to.X || y != to.Y)
            {
                int e2 = 2 * err;
                if (e2 > -dy)
                {
                    // Crossing the edge between x and x + sx: the TopLeft wall of the larger x.
                    int ex = sx > 0 ? x + 1 : x;
                    if ((GetWall((short)ex, (short)y, level).Segments & WallSegments.TopLeft) != 0) return true;
                    err -= dy;
                    x += sx;
                }
                if (x == to.X && y == to.Y) break;
                if (e2 < dx)
                {
                    int ey = sy > 0 ? y + 1 : y;
                    if ((GetWall((short)x, (short)ey, level).Segments & WallSegments.TopRight) != 0) return true;
                    err += dx;
                    y += sy;
                }
            }
            return false;
        }
    }
}
