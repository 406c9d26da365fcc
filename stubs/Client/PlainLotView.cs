// Stands in for the lot renderer (the world view of the lot's architecture, objects and avatars), a host that is not
// rebuilt here. It draws the VM's lot plainly from above: tiles by room, walls, and each object and sim as a box with
// its name, in text from a DejaVu font (Debian's fonts-dejavu-core) through FontStashSharp.
using System;
using System.IO;
using System.Linq;
using CYVEFEN.LotView.Model;
using CYVEFEN.SimAntics;
using FontStashSharp;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CYVEFEN.Client.Rendering
{
    public class PlainLotView
    {
        private VM Vm;
        private Texture2D Pixel;
        private FontSystem Fonts;

        public PlainLotView(VM vm)
        {
            Vm = vm;
        }

        public void Draw(SpriteBatch batch)
        {
            var gd = batch.GraphicsDevice;
            if (Pixel == null)
            {
                Pixel = new Texture2D(gd, 1, 1);
                Pixel.SetData(new[] { Color.White });
                Fonts = CYVEFEN.Client.UI.Framework.TextStyle.Fonts;
            }
            var arch = Vm.Context.Architecture;
            var small = Fonts.GetFont(12);
            var big = Fonts.GetFont(18);
            var view = gd.Viewport;
            int top = 40;
            int tile = Math.Max(4, Math.Min((view.Width - 20) / arch.Width, (view.Height - top - 10) / arch.Height));
            var origin = new Vector2((view.Width - tile * arch.Width) / 2, top);
            batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp);

            for (short y = 0; y < arch.Height; y++)
            {
                for (short x = 0; x < arch.Width; x++)
                {
                    var room = Vm.Context.GetRoomAt(LotTilePos.FromBigTile(x, y, 1));
                    bool outside = room >= Vm.Context.RoomInfo.Length || Vm.Context.RoomInfo[room].Room.IsOutside;
                    var c = outside ? new Color(70, 120, 60) : new Color(190, 170, 130);
                    if ((x + y) % 2 == 0) c = Color.Lerp(c, Color.Black, 0.08f);
                    Box(batch, origin + new Vector2(x, y) * tile, tile, tile, c);
                }
            }
            for (short y = 0; y < arch.Height; y++)
            {
                for (short x = 0; x < arch.Width; x++)
                {
                    var w = arch.GetWall(x, y, 1);
                    var at = origin + new Vector2(x, y) * tile;
                    if ((w.Segments & WallSegments.TopLeft) != 0) Box(batch, at - new Vector2(2, 0), 4, tile, new Color(60, 50, 45));
                    if ((w.Segments & WallSegments.TopRight) != 0) Box(batch, at - new Vector2(0, 2), tile, 4, new Color(60, 50, 45));
                }
            }
            var shown = Vm.Entities.Where(e => !e.Dead && e.Position != LotTilePos.OUT_OF_WORLD && e.Position.Level == 1)
                .OrderBy(e => e is VMAvatar ? 2 : e.Container != null ? 1 : 0).ToList();
            // Boxes first, then every name, so no box hides a name.
            for (int pass = 0; pass < 2; pass++)
            {
                foreach (var e in shown)
                {
                    var at = origin + new Vector2(e.Position.x, e.Position.y) * (tile / 16f);
                    bool sim = e is VMAvatar;
                    // What an object holds (a plate on a table) is a smaller box on it, named below like a sim.
                    bool held = e.Container != null;
                    int inset = sim ? tile / 4 : held ? tile / 3 : 3;
                    if (pass == 0)
                    {
                        var fill = sim ? (e.PersistID != 0 ? new Color(60, 110, 220) : new Color(220, 120, 40)) : new Color(235, 235, 235);
                        Box(batch, at + new Vector2(inset, inset), tile - 2 * inset, tile - 2 * inset, Color.Black);
                        Box(batch, at + new Vector2(inset + 1, inset + 1), tile - 2 * inset - 2, tile - 2 * inset - 2, fill);
                        continue;
                    }
                    var size = small.MeasureString(e.Name);
                    // Objects are named above their box, sims below theirs, so a worker by his post is read apart from it.
                    var label = at + new Vector2(tile / 2f - size.X / 2, sim || held ? tile - inset : -size.Y - 2);
                    Box(batch, label - new Vector2(2, 0), (int)size.X + 4, (int)size.Y + 2, new Color(0, 0, 0, 160));
                    batch.DrawString(small, e.Name, label, sim ? Color.Yellow : Color.White);
                }
            }

            var me = Vm.GetAvatarByPersist(Vm.MyUID);
            var staff = Vm.Entities.Count(e => e is VMAvatar && e.PersistID == 0 && !e.Dead);
            batch.DrawString(big, "Community lot   tick " + Vm.Scheduler.CurrentTickID + "   minute " + Vm.Context.Clock.Minutes
                + "   " + (me?.Name ?? "") + " $" + (me?.AvatarState.Budget.Value ?? 0) + "   staff " + staff, new Vector2(10, 10), Color.White);
            batch.End();
        }

        private void Box(SpriteBatch batch, Vector2 at, int w, int h, Color c)
        {
            batch.Draw(Pixel, new Rectangle((int)at.X, (int)at.Y, w, h), c);
        }
    }
}
