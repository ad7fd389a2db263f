/*
 * Loads an image file on a background thread, flips it, and scales it into a square power-of-two
 * 24-bit bitmap. The bitmap is handed to a TextureLoadedHandler, which runs on the invoker
 * control's thread when that thread differs. SetTexture uploads such a bitmap into the OpenGL
 * texture named by Index. Width and Height keep the image's original size, because the scaled
 * bitmap is always square. FadeTicks, HoldTicks and ZoomCycle describe the timing of one zoom
 * cycle.
 */
using bedrock.util;
using System;
using System.Drawing;
using System.ComponentModel;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using OpenGL;
using velvetia.util;
using velvetia.protocol;

namespace velvetia.client
{
	[RCS("$Header: /opt/cvs/VelveTia/VelveTia/velvetia/client/GLSlideShowForm.cs,v 1.2 2003/04/12 23:31:32 devuser Exp $")]
	class Texture
	{
		/// <summary>
		/// One cycle is 3000*2+7000 = 13000 ticks.
		/// </summary>
		public const int FadeTicks = 3 * 1000;
		public const int HoldTicks = 7 * 1000;

		public Texture(System.Windows.Forms.Control invoker, TextureLoadedHandler handler, uint index, bool zoomIn)
		{
			mInvoker = invoker;
			mHandler = handler;
			mIndex = index;
			mZoomIn = zoomIn;
			// Queried on the constructing thread, so an OpenGL context must be current there.
			GL.glGetIntegerv(GL.GL_MAX_TEXTURE_SIZE, out mMaxTextureSize);
		}

		public uint Index { get { return mIndex; } }
		public bool ZoomIn { get { return mZoomIn; } }
		public int Width { get { return mW; } }
		public int Height { get { return mH; } }
		public int ZoomStartTicks { get { return mZoomStartTicks; } set { mZoomStartTicks = value; } }

		/// <summary>
		/// The fraction of the cycle that has elapsed, not clamped. Example: a start of 1000 and
		/// ticks of 7500 give 6500/13000 = 0.5. It goes past 1 once the cycle is over.
		/// </summary>
		public float ZoomCycle(int ticks) { return (ticks - mZoomStartTicks) / (float)(FadeTicks * 2 + HoldTicks); } 

		public delegate void TextureLoadedHandler(Texture tex, Bitmap bmp);

		private System.Windows.Forms.Control mInvoker;
		private TextureLoadedHandler mHandler;
		private int mMaxTextureSize;
		private uint mIndex;
		private int mW;
		private int mH;
		private bool mZoomIn;
		private int mZoomStartTicks;
		private string mPath;

		public void LoadTexture(string path)
		{
			FileInfo info = new FileInfo(path);
			// When the file is missing, no thread starts and the handler is never called.
			if (info.Exists)
			{
				mPath = path;
				System.Threading.Thread loader = new System.Threading.Thread(new System.Threading.ThreadStart(this.BackgroundLoadBitmap));
				loader.Start();
			}
		}

		private Bitmap ScaleBitmapForTexture(Bitmap src)
		{
			// Example: with a maximum of 2048 and a 1000x600 image, drawSize is 1000 and texSize
			// halves to 1024 and then to 512. The image is stretched to 512x512.
			int largestDim = Math.Max(src.Width, src.Height);
			int texSize = mMaxTextureSize;
			int drawSize = Math.Min(largestDim, texSize);
			
			// Shrink the texture to the nearest power of 2 to the largest dimension of the image and no larger than the maximum texture size.
			while (texSize > drawSize)
				texSize = texSize >> 1;

			// Convert the incoming bitmap into a standard default bitmap that opengl can load without fiddling with
			// special properties that the incoming bitmap might have.
			Bitmap dst = new Bitmap(texSize, texSize, PixelFormat.Format24bppRgb);
			Graphics g = Graphics.FromImage(dst);
			g.SmoothingMode = SmoothingMode.AntiAlias;
			g.InterpolationMode = InterpolationMode.HighQualityBicubic;
			g.DrawImage(src, new Rectangle(0, 0, dst.Width, dst.Height));
			g.Dispose();
			return dst;
		}

		private void BackgroundLoadBitmap()
		{
			try
			{
				// The lock is held across the handler call as well as the file read.
				lock (AtomicFileStream.FileLock)
				{
					Bitmap scaledBitmap = null;
					using (Bitmap loadedBitmap = new Bitmap(this.mPath))
					{
						this.mW = loadedBitmap.Width;
						this.mH = loadedBitmap.Height;
						// Flipped because OpenGL treats the first row of texture data as the
						// bottom of the image.
						loadedBitmap.RotateFlip(RotateFlipType.RotateNoneFlipY);
						scaledBitmap = this.ScaleBitmapForTexture(loadedBitmap);
					}
					// Invoke blocks until the handler returns, so the bitmap is disposed only
					// afterwards, and the handler must not keep it.
					if (this.mInvoker.InvokeRequired)
						this.mInvoker.Invoke(this.mHandler, new object[]{this, scaledBitmap});
					else
						this.mHandler(this, scaledBitmap);

					scaledBitmap.Dispose();
				}
			}
			catch (Exception)
			{
				// On any failure, only a debug message is logged and the handler is not called.
				Log.Message("LoadTexture", "Failed to load image at " + this.mPath, LogType.debug);
			}
		}

		public void SetTexture(Bitmap scaledBitmap)
		{
			// GDI+ stores 24-bit pixels in blue, green, red byte order, which matches GL_BGR_EXT.
			BitmapData data = scaledBitmap.LockBits(new Rectangle(0, 0, scaledBitmap.Width, scaledBitmap.Height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
			GL.glBindTexture(GL.GL_TEXTURE_2D, this.mIndex);
			GL.glTexParameteri(GL.GL_TEXTURE_2D, GL.GL_TEXTURE_MIN_FILTER, (int)GL.GL_LINEAR);
			unsafe
			{
				// Upload the bitmap pixels into the bound texture.
				GL.glTexImage2D(GL.GL_TEXTURE_2D, 0, GL.GL_RGB8, scaledBitmap.Width, scaledBitmap.Height, 0,
					GL.GL_BGR_EXT, GL.GL_UNSIGNED_BYTE, (void*)data.Scan0);
			}
			scaledBitmap.UnlockBits(data);
		}
	}
}
