using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using bedrock.util;

namespace velvetia.util {
	/// <summary>
	/// The picture filters. Each works on the selection, or on the whole picture when the
	/// selection is empty, and reports the fraction done through its ProgressCallback. Blur,
	/// Edges and Paint return a new bitmap; the others change the bitmap they are given.
	/// </summary>
	[RCS("$Header$")]
	public class ImageFilters {
		public delegate void ProgressCallback(float done);

		/// <summary>Changes one pixel's channels in place.</summary>
		private delegate void PixelOp(ref int r, ref int g, ref int b);

		private static Random mRandom = new Random();

		#region pixel access
		private static int[] ReadPixels(Bitmap img) {
			BitmapData data = img.LockBits(new Rectangle(0, 0, img.Width, img.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
			int[] pixels = new int[img.Width * img.Height];
			Marshal.Copy(data.Scan0, pixels, 0, pixels.Length);
			img.UnlockBits(data);
			return pixels;
		}

		private static void WritePixels(Bitmap img, int[] pixels) {
			BitmapData data = img.LockBits(new Rectangle(0, 0, img.Width, img.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
			Marshal.Copy(pixels, 0, data.Scan0, pixels.Length);
			img.UnlockBits(data);
		}

		private static Rectangle Area(Bitmap img, Rectangle selection) {
			Rectangle all = new Rectangle(0, 0, img.Width, img.Height);
			if (selection.IsEmpty)
				return all;
			selection.Intersect(all);
			return selection;
		}

		private static int Clamp(int v) {
			return (v < 0) ? 0 : (v > 255) ? 255 : v;
		}

		private static int Pixel(int a, int r, int g, int b) {
			return (a << 24) | (Clamp(r) << 16) | (Clamp(g) << 8) | Clamp(b);
		}

		private static void Apply(Bitmap img, Rectangle selection, ProgressCallback cb, PixelOp op) {
			int[] px = ReadPixels(img);
			Rectangle area = Area(img, selection);
			for (int y = area.Top; y < area.Bottom; y++) {
				for (int x = area.Left; x < area.Right; x++) {
					int p = px[y * img.Width + x];
					int r = (p >> 16) & 255, g = (p >> 8) & 255, b = p & 255;
					op(ref r, ref g, ref b);
					px[y * img.Width + x] = Pixel((p >> 24) & 255, r, g, b);
				}
				cb((y - area.Top + 1) / (float)area.Height);
			}
			WritePixels(img, px);
		}

		/// <summary>A new bitmap with the 3x3 kernel applied over the area (scaled by 1/divisor).</summary>
		private static Bitmap Convolve(Bitmap img, int[] kernel, float divisor, int offset, Rectangle selection, ProgressCallback cb) {
			int[] src = ReadPixels(img);
			int[] dst = (int[])src.Clone();
			Rectangle area = Area(img, selection);
			int w = img.Width, h = img.Height;
			for (int y = area.Top; y < area.Bottom; y++) {
				for (int x = area.Left; x < area.Right; x++) {
					float r = 0, g = 0, b = 0;
					for (int k = 0; k < 9; k++) {
						int sx = Math.Min(w - 1, Math.Max(0, x + k % 3 - 1));
						int sy = Math.Min(h - 1, Math.Max(0, y + k / 3 - 1));
						int p = src[sy * w + sx];
						r += kernel[k] * ((p >> 16) & 255);
						g += kernel[k] * ((p >> 8) & 255);
						b += kernel[k] * (p & 255);
					}
					dst[y * w + x] = Pixel((src[y * w + x] >> 24) & 255, (int)(r / divisor) + offset, (int)(g / divisor) + offset, (int)(b / divisor) + offset);
				}
				cb((y - area.Top + 1) / (float)area.Height);
			}
			Bitmap result = new Bitmap(w, h, PixelFormat.Format32bppArgb);
			WritePixels(result, dst);
			return result;
		}
		#endregion

		#region filters that make a new picture
		public static Bitmap Blur(Bitmap img, Rectangle selection, ProgressCallback cb) {
			return Convolve(img, new int[] { 1, 2, 1, 2, 4, 2, 1, 2, 1 }, 16f, 0, selection, cb);
		}

		/// <summary>Outlines: the edges light on black, brighter with a higher strength.</summary>
		public static Bitmap Edges(Bitmap img, float strength, Rectangle selection, ProgressCallback cb) {
			return Convolve(img, new int[] { -1, -1, -1, -1, 8, -1, -1, -1, -1 }, 1f / strength, 0, selection, cb);
		}

		/// <summary>Two passes: a blur, then its edges drawn back in dark.</summary>
		public static Bitmap Paint(Bitmap img, Rectangle selection, ProgressCallback cb) {
			Bitmap blurred = Blur(img, selection, cb);
			Bitmap result = Convolve(blurred, new int[] { -1, -1, -1, -1, 9, -1, -1, -1, -1 }, 1f, 0, selection, cb);
			blurred.Dispose();
			return result;
		}
		#endregion

		#region filters that change the picture
		/// <summary>
		/// Spreads each channel's histogram over 0 to its level (red, green, blue), mixed in by
		/// amount out of 255.
		/// </summary>
		public static void Equalize(Bitmap img, int red, int green, int blue, int amount, Rectangle selection, ProgressCallback cb) {
			int[] px = ReadPixels(img);
			Rectangle area = Area(img, selection);
			long[][] cdf = { new long[256], new long[256], new long[256] };
			for (int y = area.Top; y < area.Bottom; y++)
				for (int x = area.Left; x < area.Right; x++)
					for (int c = 0; c < 3; c++)
						cdf[c][(px[y * img.Width + x] >> (16 - 8 * c)) & 255]++;
			long total = Math.Max(1, area.Width * area.Height);
			int[] levels = { red, green, blue };
			for (int c = 0; c < 3; c++) {
				for (int i = 1; i < 256; i++)
					cdf[c][i] += cdf[c][i - 1];
				for (int i = 0; i < 256; i++)
					cdf[c][i] = i + (cdf[c][i] * levels[c] / total - i) * amount / 255;
			}
			Apply(img, selection, cb, delegate(ref int r, ref int g, ref int b) {
				r = (int)cdf[0][r]; g = (int)cdf[1][g]; b = (int)cdf[2][b];
			});
		}

		/// <summary>Takes the red out of pixels where red clearly dominates.</summary>
		public static void RemoveRed(Bitmap img, Rectangle selection, ProgressCallback cb) {
			Apply(img, selection, cb, delegate(ref int r, ref int g, ref int b) {
				if (r > 2 * Math.Max(g, b) / 1.5)
					r = (g + b) / 2;
			});
		}

		public static void GrayScale(Bitmap img, Rectangle selection, ProgressCallback cb) {
			Apply(img, selection, cb, delegate(ref int r, ref int g, ref int b) {
				r = g = b = (r * 299 + g * 587 + b * 114) / 1000;
			});
		}

		public static void Invert(Bitmap img, Rectangle selection, ProgressCallback cb) {
			Apply(img, selection, cb, delegate(ref int r, ref int g, ref int b) {
				r = 255 - r; g = 255 - g; b = 255 - b;
			});
		}

		/// <summary>Adds percent of full brightness (negative darkens).</summary>
		public static void Brightness(Bitmap img, int percent, Rectangle selection, ProgressCallback cb) {
			int d = percent * 255 / 100;
			Apply(img, selection, cb, delegate(ref int r, ref int g, ref int b) {
				r += d; g += d; b += d;
			});
		}

		/// <summary>Stretches (or, negative, shrinks) each channel's distance from mid grey by percent.</summary>
		public static void Contrast(Bitmap img, int percent, Rectangle selection, ProgressCallback cb) {
			int f = 100 + percent;
			Apply(img, selection, cb, delegate(ref int r, ref int g, ref int b) {
				r = 128 + (r - 128) * f / 100;
				g = 128 + (g - 128) * f / 100;
				b = 128 + (b - 128) * f / 100;
			});
		}

		/// <summary>Adds grey noise of up to amount either way.</summary>
		public static void AddNoise(Bitmap img, int amount, Rectangle selection, ProgressCallback cb) {
			Apply(img, selection, cb, delegate(ref int r, ref int g, ref int b) {
				int n = mRandom.Next(-amount, amount + 1);
				r += n; g += n; b += n;
			});
		}

		/// <summary>Adds a tint: the amounts to add to each channel.</summary>
		public static void Color(Bitmap img, int red, int green, int blue, Rectangle selection, ProgressCallback cb) {
			Apply(img, selection, cb, delegate(ref int r, ref int g, ref int b) {
				r += red; g += green; b += blue;
			});
		}

		/// <summary>False colour: each pixel's brightness becomes a hue, dark red through blue.</summary>
		public static void Colorize(Bitmap img, Rectangle selection, ProgressCallback cb) {
			Apply(img, selection, cb, delegate(ref int r, ref int g, ref int b) {
				int v = (r * 299 + g * 587 + b * 114) / 1000;
				int h = v * 4 / 256, f = v * 4 % 256;
				int[] rgb = h == 0 ? new int[] { 255, f, 0 } : h == 1 ? new int[] { 255 - f, 255, 0 } : h == 2 ? new int[] { 0, 255, f } : new int[] { 0, 255 - f, 255 };
				r = rgb[0] * Math.Max(v, 64) / 255; g = rgb[1] * Math.Max(v, 64) / 255; b = rgb[2] * Math.Max(v, 64) / 255;
			});
		}
		#endregion
	}
}
