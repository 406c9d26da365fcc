using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using CYVEFEN.Client.Regulators;
using CYVEFEN.Client.UI.Controls;
using CYVEFEN.Client.UI.Framework;
using CYVEFEN.Common;
using CYVEFEN.Common.Rendering.Framework.Model;
using CYVEFEN.Common.Utils;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CYVEFEN.Client.UI.Panels
{
	public static partial class PellenorUI {
		public static Texture2D SwatchButton(int w, int h, float r, string hex) {
			return ButtonTexture(w, h, r, null, 1f, "swatchbtn/" + hex, null, 0, 0, 18f, false,
				0.38f, 0.18f, hex, false, -1f, 0.35f, 0.9f, null, 0f, false);
		}

		/// <summary>A clean button with a soft shade and gentle highlight.</summary>
		public static Texture2D FlatButton(int w, int h, float r, string iconFile, float iconSize) {
			float[] mask = null; int ew = 0, eh = 0; if (iconFile == null || !IconFile(iconFile, out mask, out ew, out eh)) mask = null;
			return ButtonTexture(w, h, r, null, 1f, "ownflat/" + iconFile, mask, ew, eh, iconSize, true,
				0.38f, 0.18f, null, false, -1f, 0.15f, 0.7f, null, 0f, false);
		}
		/// <summary>
		/// An icon mask drawn as one flat solid colour with transparent
		/// background, filtered down to the given size. Twins for other
		/// scales. null when the icon isn't known yet.
		/// </summary>
		public static Texture2D IconColour(string iconFile, int size, string hex) {
			float[] mask; int mw, mh;
			if (iconFile == null || !IconFile(iconFile, out mask, out mw, out mh) || mask == null) return null;
			Vector4 col = Colour(hex, "text", 1f);
			return PellenorSkin.Twin(PellenorSkin.Make("iconcol/" + iconFile + "/" + size + "/" + hex, size, size, delegate(Vector4[] buf) {
				// Fit the longer side and centre the result. For example, a 64x32 mask at size 16
				// gives scale 0.25, a 16x8 result and oy 4.
				float scale = (float)size / Math.Max(mw, mh);
				int dw = Math.Max(1, (int)(mw * scale)), dh = Math.Max(1, (int)(mh * scale));
				int ox = (size - dw) / 2, oy = (size - dh) / 2;
				for (int oy2 = 0; oy2 < dh; oy2++) for (int ox2 = 0; ox2 < dw; ox2++) {
					// Every mask pixel the destination covers, averaged. Point
					// sampling would pick one pixel and thin the outline's
					// antialiasing out entirely.
					float x0 = ox2 / scale, y0 = oy2 / scale, x1 = (ox2 + 1) / scale, y1 = (oy2 + 1) / scale;
					float a = 0f; int n = 0;
					// The Max keeps at least one source pixel when scaling up, where a destination
					// pixel spans less than one mask pixel.
					for (int sy = (int)y0; sy < Math.Max((int)y0 + 1, (int)Math.Ceiling(y1)) && sy < mh; sy++)
						for (int sx = (int)x0; sx < Math.Max((int)x0 + 1, (int)Math.Ceiling(x1)) && sx < mw; sx++) { a += mask[sx + sy * mw]; n++; }
					a = n > 0 ? a / n : 0f;
					int idx = (ox + ox2) + (oy + oy2) * size;
					if (a > 0.01f && idx >= 0 && idx < buf.Length) buf[idx] = new Vector4(col.X, col.Y, col.Z, a);
				}
			}), delegate(float tf) { return IconColour(iconFile, PellenorSkin.Px(size, tf), hex); });
		}
		/// <summary>
		/// Mask alpha times col.W blended into buf at x,y. For callers
		/// composing a texture pixel by pixel, in unpremultiplied space.
		/// false when the icon isn't known yet.
		/// </summary>
		public static bool IconPaint(Vector4[] buf, int bw, int bh, string iconFile, float x, float y, float size, Vector4 col) {
			float[] mask; int mw, mh; if (iconFile == null || !IconFile(iconFile, out mask, out mw, out mh) || mask == null) return false;
			float scale = size / Math.Max(mw, mh);
			// This rounds where IconColour truncates, so the two can differ by a pixel in size.
			int dw = Math.Max(1, (int)Math.Round(mw * scale)), dh = Math.Max(1, (int)Math.Round(mh * scale));
			int x0 = (int)Math.Round(x), y0 = (int)Math.Round(y);
			float sx = (float)mw / dw, sy = (float)mh / dh;
			for (int j = 0; j < dh; j++) for (int i = 0; i < dw; i++) {
				int px = x0 + i, py = y0 + j; if (px < 0 || py < 0 || px >= bw || py >= bh) continue;
				// Source pixels across this destination pixel, averaged.
				float sum = 0; int n = 0;
				int sx0 = (int)(i * sx), sy0 = (int)(j * sy), sx1 = Math.Max(sx0 + 1, (int)Math.Ceiling((i + 1) * sx)), sy1 = Math.Max(sy0 + 1, (int)Math.Ceiling((j + 1) * sy));
				for (int yy = sy0; yy < sy1 && yy < mh; yy++) for (int xx = sx0; xx < sx1 && xx < mw; xx++) { sum += mask[xx + yy * mw]; n++; }
				float a = (n > 0 ? sum / n : 0f) * col.W; if (a <= 0.003f) continue;
				int k = px + py * bw; Vector4 o = buf[k];
				// plain over
				float ao = a + o.W * (1 - a);
				if (ao <= 0f) continue;
				buf[k] = new Vector4((col.X * a + o.X * o.W * (1 - a)) / ao, (col.Y * a + o.Y * o.W * (1 - a)) / ao, (col.Z * a + o.Z * o.W * (1 - a)) / ao, ao);
			}
			return true;
		}

		/// <summary>An icon on a fully transparent strip, in its neutral colour.</summary>
		public static Texture2D IconStrip(string iconFile, int w, int h, float iconSize) {
			float[] mask = null; int ew = 0, eh = 0; if (iconFile == null || !IconFile(iconFile, out mask, out ew, out eh)) mask = null;
			return ButtonTexture(w, h, 0f, null, 1f, "strip/" + iconFile, mask, ew, eh, iconSize, true,
				0f, 0f, null, false, -1f, 0.15f, 0.7f, null, 0f, false);
		}

		/// <summary>
		/// The wheel that scrolls an Pellenor list: the list under the mouse
		/// moves two rows per notch. Large jumps in the wheel value are
		/// ignored.
		/// </summary>
		public static void ListWheel(UpdateState state, ref int was, ref bool known, UIListBox lb, UISlider bar, UIListBox lb2 = null, UISlider bar2 = null) {
			int w = state.MouseState.ScrollWheelValue;
			int d = w - was;
			// The first reading only sets the baseline. A change of 2000 or more is ignored.
			bool gentle = known && d != 0 && Math.Abs(d) < 2000;
			was = w; known = true;
			for (int i = 0; i < 2; i++) {
				UIListBox list = (i == 0) ? lb : lb2;
				UISlider bar_ = (i == 0) ? bar : bar2;
				// A list placed left of -20000 counts as not shown.
				if (list == null || bar_ == null || !list.Visible || list.X < -20000) continue;
				Vector2 p = list.GetMousePosition(state.MouseState);
				// A 24-pixel margin past the list's right edge also counts as over the list.
				if (p.X < 0 || p.Y < 0 || p.X >= list.Width + 24 || p.Y >= list.Height) continue;
				PellenorPeoplePanel.HoverTick = Environment.TickCount;
				// Each 120 is a notch, and any smaller move counts as one. For example, d = 240
				// moves Value down 4 and d = 60 moves it down 2. Turning the other way raises
				// Value.
				if (gentle) bar_.Value -= Math.Sign(d) * Math.Max(1, Math.Abs(d) / 120) * 2;
				// Only the first list under the mouse scrolls, so lb wins when both match.
				break;
			}
		}

		/// <summary>
		/// Falls back when the setting is missing or not six characters long.
		/// </summary>
		public static string XColour { get { string v = PellenorLive.S("x.col","E5484D"); return (v != null && v.Length == 6) ? v : "E5484D"; } }
		/// <summary>
		/// A "file:" prefix is ignored, in any case.
		/// </summary>
		private static bool IsX(string icon) { if (icon == null) return false; if (icon.StartsWith("file:", StringComparison.OrdinalIgnoreCase)) icon = icon.Substring(5); return string.Equals(icon, "x", StringComparison.OrdinalIgnoreCase); }
		/// <summary>
		/// A captioned button, with room for the icon when there is one.
		/// </summary>
		public static UIButton WordButton(string text, int w, int h, string iconFile = null) {
			UIButton b = new UIButton(MakeButton(w, h, 7f, iconFile, 15f, true, 9f));
			b.Width = w;
			b.Caption = text;
			TextStyle ts = TextStyle.DefaultButton.Clone();
			ts.Size = 9;
			ts.Shadow = false;
			ts.Color = PellenorSkin.Solid(Col("text", 1f));
			ts.SelectedColor = Color.White;
			ts.HighlightedColor = Color.White;
			ts.DisabledColor = PellenorSkin.Solid(Col("dim", 1f));
			b.CaptionStyle = ts;
			if (iconFile != null) b.PellenorCaptionShift = 10;
			return b;
		}

		/// <summary>Give an icon to an already open page, as live update does.</summary>
		public static void IconAdd(string name, float[] mask, int w, int h) { IconMasks[name] = mask; IconSizes[name] = new Point(w, h); IconAsked.Add(name); Version++; }

		/// <summary>
		/// The lookup order is the cache, then the content folder, then a one-time server fetch.
		/// </summary>
		private static bool IconFile(string name, out float[] mask, out int w, out int h) {
			mask = null; w = 0; h = 0;
			// No path bits, ever, whatever the caller put in the name.
			foreach (char c in name) if (!char.IsLetterOrDigit(c) && c != '-' && c != '_') return false;
			// A null entry is a remembered miss: no disk read and no new fetch until IconFetch
			// removes it.
			if (IconMasks.TryGetValue(name, out mask)) { if (mask == null) return false; w = IconSizes[name].X; h = IconSizes[name].Y; return true; }
			try {
				using (FileStream f = File.OpenRead(Path.Combine(CYVEFENEnvironment.ContentDir, "UI/pellenor/" + name + ".png")))
				using (Texture2D t = Texture2D.FromStream(CYVEFEN.Client.GameFacade.GraphicsDevice, f)) {
					w = t.Width; h = t.Height;
					Color[] px = new Color[w * h]; t.GetData(px);
					mask = new float[w * h];
					// Only alpha is kept. The icon file's own colours are dropped.
					for (int i = 0; i < px.Length; i++) mask[i] = px[i].A / 255f;
				}
				IconMasks[name] = mask; IconSizes[name] = new Point(w, h);
				return true;
			} catch (Exception) {
				// The miss is cached so a missing icon costs one disk attempt, not one per frame.
				IconMasks[name] = null;
				mask = null;
				IconFetch(name);
				return false;
			}
		}

		/// <summary>
		/// Asks the game server once for an icon that is missing locally and
		/// saves it to the content folder.
		/// </summary>
		private static void IconFetch(string name) {
			// HashSet.Add is false for a name already asked, so each name goes to the server at
			// most once per run. Names given through IconAdd are in the set too and are never
			// fetched.
			if (!IconAsked.Add(name)) return;
			// Off the game loop, so a slow server never stalls a frame.
			Task.Run(delegate() {
				try {
					LoginRegulator l = Ninject.ResolutionExtensions.Get<LoginRegulator>(CYVEFEN.Client.CYVEFENFacade.Kernel);
					byte[] data = l.PellenorFetchBytes("pellenor-icons/" + name + ".png", 200000);
					// Anything shorter than 16 bytes or not starting with the PNG signature is
					// dropped without writing a file.
					if (data == null || data.Length < 16 || data[0] != 0x89 || data[1] != 0x50 || data[2] != 0x4E || data[3] != 0x47) return;
					// Written to the file folder, so the next run finds it there
					// without going anywhere near the network.
					string dir = Path.Combine(CYVEFENEnvironment.ContentDir, "UI/pellenor");
					Directory.CreateDirectory(dir);
					File.WriteAllBytes(Path.Combine(dir, name + ".png"), data);
					// The cache is changed back on the game thread, not on the fetch task.
					GameThread.NextUpdate(delegate(UpdateState x) {
						// Clear the miss so the loader takes the file on the next
						// look.
						IconMasks.Remove(name);
						Version++;
					});
				}
				catch (Exception) { }
			});
		}

		/// <summary>
		/// Records a quickmenu element's hit rect and moves it into the cached
		/// container's dynamic overlay. false when the line belongs to no menu
		/// or there is no container.
		/// </summary>
		private static bool Float(PanelState ps, UICachedContainer cached, Line l, UIElement e, float w, float h) {
			if (l.A("menu", null) == null) return false;
			// The hit rect is taken in page space, before any move into the overlay.
			ps.MenuRects.Add(new Box(e.Position.X, e.Position.Y, w, h));
			if (cached == null) return false;
			// The element was built in page space; the overlay wants it
			// relative to its own position.
			e.Position -= cached.DynamicOverlay.Position;
			cached.DynamicOverlay.Add(e);
			return true;
		}
		private static bool OnTab(Line l) {
			string menu = l.A("menu", null);
			// Lines of a closed menu are hidden.
			if (menu != null && !MenuOpen.Contains(menu)) return false;
			string v = l.A("tab", null);
			if (v == null) return true;
			string[] kv = v.Split(new char[]{ ':' });
			int want;
			// A tab value that isn't "name:number" never hides the line.
			if (kv.Length != 2 || !int.TryParse(kv[1], out want)) return true;
			int cur;
			// A tab group with no entry reads 0, so tab 0 shows first.
			TabSel.TryGetValue(kv[0], out cur);
			return cur == want;
		}

		// A line whose if is false counts as empty, so the flow key
		// compares what filled, not what was physically next to what.
		private static string FlowText(Line l) {
			string f = l.A("if", null);
			// An if is false when its filled placeholder comes out empty.
			if (f != null && Fill("{" + f + "}").Length == 0) return "";
			return Fill(l.A("text", l.Target ?? "")).Trim();
		}
		private static string FlowKeyOf(List<Line> ls) {
			StringBuilder sb = new StringBuilder();
			foreach (Line l in ls) sb.Append(FlowText(l)).Append('\n');
			return sb.ToString();
		}

		/// <summary>The frame the line names with in, else the canvas. A name
		/// no frame holds is noted.</summary>
		private static Box RefBox(PanelState ps, Line l, Box canvas) {
			string n = l.A("in", null);
			Box b;
			if (n != null && ps.Frames.TryGetValue(n, out b)) return b;
			if (n != null) ps.Notes.Add("line " + l.No + ": no frame called " + n);
			return canvas;
		}
	}
}
