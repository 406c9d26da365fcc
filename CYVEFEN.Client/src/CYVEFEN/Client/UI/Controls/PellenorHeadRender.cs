/*
 * Renders avatar portraits off screen, reads the pixels back, crops and box-filters them into
 * small textures, and keeps those textures in one static cache keyed by string. Callers read with
 * Get or GetWhole and call Ensure or EnsureWhole repeatedly to fill entries. The Ensure methods
 * pause the UI sprite batch around each render, space out a few retries using a per-entry call
 * counter, and empty the whole cache once it holds more than 300 entries. Human portraits reuse
 * one scene and one model that a dressing action re-outfits on each call; pets get a separate
 * scene and a temporary avatar. Cut frames a square head crop, and CutWhole frames the full opaque
 * bounds; the static PellenorNoCut flag selects which one runs after the model is dressed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CYVEFEN.Client;
using CYVEFEN.Client.UI.Framework;
using CYVEFEN.Client.UI.Panels;
using CYVEFEN.Common.Rendering.Framework;
using CYVEFEN.Common.Rendering.Framework.Camera;
using CYVEFEN.Files;
using CYVEFEN.LotView;
using CYVEFEN.LotView.Utils;
using CYVEFEN.SimAntics;
using CYVEFEN.Vitaboy;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CYVEFEN.Client.UI.Controls {
	/// <summary>Renders avatar head portraits off screen and caches them by outfit, skin and
	/// settings version. Framing is tuned through PellenorLive settings ("head.*", "whole.*").</summary>
	public static class PellenorHeadRender {
		/// <summary>
		/// Shared target scene for human portraits; Render rebuilds it, together with Cam and
		/// Model, whenever the packed size key in SceneScale changes.
		/// </summary>
		static _3DTargetScene Scene;
		static WorldCamera Cam;
		static AdultVitaboyModel Model;
		/// <summary>
		/// Holds the packed scale and area key, not just the scale: with scale 6 and an area of 220
		/// by 340 it is 6,220,340.
		/// </summary>
		static int SceneScale;
		/// <summary>
		/// While true, Render(dress) only dresses Model and returns null, so EnsureWhole can cut
		/// the image with CutWhole instead of Cut.
		/// </summary>
		static bool PellenorNoCut;
		static _3DTargetScene PetScene;
		static WorldCamera PetCam;
		static int PetSceneScale;

		static Dictionary<string, Entry> Cache = new Dictionary<string, Entry>();

		/// <summary>
		/// Renders counts completed render attempts, including ones that produced no texture; Age
		/// counts Ensure calls on the entry and paces the retries.
		/// </summary>
		class Entry {
			public Texture2D Tex;
			public int Renders;
			public int Age;
		}

		static float LF(string key, float def) {
			return PellenorLive.F(key, def);
		}

		/// <summary>
		/// Keys include PellenorLive.Version, so a settings change makes new keys and old entries stay
		/// until the next clear. Without an outfit ID, the object's hash code prefixed "o" is used.
		/// </summary>
		public static string Key(VMAvatar a) {
			// A null key means there is nothing to render: no avatar or body, or, for non-pets, no
			// head. Pet keys start with "petc" or "petd" so they never match human keys.
			if (a == null || a.Avatar == null || a.Avatar.Body == null) return null;
			if (a.IsPet) {
				ulong petBody = a.BodyOutfit != null ? a.BodyOutfit.ID : 0UL;
				return "pet" + (a.IsCat ? "c" : "d") + "-"
					+ (petBody != 0UL ? petBody.ToString() : "o" + a.Avatar.Body.GetHashCode().ToString())
					+ "-" + ((int)a.SkinTone).ToString() + "-" + PellenorLive.Version.ToString();
			}
			if (a.Avatar.Head == null) return null;
			ulong head = a.HeadOutfit != null ? a.HeadOutfit.ID : 0UL;
			ulong body = a.BodyOutfit != null ? a.BodyOutfit.ID : 0UL;
			return (head != 0UL ? head.ToString() : "o" + a.Avatar.Head.GetHashCode().ToString())
				+ "-" + (body != 0UL ? body.ToString() : "o" + a.Avatar.Body.GetHashCode().ToString())
				+ "-" + ((int)a.SkinTone).ToString() + "-" + PellenorLive.Version.ToString();
		}

		public static Texture2D Get(VMAvatar a) {
			var key = Key(a);
			Entry e;
			// Null covers a missing key, an entry that has not produced a texture yet, and a
			// texture already disposed by Clear.
			if (key == null || !Cache.TryGetValue(key, out e) || e.Tex == null || e.Tex.IsDisposed) return null;
			return e.Tex;
		}

		public static bool Pending(VMAvatar a) {
			var key = Key(a);
			Entry e;
			// True while the key has not been seen or has fewer than two renders; false when no
			// key can be built.
			return key != null && (!Cache.TryGetValue(key, out e) || e.Renders < 2);
		}

		public static bool Ensure(UISpriteBatch batch, VMAvatar a) {
			var key = Key(a);
			if (key == null) return false;
			Entry e;
			if (!Cache.TryGetValue(key, out e)) {
				// The cache is emptied before it grows past 301 entries; this also disposes
				// textures that earlier Get calls handed out.
				if (Cache.Count > 300) Clear();
				e = new Entry();
				Cache[key] = e;
			}
			// Age grows on every call, including calls that end up skipping the render.
			e.Age++;
			// At most two renders; the second waits until Age reaches 45. A first render on the
			// first call therefore lets the retry happen on the 45th call.
			if (e.Renders >= 2 || (e.Renders == 1 && e.Age < 45)) return false;
			// While the batch or the 3D device state is invalidated, the call returns without
			// counting an attempt, so it is retried later.
			if (UISpriteBatch.Invalidated || _3DAbstract.IsInvalidated) return false;
			try {
				// The batch is paused while the off-screen render uses the graphics device, and
				// resumed in finally even if rendering throws.
				batch.Pause();
				Texture2D tex = null;
				try {
					tex = Render(a);
				} finally {
					batch.Resume();
				}
				e.Renders++;
				if (tex != null) {
					var old = e.Tex;
					e.Tex = tex;
					// The old texture is disposed only after the new one has replaced it in the
					// entry.
					if (old != null) old.Dispose();
					return true;
				}
			} catch (Exception) {
				// Any failure marks the entry as finished, so it is never retried.
				e.Renders = 2;
			}
			return false;
		}

		/// <summary>Drop every rendered portrait.</summary>
		static void Clear() {
			foreach (var e in Cache.Values) {
				if (e.Tex != null) e.Tex.Dispose();
			}
			Cache.Clear();
		}

		/// <summary>
		/// Both outfit IDs must be nonzero. The "id/" prefix keeps these keys apart from
		/// avatar-based keys.
		/// </summary>
		public static string Key(ulong head, ulong body, int skin) {
			if (head != 0UL && body != 0UL)
				return "id/" + head.ToString() + "-" + body.ToString() + "-" + skin.ToString() + "-" + PellenorLive.Version.ToString();
			return null;
		}

		public static Texture2D Get(ulong head, ulong body, int skin) {
			var key = Key(head, body, skin);
			Entry e;
			if (key == null || !Cache.TryGetValue(key, out e) || e.Tex == null || e.Tex.IsDisposed) return null;
			return e.Tex;
		}

		public static bool Ensure(UISpriteBatch batch, ulong head, ulong body, int skin) {
			var key = Key(head, body, skin);
			if (key == null) return false;
			Entry e;
			if (!Cache.TryGetValue(key, out e)) {
				if (Cache.Count > 300) Clear();
				e = new Entry();
				Cache[key] = e;
			}
			e.Age++;
			// Up to three renders; the nth retry waits until Age reaches 45 times n. After the
			// first render it waits for Age 45, and after the second for Age 90.
			if (e.Renders >= 3 || (e.Renders >= 1 && e.Age < 45 * e.Renders)) return false;
			if (UISpriteBatch.Invalidated || _3DAbstract.IsInvalidated) return false;
			try {
				batch.Pause();
				Texture2D tex = null;
				try {
					tex = Render(m => {
						m.Appearance = (AppearanceType)skin;
						m.HeadOutfitId = head;
						m.BodyOutfitId = body;
					});
				} finally {
					batch.Resume();
				}
				e.Renders++;
				if (tex != null) {
					var old = e.Tex;
					e.Tex = tex;
					if (old != null) old.Dispose();
					return true;
				}
			} catch (Exception) {
				// Failure stops all further retries for this key.
				e.Renders = 3;
			}
			return false;
		}

		/// <summary>
		/// Uses the "whole/" prefix, so a full image and a head portrait for the same IDs are
		/// stored as separate entries.
		/// </summary>
		public static string WholeKey(ulong head, ulong body, int skin) {
			if (head != 0UL && body != 0UL)
				return "whole/" + head.ToString() + "-" + body.ToString() + "-" + skin.ToString() + "-" + PellenorLive.Version.ToString();
			return null;
		}

		public static Texture2D GetWhole(ulong head, ulong body, int skin) {
			var key = WholeKey(head, body, skin);
			Entry e;
			if (key == null || !Cache.TryGetValue(key, out e) || e.Tex == null || e.Tex.IsDisposed) return null;
			return e.Tex;
		}

		public static bool EnsureWhole(UISpriteBatch batch, ulong head, ulong body, int skin) {
			var key = WholeKey(head, body, skin);
			if (key == null) return false;
			Entry e;
			if (!Cache.TryGetValue(key, out e)) {
				if (Cache.Count > 300) Clear();
				e = new Entry();
				Cache[key] = e;
			}
			e.Age++;
			if (e.Renders >= 3 || (e.Renders >= 1 && e.Age < 45 * e.Renders)) return false;
			if (UISpriteBatch.Invalidated || _3DAbstract.IsInvalidated) return false;
			try {
				batch.Pause();
				Texture2D tex = null;
				try {
					// The flag makes Render only dress the model. It is reset in finally so later
					// head renders cut normally.
					PellenorNoCut = true;
					try {
						Render(m => {
							m.Appearance = (AppearanceType)skin;
							m.HeadOutfitId = head;
							m.BodyOutfitId = body;
						});
					} finally {
						PellenorNoCut = false;
					}
					// CutWhole draws the freshly dressed shared Model again, using its own
					// rotation.
					tex = CutWhole(GameFacade.GraphicsDevice);
				} finally {
					batch.Resume();
				}
				e.Renders++;
				if (tex != null) {
					var old = e.Tex;
					e.Tex = tex;
					if (old != null) old.Dispose();
					return true;
				}
			} catch (Exception) {
				e.Renders = 3;
			}
			return false;
		}

		/// <summary>Whole-head image: the opaque bounds of the dressed model, padded slightly and
		/// box-filtered into a portrait frame twice as tall as it is wide. Null if nothing is opaque.</summary>
		static Texture2D CutWhole(GraphicsDevice gd) {
			// Draws facing "whole.turn" degrees with no tilt, overwriting whatever rotation Cut
			// left on the shared model.
			Model.RotationY = MathHelper.ToRadians(LF("whole.turn", 20f));
			Model.RotationX = 0f;
			Scene.Draw(gd);
			var data = Scene.Target;
			int w = data.Width, h = data.Height;
			var px = new Color[w * h];
			data.GetData(px);
			// Bounding box of pixels with alpha above 128, taken over the whole target.
			int tightTop = h, tightBottom = -1, tightLeft = w, tightRight = -1;
			for (int y = 0; y < h; y++) {
				for (int x = 0; x < w; x++) {
					if (px[y * w + x].A <= 128) continue;
					if (y < tightTop) tightTop = y;
					if (y > tightBottom) tightBottom = y;
					if (x < tightLeft) tightLeft = x;
					if (x > tightRight) tightRight = x;
				}
			}
			// tightBottom is still -1 only when no pixel passed the alpha test.
			if (tightBottom < 0) return null;

			// Width is clamped to 32 through 256, and height is always twice the width.
			int outW = Math.Max(32, Math.Min(256, (int)LF("whole.w", 96f)));
			int outH = outW * 2;
			// Bounds are padded by 6%. step is the number of source pixels per output pixel;
			// taking the larger ratio makes both dimensions fit. Bounds of 100 by 300 pad to 106
			// by 318, and with outW 96 the ratios are 1.104 and 1.656, so step is 1.656.
			float boundsH = (tightBottom - tightTop + 1) * 1.06f;
			float boundsW = (tightRight - tightLeft + 1) * 1.06f;
			float step = Math.Max(boundsH / outH, boundsW / outW);
			float centerX = (tightLeft + tightRight) / 2f;
			float centerY = (tightTop + tightBottom) / 2f;
			float srcLeft = centerX - outW * step / 2f;
			float srcTop = centerY - outH * step / 2f;

			var result = new Color[outW * outH];
			for (int oy = 0; oy < outH; oy++) {
				// Each output pixel averages the source rectangle from y0 to y1 and from x0 to x1,
				// and always covers at least one source pixel.
				int y0 = (int)Math.Floor(srcTop + oy * step);
				int y1 = Math.Max(y0 + 1, (int)Math.Floor(srcTop + (oy + 1) * step));
				for (int ox = 0; ox < outW; ox++) {
					int x0 = (int)Math.Floor(srcLeft + ox * step);
					int x1 = Math.Max(x0 + 1, (int)Math.Floor(srcLeft + (ox + 1) * step));
					int r = 0, g = 0, b = 0, alpha = 0, samples = 0;
					for (int sy = y0; sy < y1; sy++) {
						for (int sx = x0; sx < x1; sx++) {
							// Pixels outside the target and fully transparent pixels still count
							// as samples, so they pull the average toward transparent black at the
							// edges.
							samples++;
							if (sx < 0 || sy < 0 || sx >= w || sy >= h) continue;
							var col = px[sy * w + sx];
							if (col.A == 0) continue;
							r += col.R;
							g += col.G;
							b += col.B;
							alpha += col.A;
						}
					}
					if (samples > 0)
						result[oy * outW + ox] = new Color((byte)(r / samples), (byte)(g / samples), (byte)(b / samples), (byte)(alpha / samples));
				}
			}
			var tex = new Texture2D(gd, outW, outH);
			tex.SetData(result);
			return tex;
		}

		/// <summary>
		/// Reads the same "head.*" size settings as Render, so the pet scene is rebuilt on the same
		/// conditions as the human scene.
		/// </summary>
		static Texture2D RenderPet(VMAvatar a) {
			var gd = GameFacade.GraphicsDevice;
			int scale = Math.Max(2, Math.Min(8, (int)LF("head.scale", 6f)));
			int areaW = Math.Max(140, Math.Min(400, (int)LF("head.area.w", 220f)));
			int areaH = Math.Max(200, Math.Min(600, (int)LF("head.area.h", 340f)));
			// Packs scale, width and height into one number. The fields cannot overlap because
			// width and height are each clamped below 1000.
			int sceneKey = scale * 1000000 + areaW * 1000 + areaH;
			if (PetScene == null || PetSceneScale != sceneKey) {
				if (PetScene != null) PetScene.Dispose();
				PetSceneScale = sceneKey;
				PetCam = new WorldCamera(gd);
				PetCam.Zoom = WorldZoom.Far;
				PetCam.CenterTile = new Vector3(-1f, -1f, 0f) * (float)scale;
				PetScene = new _3DTargetScene(gd, PetCam, new Point(areaW * scale, areaH * scale), 0);
				PetScene.ID = "PellenorPetHead";
			}
			// A fresh avatar is built from the pet's avatar on every call, and it is removed from
			// the scene in finally so the scene never keeps it.
			var pet = new SimAvatar(a.Avatar);
			pet.Scene = PetScene;
			pet.Scale = new Vector3(scale, scale, scale);
			PetScene.Add(pet);
			try {
				return Cut(gd, PetScene, PetCam, pet, true);
			} finally {
				PetScene.Remove(pet);
			}
		}

		static Texture2D Render(VMAvatar a) {
			// Humans copy the live avatar's appearance, head and body; the body is used as the
			// hand group when none is set.
			if (a.IsPet) return RenderPet(a);
			return Render(m => {
				m.Appearance = a.Avatar.Appearance;
				m.Head = a.Avatar.Head;
				m.Body = a.Avatar.Body;
				m.Handgroup = a.Avatar.Handgroup ?? a.Avatar.Body;
			});
		}

		/// <summary>Projects a world point to pixel coordinates of a w x h target.</summary>
		static Vector2 PellenorPlace(Vector3 p, Matrix m, int w, int h) {
			// Perspective divide, guarded against a near-zero W, then a mapping of -1..1 to 0..w
			// and a flip of Y so row 0 is the top. For example, a point with X/W 0 and Y/W 1 lands
			// at (w/2, 0).
			var clip = Vector4.Transform(new Vector4(p, 1f), m);
			float inv = Math.Abs(clip.W) > 1e-06f ? 1f / clip.W : 1f;
			return new Vector2((clip.X * inv * 0.5f + 0.5f) * w, (1f - (clip.Y * inv * 0.5f + 0.5f)) * h);
		}

		static Texture2D Render(Action<AdultVitaboyModel> dress) {
			var gd = GameFacade.GraphicsDevice;
			int scale = Math.Max(2, Math.Min(8, (int)LF("head.scale", 6f)));
			int areaW = Math.Max(140, Math.Min(400, (int)LF("head.area.w", 220f)));
			int areaH = Math.Max(200, Math.Min(600, (int)LF("head.area.h", 340f)));
			int sceneKey = scale * 1000000 + areaW * 1000 + areaH;
			// Model is created only when the scene is rebuilt. After that, dress re-outfits the
			// same model on every call.
			if (Scene == null || SceneScale != sceneKey) {
				if (Scene != null) Scene.Dispose();
				SceneScale = sceneKey;
				Cam = new WorldCamera(gd);
				Cam.Zoom = WorldZoom.Far;
				Cam.CenterTile = new Vector3(-1f, -1f, 0f) * (float)scale;
				Scene = new _3DTargetScene(gd, Cam, new Point(areaW * scale, areaH * scale), 0);
				Scene.ID = "PellenorHead";
				Model = new AdultVitaboyModel();
				Model.Scene = Scene;
				Model.Scale = new Vector3(scale, scale, scale);
				Scene.Add(Model);
			}
			dress(Model);
			if (PellenorNoCut) return null;
			return Cut(gd, Scene, Cam, Model, false);
		}

		/// <summary>Draws the model and cuts a square, round-cornered head portrait out of the target,
		/// framed from the opaque silhouette or, where it can be trusted, from the head and neck bones.</summary>
		static Texture2D Cut(GraphicsDevice gd, _3DTargetScene Scene, WorldCamera Cam, SimAvatar Model, bool pet) {
			// Rotation angles come from separate pet and human settings.
			Model.RotationY = MathHelper.ToRadians(pet ? LF("head.pet.turn", 40f) : LF("head.turn", 30f));
			Model.RotationX = MathHelper.ToRadians(pet ? LF("head.pet.tilt", -10f) : LF("head.tilt", 0f));
			Scene.Draw(gd);
			var data = Scene.Target;
			int w = data.Width, h = data.Height;
			var px = new Color[w * h];
			data.GetData(px);

			// Scans down for the first row holding an opaque pixel. rawTop keeps this row because
			// the bone check later uses the unadjusted top.
			int top = -1, bottom = -1;
			for (int y = 0; y < h && top < 0; y++) {
				for (int x = 0; x < w; x++) {
					if (px[y * w + x].A > 128) {
						top = y;
						break;
					}
				}
			}
			if (top < 0) return null;
			int rawTop = top;
			// Scans up from the bottom for the last opaque row.
			for (int y = h - 1; y > top && bottom < 0; y--) {
				for (int x = 0; x < w; x++) {
					if (px[y * w + x].A > 128) {
						bottom = y;
						break;
					}
				}
			}

			// skip thin strands at the very top: find the first row whose widest opaque run is wide enough
			int lookEnd = Math.Min(bottom, top + (int)((bottom - top + 1) * LF("head.look", 0.35f)));
			var runs = new int[lookEnd - top + 1];
			int widest = 0;
			for (int y = top; y <= lookEnd; y++) {
				int best = 0, run = 0;
				for (int x = 0; x < w; x++) {
					if (px[y * w + x].A > 128) {
						run++;
						if (run > best) best = run;
					} else {
						run = 0;
					}
				}
				runs[y - top] = best;
				if (best > widest) widest = best;
			}
			// top moves to the first row whose widest run is at least 30% of the widest run in the
			// window. The widest row always qualifies, so top stays inside the window.
			float minRun = widest * LF("head.thin", 0.3f);
			for (int y = top; y <= lookEnd; y++) {
				if (runs[y - top] >= minRun) {
					top = y;
					break;
				}
			}

			float height = Math.Max(8, bottom - top + 1);
			long sumX = 0, count = 0;
			// The horizontal centre is the mean x of opaque pixels in a band covering the top 11%
			// of the height. It falls back to the middle of the target when the band is empty.
			int band = (int)(height * LF("head.band", 0.11f));
			for (int y = top; y < Math.Min(h, top + band); y++) {
				for (int x = 0; x < w; x++) {
					if (px[y * w + x].A > 128) {
						sumX += x;
						count++;
					}
				}
			}
			float centerX = count > 0 ? (float)sumX / count : w / 2f;
			// Silhouette framing: a height of 800 gives a size of 192, and the crop starts 23.04
			// pixels above top.
			float size = height * LF("head.size", 0.24f);
			float left = centerX - size / 2f + size * LF("head.dx", 0f);
			float cropTop = top - size * LF("head.top", 0.12f);

			// Bone framing replaces the silhouette crop only when all the checks below pass; any
			// exception keeps the silhouette crop.
			if (LF("head.bone", 1f) > 0f) {
				try {
					var headBone = Model.Skeleton.GetBone("HEAD");
					var neckBone = Model.Skeleton.GetBone("NECK");
					var wvp = Model.World * Cam.View * Cam.Projection;
					var headPt = PellenorPlace(headBone.AbsolutePosition, wvp, w, h);
					var neckPt = PellenorPlace(neckBone.AbsolutePosition, wvp, w, h);
					float screenLen = Vector2.Distance(headPt, neckPt);
					float worldLen = Vector3.Distance(headBone.AbsolutePosition, neckBone.AbsolutePosition);
					int hx = (int)headPt.X, hy = (int)headPt.Y;
					// The head point must land on an opaque pixel, sit above the neck, and lie in
					// the upper half of the span from rawTop to bottom.
					if (screenLen > 2f && worldLen > 0.01f && hx >= 0 && hy >= 0 && hx < w && hy < h
						&& px[hy * w + hx].A > 128 && headPt.Y < neckPt.Y
						&& headPt.Y < bottom - ((float)bottom - (float)rawTop) * 0.5f) {
						// unit is screen pixels per world unit. A 30-pixel on-screen distance over
						// 0.25 world units gives 120, so the human size becomes 1.4 times 120,
						// which is 168. The centre is pushed from the neck toward the head.
						float unit = screenLen / worldLen;
						var up = (headPt - neckPt) / screenLen;
						var centre = headPt + up * (unit * (pet ? LF("head.pet.up", 0.12f) : LF("head.bone.up", 0.2f)));
						size = unit * (pet ? LF("head.pet.size", 3.4f) : LF("head.bone.size", 1.4f));
						if (pet) centre += new Vector2(size * LF("head.pet.dx", 0f), size * LF("head.pet.dy", 0f));
						left = centre.X - size / 2f + size * LF("head.dx", 0f);
						cropTop = centre.Y - size / 2f;
					}
				} catch (Exception) {
				}
			}

			// debug image of the whole target with the crop outlined
			try {
				// Setting 1 dumps only pets and 2 or more dumps every render. Each dump overwrites
				// the same file in the application's base directory, downscaled so it is at most
				// about 330 pixels wide.
				int dump = (int)LF("head.dump", 0f);
				if (dump >= 2 || (dump == 1 && pet)) {
					int step = Math.Max(1, w / 330);
					int dumpW = w / step, dumpH = h / step;
					var bytes = new byte[dumpW * dumpH * 4];
					float edge = step * 1.5f;
					for (int y = 0; y < dumpH; y++) {
						for (int x = 0; x < dumpW; x++) {
							var col = px[y * step * w + x * step];
							int i = (y * dumpW + x) * 4;
							float sx = x * step, sy = y * step;
							bool onSide = (Math.Abs(sx - left) < edge || Math.Abs(sx - (left + size)) < edge)
								&& sy >= cropTop && sy <= cropTop + size;
							bool onEnd = (Math.Abs(sy - cropTop) < edge || Math.Abs(sy - (cropTop + size)) < edge)
								&& sx >= left && sx <= left + size;
							if (onSide || onEnd) {
								// The outline sets the third byte, the slot that normal pixels
								// fill with red.
								bytes[i] = 0;
								bytes[i + 1] = 0;
								bytes[i + 2] = 255;
								bytes[i + 3] = 255;
							} else {
								// Transparent areas are lightened by up to 40 so the background
								// stays visible next to the outline.
								int haze = (255 - col.A) * 40 / 255;
								bytes[i] = (byte)(col.B + haze);
								bytes[i + 1] = (byte)(col.G + haze);
								bytes[i + 2] = (byte)(col.R + haze);
								bytes[i + 3] = 255;
							}
						}
					}
					using (var fs = File.Create(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "pellenor-head-full.png"))) {
						ImageLoaderHelpers.SavePNGFunc(bytes, dumpW, dumpH, fs);
					}
				}
			} catch (Exception) {
			}

			// The square output side is clamped to 32 through 192, and pxStep spreads the crop
			// size evenly across it.
			int outPx = Math.Max(32, Math.Min(192, (int)LF("head.px", 96f)));
			var result = new Color[outPx * outPx];
			float pxStep = size / outPx;
			for (int oy = 0; oy < outPx; oy++) {
				int y0 = (int)Math.Floor(cropTop + oy * pxStep);
				int y1 = Math.Max(y0 + 1, (int)Math.Floor(cropTop + (oy + 1) * pxStep));
				for (int ox = 0; ox < outPx; ox++) {
					int x0 = (int)Math.Floor(left + ox * pxStep);
					int x1 = Math.Max(x0 + 1, (int)Math.Floor(left + (ox + 1) * pxStep));
					int r = 0, g = 0, b = 0, alpha = 0, samples = 0;
					for (int sy = y0; sy < y1; sy++) {
						for (int sx = x0; sx < x1; sx++) {
							samples++;
							if (sx < 0 || sy < 0 || sx >= w || sy >= h) continue;
							var col = px[sy * w + sx];
							if (col.A == 0) continue;
							r += col.R;
							g += col.G;
							b += col.B;
							alpha += col.A;
						}
					}
					if (samples > 0)
						result[oy * outPx + ox] = new Color((byte)(r / samples), (byte)(g / samples), (byte)(b / samples), (byte)(alpha / samples));
				}
			}

			// Corner mask: the distance to the nearest point of the rectangle inset by radius
			// decides each pixel. Pixels within radius-0.5 are kept, pixels beyond radius+0.5 are
			// cleared, and pixels between are scaled linearly. With 96 pixels the radius is 14.4,
			// and pixel (0,0) lies about 19.7 away, so it is cleared.
			float radius = outPx * LF("head.round", 0.15f);
			if (radius > 0.5f) {
				for (int y = 0; y < outPx; y++) {
					for (int x = 0; x < outPx; x++) {
						float fx = x + 0.5f, fy = y + 0.5f;
						float nearX = fx < radius ? radius : fx > outPx - radius ? outPx - radius : fx;
						float nearY = fy < radius ? radius : fy > outPx - radius ? outPx - radius : fy;
						float dx = fx - nearX, dy = fy - nearY;
						float dist = (float)Math.Sqrt(dx * dx + dy * dy);
						if (dist <= radius - 0.5f) continue;
						float cover = Math.Max(0f, Math.Min(1f, radius + 0.5f - dist));
						var col = result[y * outPx + x];
						// All four channels are scaled together, so the colour stays matched to
						// the reduced alpha.
						result[y * outPx + x] = new Color((byte)(col.R * cover), (byte)(col.G * cover), (byte)(col.B * cover), (byte)(col.A * cover));
					}
				}
			}

			// A new texture is created on every call. Ownership passes to the cache entry, which
			// disposes it when it is replaced or the cache is cleared.
			var tex = new Texture2D(gd, outPx, outPx);
			tex.SetData(result);
			return tex;
		}
	}
}
