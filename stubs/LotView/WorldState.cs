// Stands in for the lot renderer's world state, a host that is not rebuilt here: the view's camera (a plain oblique
// view from above that looks down and a little towards the north-west, turned by quarter turns), its story, and its
// light map batch (none until a renderer makes one).
using CYVEFEN.LotView.LMap;
using Microsoft.Xna.Framework;

namespace CYVEFEN.LotView
{
    public class WorldState
    {
        /// <summary>Screen pixels a point moves left (TiltX) and up (TiltZ) for each tile it stands above the ground:
        /// the camera looks down along (-TiltX, -1, -TiltZ) in the view's turned axes.</summary>
        public const float TiltX = 0.3f, TiltZ = 0.5f;
        /// <summary>The height of a story in tiles (8.85 world units, 3 a tile).</summary>
        public const float StoryHeight = 2.95f;

        public LMapBatch Light;
        /// <summary>Quarter turns of the view (0-3).</summary>
        public int Rotation;
        /// <summary>The story shown (1 = ground).</summary>
        public sbyte Level = 1;
        /// <summary>Where the ground corner of tile (0, 0) of the turned lot is drawn, and the pixels a tile takes.</summary>
        public Vector2 Origin;
        public float TilePx = 32f;

        /// <summary>The lot's tile coordinates turned to the view's axes (u right, v down the screen).</summary>
        public Vector2 Turn(float x, float y)
        {
            switch (Rotation & 3)
            {
                case 1: return new Vector2(-y, x);
                case 2: return new Vector2(-x, -y);
                case 3: return new Vector2(y, -x);
                default: return new Vector2(x, y);
            }
        }

        /// <summary>The view's axes turned back to the lot's tile coordinates.</summary>
        public Vector2 TurnBack(float u, float v)
        {
            switch (Rotation & 3)
            {
                case 1: return new Vector2(v, -u);
                case 2: return new Vector2(-u, -v);
                case 3: return new Vector2(-v, u);
                default: return new Vector2(u, v);
            }
        }

        /// <summary>The screen point of a lot point: tile x, tile y, and height in tiles above the ground.</summary>
        public Vector2 TileToScreen(float x, float y, float height)
        {
            var t = Turn(x, y);
            return Origin + TilePx * new Vector2(t.X - TiltX * height, t.Y - TiltZ * height);
        }

        /// <summary>The lot point (tiles) at this height under a screen point.</summary>
        public Vector2 ScreenToTile(Vector2 pos, float height)
        {
            var t = (pos - Origin) / TilePx;
            return TurnBack(t.X + TiltX * height, t.Y + TiltZ * height);
        }

        /// <summary>The height (tiles) of a story's floor.</summary>
        public static float FloorHeight(sbyte level)
        {
            return (level - 1) * StoryHeight;
        }

        /// <summary>
        /// The camera's ray through a screen point, in world units (3 a tile, x = tile x * 3, z = tile y * 3, y up): it
        /// starts well above the floor of the story and points down at the spot of that floor drawn there.
        /// </summary>
        public Ray CameraRayAtScreenPos(Vector2 pos, sbyte level)
        {
            float h = FloorHeight(level);
            var ground = ScreenToTile(pos, h);
            var back = TurnBack(TiltX, TiltZ);
            var dir = Vector3.Normalize(new Vector3(-back.X, -1f, -back.Y));
            var at = new Vector3(ground.X * 3f, h * 3f, ground.Y * 3f);
            return new Ray(at - dir * 100f, dir);
        }
    }
}
