using System;
using System.Collections.Generic;
using System.Linq;
using CYVEFEN.Client.UI.Controls.Catalog;
using CYVEFEN.Client.UI.Screens;
using CYVEFEN.Common.Rendering.Framework;
using CYVEFEN.Common.Rendering.Framework.Model;
using CYVEFEN.LotView;
using CYVEFEN.LotView.Model;
using CYVEFEN.SimAntics;
using CYVEFEN.SimAntics.Model;
using CYVEFEN.SimAntics.Model.TSOPlatform;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace CYVEFEN.Client.UI.Panels.LotControls
{
    public class PellenorEyedropper
    {
        private readonly UILotControl Lot;
        public bool Active;
        public Action<VMEntity> Callback;
        public bool SkipUp;
        private int PickedAt = 0;

        // True while a pick is being made for hiding
        public bool PickingForHide => Active && Callback != null;

        // One pick at a time.
        public void StartWith(Action<VMEntity> cb)
        {
            // Ending a running pick first drops its callback before a new one is set.
            if (Active) Stop();
            if (Lot.ActiveEntity == null) return;
            // Whatever the cursor holds is dropped first, or Update would see it and stop the pick
            // at once.
            LetGo();
            Callback = cb;
            Active = true;
            PellenorUI.Toast(PellenorLive.S("hide.pick.note", "Click a thing to hide it or show it again"));
        }

        // The click that ended the pick. Swallow its release as well if it comes soon after, so the build
        // cursor under it does not act on it.
        public bool TakeRelease()
        {
            int d = Environment.TickCount - PickedAt;
            // Reads as (SkipUp && d < 1500) || (d >= 0 && d < 60). A release within 60 ms of a
            // pick is always eaten; up to 1500 ms only when the button was held at the click.
            // SkipUp is cleared so only one release is ever eaten.
            bool eat = SkipUp && d < 1500 || (d >= 0 && d < 60);
            SkipUp = false;
            return eat;
        }

        public PellenorEyedropper(UILotControl lot)
        {
            Lot = lot;
        }

        private VMTSOAvatarPermissions Rights()
        {
            // A non-avatar or an avatar with no state counts as Visitor.
            return (Lot.ActiveEntity as VMAvatar)?.AvatarState?.Permissions ?? VMTSOAvatarPermissions.Visitor;
        }

        public void Toggle()
        {
            if (Active) { Stop(); return; }
            if (Lot.ActiveEntity == null) return;
            if (Lot.vm?.TSOState?.Bills?.RepoActive == true)
            {
                // The build tools are the same locked-off set repair mode locks, and they are what this puts
                // back in the cursor's hand - so the lot would be half live.
                PellenorUI.Toast(PellenorLive.S("pick.note.repo", "Not while the Repo Man is here"));
                return;
            }
            // The check relies on the permission values being ordered by rank.
            if (Rights() < VMTSOAvatarPermissions.Roommate)
            {
                PellenorUI.Toast(PellenorLive.S("pick.note.rights", "Only the people who live here can use the catalogue"));
                return;
            }
            // Same as in StartWith: drop what the cursor holds before going active.
            LetGo();
            Active = true;
            PellenorUI.Toast(PellenorLive.S("pick.note.on", "Click a thing, a wall or a floor to find it in the catalogue"));
        }

        public void Stop()
        {
            Active = false;
            Callback = null;
            // The cursor is reset only while it is the eyedropper one, so another tool's cursor is
            // left as it is. Failures here are ignored.
            try { if (GameFacade.Cursor.CurrentCursor == CursorType.Pellenor) GameFacade.Cursor.SetCursor(CursorType.Normal); } catch (Exception) { }
        }

        private void LetGo()
        {
            // Failures while letting go are swallowed so the pick still starts.
            try
            {
                if (Lot.ObjectHolder?.Holding != null) Lot.ObjectHolder.PellenorDrop();
                if (Lot.CustomControl != null) { Lot.CustomControl.Release(); Lot.CustomControl = null; }
                (CYVEFEN.Client.GameFacade.Screens.CurrentUIScreen as CoreGameScreen)?.ucp?.PellenorUnpick();
            }
            catch (Exception) { }
        }

        public void Update(UpdateState state)
        {
            if (!Active) return;
            if (state.NewKeys.Contains(Keys.Escape) || Lot.ActiveEntity == null) { Stop(); return; }
            // Stop if something else took hold of the cursor
            if (Lot.ObjectHolder?.Holding != null || Lot.CustomControl != null) Stop();
        }

        public void Click(Point pt, UpdateState state)
        {
            // If the button is still down at the click, its release is eaten later by TakeRelease.
            SkipUp = state.MouseState.LeftButton == ButtonState.Pressed;
            PickedAt = Environment.TickCount;
            if (Callback != null)
            {
                // Hide mode wants the thing itself
                try
                {
                    // An id of zero or below means nothing was under the cursor.
                    var id = Lot.World.GetObjectIDAtScreenPos(pt.X, pt.Y, GameFacade.GraphicsDevice);
                    var ent = id > 0 ? Lot.vm.GetObjectById(id) : null;
                    // Callback is copied first because Stop clears it.
                    if (ent != null && !(ent is VMAvatar)) { var f = Callback; Stop(); f(ent); return; }
                }
                catch (Exception) { }
                PellenorUI.Toast(PellenorLive.S("hide.pick.none", "Nothing to hide here"), true);
                return;
            }
            try
            {
                var hit = Find(pt);
                if (hit == null) { PellenorUI.Toast(PellenorLive.S("pick.note.none", "Nothing here is in the catalogue"), true); return; }
                Show(hit.Value.Key, hit.Value.Value);
            }
            catch (Exception) { PellenorUI.Toast(PellenorLive.S("pick.note.none", "Nothing here is in the catalogue"), true); }
        }

        private KeyValuePair<int, Predicate<UICatalogElement>>? Find(Point pt)
        {
            var vm = Lot.vm;
            var world = Lot.World;
            var arch = vm.Context.Architecture;

            // Objects first, by GUID, and for multitile things by the head's GUID too
            var id = world.GetObjectIDAtScreenPos(pt.X, pt.Y, GameFacade.GraphicsDevice);
            var ent = id > 0 ? vm.GetObjectById(id) : null;
            if (ent != null && !(ent is VMAvatar))
            {
                var guids = new List<uint>();
                Action<VMEntity> add = e =>
                {
                    if (e == null) return;
                    // GUIDs are collected without duplicates, the part's own before the multitile
                    // head's, so the part's own entry wins when both are listed.
                    if (e.MasterDefinition != null && !guids.Contains(e.MasterDefinition.GUID)) guids.Add(e.MasterDefinition.GUID);
                    if (e.Object?.OBJ != null && !guids.Contains(e.Object.OBJ.GUID)) guids.Add(e.Object.OBJ.GUID);
                };
                add(ent);
                add(ent.MultitileGroup?.BaseObject);
                var cat = UICatalog.Catalog;
                foreach (var guid in guids)
                {
                    // Categories are tried in index order and the first that lists the GUID is
                    // used.
                    for (int c = 0; c < cat.Length; c++)
                    {
                        // Only categories in the catalogue, and 29 for admins
                        if (!InCatalogue(c) && !(c == 29 && Rights() >= VMTSOAvatarPermissions.Admin)) continue;
                        var g = guid;
                        Predicate<UICatalogElement> m = el =>
                            el.Special == null && el.Item.GUID == g ||
                            el.Special != null && el.Special.Control == typeof(UIPellenorRowPlacer) && el.Special.ResID == g;
                        if (cat[c].FindIndex(m) >= 0) return new KeyValuePair<int, Predicate<UICatalogElement>>(c, m);
                    }
                }
                return null;
            }

            // Walls first: the tile under a wall pick is the exterior one behind it, and carrying on would open
            // the floor painter next door.
            sbyte wlevel = world.State.Level;
            var wground = world.EstTileAtPosWithScroll(new Vector2(pt.X, pt.Y));
            var wall = FindWall(pt, wground, wlevel);
            if (wall != null) return wall;

            // Floors next, so the painter that made a floor is the one that answers
            int tileX = (int)Math.Floor(wground.X), tileY = (int)Math.Floor(wground.Y);
            // Picks off the lot edge return nothing rather than reading outside the floor grid.
            if (tileX < 0 || tileY < 0 || tileX >= arch.Width || tileY >= arch.Height) return null;
            // Precise floor positions are in sixteenths of a tile: 2.5 tiles becomes 40.
            var fir = arch.GetPreciseFloor(new LotTilePos((short)(wground.X * 16), (short)(wground.Y * 16), wlevel));
            // Zero means there is no floor to match.
            if (fir == 0) return null;
            int fp = fir;
            // Floor ids of 0xFFFE and above are looked up in category 5; all others in 9.
            return new KeyValuePair<int, Predicate<UICatalogElement>>((fir >= 0xFFFE) ? 5 : 9, el =>
                el.Special != null && el.Special.Control == typeof(UIFloorPainter) &&
                el.Special.Parameters.Count > 0 && el.Special.Parameters[0] == fp);
        }

        // The fourth picker (29) is locked off today, and falls away with the rest.
        private static bool InCatalogue(int category)
        {
            // Categories 10, 11 and anything above 20 fail this test.
            return (category >= 0 && category <= 9) || (category >= 12 && category <= 20);
        }

        private static KeyValuePair<int, Predicate<UICatalogElement>>? PellenorWallPick(ushort style, ushort pattern)
        {
            if (style == 1 || style == 255)
            {
                if (pattern != 0)
                {
                    int wp = pattern;
                    return new KeyValuePair<int, Predicate<UICatalogElement>>(8, el =>
                        el.Special != null && el.Special.Control == typeof(UIWallPainter) &&
                        el.Special.Parameters.Count > 0 && el.Special.Parameters[0] == wp);
                }
                // No design on it - the eyedropper's own stroke is exactly the move that strips one off, so
                // spraying a fresh one back on over it would put the wall straight back as it was
                return new KeyValuePair<int, Predicate<UICatalogElement>>(7, el =>
                    el.Special != null && el.Special.Control == typeof(UIWallPlacer) &&
                    el.Special.Parameters.Count > 1 && el.Special.Parameters[1] == 1);
            }
            int st = style;
            return new KeyValuePair<int, Predicate<UICatalogElement>>(7, el =>
                el.Special != null && el.Special.Control == typeof(UIWallPlacer) &&
                el.Special.Parameters.Count > 1 && el.Special.Parameters[1] == st);
        }

        private KeyValuePair<int, Predicate<UICatalogElement>>? FindWall(Point pt, Vector2 ground, sbyte level)
        {
            var vm = Lot.vm;
            var world = Lot.World;
            var arch = vm.Context.Architecture;
            var blue = vm.Context.Blueprint;
            var ray = world.State.CameraRayAtScreenPos(new Vector2(pt.X, pt.Y), level);
            // Only rays pointing clearly downward can reach the ground, so near-level or upward
            // rays find no wall.
            if (ray.Direction.Y > -0.01f) return null;

            float gt;
            // Ray parameter where it meets the ground point; tile coordinates times 3 give world
            // units. Dividing by the larger horizontal component keeps the division away from near
            // zero.
            if (Math.Abs(ray.Direction.X) > Math.Abs(ray.Direction.Z)) gt = (ground.X * 3.0f - ray.Position.X) / ray.Direction.X;
            else if (Math.Abs(ray.Direction.Z) > 0.0001f) gt = (ground.Y * 3.0f - ray.Position.Z) / ray.Direction.Z;
            else return null;

            // The drawn wall is 8.85 tall; a cut-away wall only reaches a fraction of that.
            float cutHeight = 8.85f * PellenorLive.F("pick.wall.cut", 0.12f);

            int mode = Lot.WallsMode; // 0 walls down, 1 cutaway, otherwise walls up
            int steps = 120;
            int prevIN = int.MinValue, prevIM = 0;
            int prevRN = int.MinValue, prevRM = 0;
            var qw = arch.PellenorQWalls;
            for (int i = 0; i <= steps; i++)
            {
                // Top-down: near the camera that is above the wall, and what you see first is the roof
                float wy = 8.85f * (1.0f - (float)i / steps);
                // Point on the ray at height wy above the ground hit; Direction.Y is negative, so
                // a larger wy steps back toward the camera. Sampling runs from 8.85 at i = 0 down
                // to 0 at i = 120, about 0.074 units apart.
                var p = ray.Position + ray.Direction * (gt + wy / ray.Direction.Y);

                // Crossings of the quarter-tile wall grid first
                int rn = (int)Math.Floor(p.X / 3.0f * 4f), rm = (int)Math.Floor(p.Z / 3.0f * 4f);
                // qw is indexed by level - 1, so only levels 1 to qw.Length can be read.
                if (prevRN != int.MinValue && (rn != prevRN || rm != prevRM) && qw != null && level >= 1 && level <= qw.Length)
                {
                    int dn = rn - prevRN, dm = rm - prevRM;
                    // Diagonal crossings are several wall steps at once - the wall between them is somewhere
                    // else along, and getting there will come around on a later ray
                    if (Math.Abs(dn) + Math.Abs(dm) == 1)
                    {
                        // The grid line crossed is the larger of the two cells on the axis that
                        // changed. h says which set of lines it belongs to, and pe which face the
                        // ray meets: 0 when moving forward, 1 when moving back.
                        int n = dn != 0 ? Math.Max(prevRN, rn) : prevRN;
                        int m = dm != 0 ? Math.Max(prevRM, rm) : prevRM;
                        int h = dn == 0 ? 0 : 1;
                        int pe = (dn != -1 && dm != -1) ? 0 : 1;
                        int tx = n >> 2, ty = m >> 2;
                        // Negative cells are rejected before the shift gives a tile, so the index
                        // into qw stays in range.
                        if (n >= 0 && m >= 0 && tx < arch.Width && ty < arch.Height)
                        {
                            // Mask holds 32 bits per tile, 0-15 for one set of lines and 16-31 for
                            // the other. With n = 6, m = 9 and h = 0, the bit is (9 & 3) * 4 + (6
                            // & 3) = 6 on tile (1, 2).
                            int bit = (h == 0) ? (m & 3) * 4 + (n & 3) : 16 + (n & 3) * 4 + (m & 3);
                            var qt = qw[level - 1][tx + ty * arch.Width];
                            if (((qt.Mask >> bit) & 1) != 0)
                            {
                                // Walls down cuts everything, cutaway only where the blueprint says so
                                bool cut = mode == 0;
                                if (mode == 1)
                                {
                                    // Cutaway is row-major by blueprint width; any failure reading
                                    // it counts as not cut.
                                    try { cut = blue.Cutaway != null && blue.Cutaway[ty * blue.Width + tx]; }
                                    catch (Exception) { cut = false; }
                                }
                                // The 0.05 margin lets a sample a little above the top edge still
                                // count as a hit.
                                if (wy <= (cut ? cutHeight : 8.85f) + 0.05f)
                                {
                                    return PellenorWallPick(qt.StyleOf(bit), qt.PatternOf(bit, pe));
                                }
                            }
                        }
                    }
                }
                prevRN = rn; prevRM = rm;

                int wx = (int)Math.Floor(p.X / 3.0f), wz = (int)Math.Floor(p.Z / 3.0f);
                // The first sample and samples in the same tile only record the tile; a wall can
                // only lie between two different tiles.
                if (prevIN == int.MinValue || (wx == prevIN && wz == prevIM)) { prevIN = wx; prevIM = wz; continue; }
                int dx = wx - prevIN, dz = wz - prevIM;
                // Only a step along one axis crosses exactly one wall edge; diagonal steps are
                // skipped.
                if (Math.Abs(dx) + Math.Abs(dz) == 1 && prevIN >= 0 && prevIM >= 0 && wx >= 0 && wz >= 0 &&
                    prevIN < arch.Width && prevIM < arch.Height && wx < arch.Width && wz < arch.Height)
                {
                    // Whichever of the two tiles carries the wall piece - the one on the northwest side of it
                    var wallA = arch.GetWall((short)prevIN, (short)prevIM, level);
                    var wallB = arch.GetWall((short)wx, (short)wz, level);
                    bool hasWall;
                    ushort wst; ushort wpat; int pn; int pm;
                    // A wall edge is stored on the tile to its northwest, so stepping back reads
                    // the tile just left and stepping forward reads the new one. The design comes
                    // from the face on the side the ray came from, which is stored on the tile
                    // left.
                    if (dx == -1) { hasWall = (wallA.Segments & WallSegments.TopLeft) > 0; wst = wallA.TopLeftStyle; wpat = wallA.TopLeftPattern; pn = prevIN; pm = prevIM; }
                    else if (dz == -1) { hasWall = (wallA.Segments & WallSegments.TopRight) > 0; wst = wallA.TopRightStyle; wpat = wallA.TopRightPattern; pn = prevIN; pm = prevIM; }
                    else if (dx == 1) { hasWall = (wallB.Segments & WallSegments.TopLeft) > 0; wst = wallB.TopLeftStyle; wpat = wallA.BottomRightPattern; pn = wx; pm = wz; }
                    else { hasWall = (wallB.Segments & WallSegments.TopRight) > 0; wst = wallB.TopRightStyle; wpat = wallA.BottomLeftPattern; pn = wx; pm = wz; }

                    // Style 240 does not count as a wall here
                    if (hasWall && wst == 240) hasWall = false;
                    if (hasWall)
                    {
                        // Same cut-off rule as above
                        bool cut = mode == 0;
                        if (mode == 1)
                        {
                            try { cut = blue.Cutaway != null && blue.Cutaway[pm * blue.Width + pn]; }
                            catch (Exception) { cut = false; }
                        }
                        if (wy <= (cut ? cutHeight : 8.85f) + 0.05f)
                        {
                            // Same split as PellenorWallPick above
                            if (wst == 1 || wst == 255)
                            {
                                if (wpat != 0)
                                {
                                    int wp = wpat;
                                    return new KeyValuePair<int, Predicate<UICatalogElement>>(8, el =>
                                        el.Special != null && el.Special.Control == typeof(UIWallPainter) &&
                                        el.Special.Parameters.Count > 0 && el.Special.Parameters[0] == wp);
                                }
                                // No design on it - the eyedropper's own stroke is exactly the move that strips
                                // one off, so spraying a fresh one back on over it would put the wall straight back
                                return new KeyValuePair<int, Predicate<UICatalogElement>>(7, el =>
                                    el.Special != null && el.Special.Control == typeof(UIWallPlacer) &&
                                    el.Special.Parameters.Count > 1 && el.Special.Parameters[1] == 1);
                            }
                            int st = wst;
                            return new KeyValuePair<int, Predicate<UICatalogElement>>(7, el =>
                                el.Special != null && el.Special.Control == typeof(UIWallPlacer) &&
                                el.Special.Parameters.Count > 1 && el.Special.Parameters[1] == st);
                        }
                    }
                }
                prevIN = wx; prevIM = wz;
            }
            return null;
        }

        private void Show(int category, Predicate<UICatalogElement> match)
        {
            // Build categories open catalogue mode 3, all others mode 2.
            bool build = category <= 10 || category == 29;
            if (category == 29 && Rights() < VMTSOAvatarPermissions.Admin)
            {
                PellenorUI.Toast(PellenorLive.S("pick.note.none", "Nothing here is in the catalogue"), true);
                return;
            }
            if (build && Rights() < VMTSOAvatarPermissions.BuildBuyRoommate)
            {
                PellenorUI.Toast(PellenorLive.S("pick.note.build", "That is in build mode, and you may not build here"), true);
                return;
            }
            // Make sure the catalogue holds it before opening anything
            if (UICatalog.Catalog[category].FindIndex(match) < 0)
            {
                PellenorUI.Toast(PellenorLive.S("pick.note.none", "Nothing here is in the catalogue"), true);
                return;
            }
            var ucp = (CYVEFEN.Client.GameFacade.Screens.CurrentUIScreen as CoreGameScreen)?.ucp;
            if (ucp == null) return;
            // Pick mode ends before the catalogue opens, so the eyedropper cursor is put back
            // first.
            Stop();
            if (!ucp.PellenorShowInCatalogue(build ? 3 : 2, category, match))
                PellenorUI.Toast(PellenorLive.S("pick.note.none", "Nothing here is in the catalogue"), true);
        }
    }
}
