using System;
using System.Collections.Generic;
using CYVEFEN.LotView.Model;
using Microsoft.Xna.Framework;

namespace CYVEFEN.SimAntics.Model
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
