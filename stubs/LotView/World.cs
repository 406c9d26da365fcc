// Stands in for the lot renderer's world (the lot's view), a host that is not rebuilt here: its camera (State), the
// tile under a screen point, and object picking from what the last draw put where. The client's plain drawer lays the
// view out in State and registers each thing it draws, in draw order (AddPick), so the topmost one drawn at a point
// is the one picked there, as an ID buffer would give.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CYVEFEN.LotView
{
    public class World
    {
        public WorldState State = new WorldState();

        private List<Pick> Picks = new List<Pick>();

        /// <summary>One drawn thing: its screen box, its object ID (0 for what hides things behind it, as a wall does)
        /// and, for a shape that does not fill its box, which screen points it covers.</summary>
        private class Pick
        {
            public Rectangle Area;
            public short ObjectID;
            public Func<int, int, bool> Covers;
        }

        /// <summary>Forgets what was drawn: a new draw begins.</summary>
        public void ClearPicks()
        {
            Picks.Clear();
        }

        /// <summary>Records a thing just drawn over the ones before it.</summary>
        public void AddPick(Rectangle area, short objectID, Func<int, int, bool> covers = null)
        {
            Picks.Add(new Pick { Area = area, ObjectID = objectID, Covers = covers });
        }

        /// <summary>The ID of the object drawn topmost at the screen point in the last draw, 0 when none is.</summary>
        public short GetObjectIDAtScreenPos(int x, int y, GraphicsDevice gd)
        {
            for (int i = Picks.Count - 1; i >= 0; i--)
            {
                var p = Picks[i];
                if (!p.Area.Contains(x, y) || (p.Covers != null && !p.Covers(x, y))) continue;
                return p.ObjectID;
            }
            return 0;
        }

        /// <summary>The tile coordinates (fractions within the tile) of the floor of a story (-1: the one shown) drawn at
        /// the screen point.</summary>
        public Vector2 EstTileAtPosWithScroll(Vector2 pos, sbyte level = -1)
        {
            if (level < 1) level = State.Level;
            return State.ScreenToTile(pos, WorldState.FloorHeight(level));
        }
    }
}
