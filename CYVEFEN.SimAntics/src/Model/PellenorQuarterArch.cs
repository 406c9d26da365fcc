using System;

namespace CYVEFEN.SimAntics.Model
{
    /// <summary>
    /// The quarter-tile wall grid: a tile's 32 edge bits are its horizontal quarter edges
    /// (bit row*4+col, along the top of that quarter cell) and its vertical ones (bit
    /// 16+col*4+row, along the left of that cell).
    /// </summary>
    public static class PellenorQuarterArch
    {
        public static int EdgeBit(int axis, int a, int b)
        {
            return axis * 16 + a * 4 + b;
        }

        /// <summary>The quarter-grid corner where a tile's edge bit starts, and its axis.</summary>
        public static void EdgeStart(int tx, int ty, int bit, out int x4, out int y4, out int axis)
        {
            axis = bit >> 4;
            int a = (bit >> 2) & 3, b = bit & 3;
            x4 = tx * 4 + (axis == 0 ? b : a);
            y4 = ty * 4 + (axis == 0 ? a : b);
        }

        private static bool Edge(VMArchitecture arch, sbyte level, int qx, int qy, int axis)
        {
            var q = arch.PellenorQWalls?[level - 1];
            if (q == null || qx < 0 || qy < 0) return false;
            int cx = qx >> 2, cy = qy >> 2;
            if (cx >= arch.Width || cy >= arch.Height) return false;
            int bit = axis == 0 ? EdgeBit(0, qy & 3, qx & 3) : EdgeBit(1, qx & 3, qy & 3);
            return (q[cy * arch.Width + cx].Mask & (1u << bit)) != 0;
        }

        /// <summary>
        /// Whether a straight line between two points (1/16-tile units) crosses a quarter wall
        /// of the level. Each quarter line the segment crosses is tested where it crosses it.
        /// </summary>
        public static bool LineHits(VMArchitecture arch, sbyte level, short x1, short y1, short x2, short y2, object extra)
        {
            if (arch == null || level < 1 || level > arch.Stories) return false;
            double dx = x2 - x1, dy = y2 - y1;
            // Vertical quarter lines (x = 4k) crossed by the segment.
            for (int gx = (int)Math.Ceiling(Math.Min(x1, x2) / 4.0); gx * 4 <= Math.Max(x1, x2) && dx != 0; gx++)
            {
                double t = (gx * 4 - x1) / dx;
                if (t <= 0 || t >= 1) continue;
                double y = y1 + dy * t;
                if (Edge(arch, level, gx, (int)Math.Floor(y / 4), 1)) return true;
            }
            for (int gy = (int)Math.Ceiling(Math.Min(y1, y2) / 4.0); gy * 4 <= Math.Max(y1, y2) && dy != 0; gy++)
            {
                double t = (gy * 4 - y1) / dy;
                if (t <= 0 || t >= 1) continue;
                double x = x1 + dx * t;
                if (Edge(arch, level, (int)Math.Floor(x / 4), gy, 0)) return true;
            }
            return false;
        }
    }
}
