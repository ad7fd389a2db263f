/*
 * Shows a list of picture files full screen as an OpenGL slide show, each picture cross-fading
 * into the next while it slowly zooms and pans. Two Texture objects take turns: one is on screen
 * while the other receives the next picture, which is read and scaled on a background thread and
 * then handed to the form's thread for upload. The form repaints about 25 times a second, and each
 * Render call uses the tick count to start the next picture, draw a cross-fade or hold the current
 * picture.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Threading;
using System.Windows.Forms;
using OpenGL;

namespace velvetia.screensaver
{
	public class Texture
	{
		/// <summary>
		/// A picture lives FadeTicks + HoldTicks + FadeTicks = 13000 ms: fading in, held, then
		/// fading out.
		/// </summary>
		public const int FadeTicks = 3000;
		public const int HoldTicks = 7000;
		Control mInvoker;
		TextureLoadedHandler mHandler;
		int mMaxTextureSize;
		uint mIndex;
		int mW, mH;
		bool mZoomIn;
		int mZoomStartTicks;
		string mPath;
		public Texture(Control invoker, TextureLoadedHandler handler, uint index, bool zoomIn)
		{
			mInvoker = invoker;
			mHandler = handler;
			mIndex = index;
			mZoomIn = zoomIn;
			GL.glGetIntegerv(GL.GL_MAX_TEXTURE_SIZE, out mMaxTextureSize);
		}
		public uint Index { get { return mIndex; } }
		public bool ZoomIn { get { return mZoomIn; } }
		public int Width { get { return mW; } }
		public int Height { get { return mH; } }
		public int ZoomStartTicks { get { return mZoomStartTicks; } set { mZoomStartTicks = value; } }
		/// <summary>
		/// Fraction of that 13000 ms span since ZoomStartTicks; 6500 ms in gives 0.5.
		/// </summary>
		public float ZoomCycle(int ticks) { return (ticks-mZoomStartTicks)/(float)(FadeTicks+HoldTicks+FadeTicks); }
		/// <summary>
		/// Nonexistent paths are ignored, so the texture keeps its previous image.
		/// </summary>
		public void LoadTexture(string path)
		{
			System.IO.FileInfo fi = new System.IO.FileInfo(path);
			if (fi.Exists)
			{
				mPath = path;
				Thread th = new Thread(new ThreadStart(BackgroundLoadBitmap));
				th.Start();
			}
		}
		/// <summary>
		/// Stretches the picture into a square, ignoring its aspect ratio, which DrawQuad restores
		/// from Width and Height.
		/// </summary>
		Bitmap ScaleBitmapForTexture(Bitmap src)
		{
			int maxsize = Math.Max(src.Width,src.Height);
			int size = mMaxTextureSize;
			int scalesize = Math.Min(maxsize,size);
			// Halves from the OpenGL maximum until no larger than the picture's longer side;
			// maximum 2048 and a 1600x1200 picture give 1024.
			while (size > scalesize)
				size >>= 1;
			Bitmap dst = new Bitmap(size,size,System.Drawing.Imaging.PixelFormat.Format24bppRgb);
			Graphics g = Graphics.FromImage(dst);
			g.SmoothingMode = SmoothingMode.AntiAlias;
			g.InterpolationMode = InterpolationMode.HighQualityBicubic;
	        g.DrawImage(src,new Rectangle(0,0,dst.Width,dst.Height));
			g.Dispose();
			return dst;
		}

		public delegate void TextureLoadedHandler(Texture tex, Bitmap bmp);

		void BackgroundLoadBitmap()
		{
			// A picture that cannot be read or scaled is skipped silently.
			try
			{
				Bitmap dest = null;
				using(Bitmap src = new Bitmap(mPath))
				{
					mW = src.Width;
					mH = src.Height;
					// GDI+ stores the top row first, while OpenGL draws the first row at t = 0,
					// the bottom, so flipping keeps the picture upright.
					src.RotateFlip(RotateFlipType.RotateNoneFlipY);
					dest = ScaleBitmapForTexture(src);
				}
				// The upload runs on the form's thread, which created the OpenGL context; Invoke
				// waits for it, so the bitmap can be disposed afterwards.
				if (mInvoker.InvokeRequired)
					mInvoker.Invoke(mHandler,new object[] {this, dest});
				else
					mHandler(this,dest);
				dest.Dispose();
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Format24bppRgb holds bytes as blue, green, red, hence GL_BGR_EXT, and pads rows to four
		/// bytes, matching OpenGL's default unpack alignment.
		/// </summary>
		public unsafe void SetTexture(Bitmap scaledBitmap)
		{
			System.Drawing.Imaging.BitmapData bmpData =
				scaledBitmap.LockBits(new System.Drawing.Rectangle(0, 0, scaledBitmap.Width, scaledBitmap.Height), 
				System.Drawing.Imaging.ImageLockMode.ReadOnly, 
				System.Drawing.Imaging.PixelFormat.Format24bppRgb);
			GL.glBindTexture(GL.GL_TEXTURE_2D, mIndex);
			// The default minifying filter needs mipmaps, which are never uploaded; without this
			// the texture would be incomplete.
			GL.glTexParameteri(GL.GL_TEXTURE_2D, GL.GL_TEXTURE_MIN_FILTER, (int)GL.GL_LINEAR);
			GL.glTexImage2D(GL.GL_TEXTURE_2D, 0, GL.GL_RGB8, scaledBitmap.Width, scaledBitmap.Height, 0, GL.GL_BGR_EXT, GL.GL_UNSIGNED_BYTE, (void*)bmpData.Scan0);
			scaledBitmap.UnlockBits(bmpData);
		}

	}

	public class GLSlideShowForm : System.Windows.Forms.Form
	{
		static float[] LightAmbient = { 0.5f, 0.5f, 0.5f, 1.0f };
		static float[] LightDiffuse = { 1.0f, 1.0f, 1.0f, 1.0f };
		static float[] LightPosition = { 0.0f, 0.0f, 2.0f, 1.0f };

		uint mDC;
		uint mRC;
		int mW2;
		int mH2;

		uint[] gl_texture_indexes;
		Texture[] mTextures;
		/// <summary>
		/// Slot of mTextures on screen or fading out; the other slot receives the next picture.
		/// </summary>
		int mFrontTexIndex;

		ArrayList mFilePaths;
		int mPictureIndex;
		int z;
		int mBeginFadeTicksTarget;
		int mEndFadeTicksTarget;

		public GLSlideShowForm(ArrayList filepaths)
		{
			mDC = 0;
			mRC = 0;
			mW2 = 0;
			mH2 = 0;
			gl_texture_indexes = new uint[2];
			// Makes the first picture load into slot 1.
			mFrontTexIndex = 1;
			// The first increment in Render then picks picture 0.
			mPictureIndex = -1;
			z = 0;
			mBeginFadeTicksTarget = 0;
			mEndFadeTicksTarget = 0;

			mFilePaths = filepaths;
			InitializeComponent();
			SetBounds(0,0,Screen.PrimaryScreen.Bounds.Width,Screen.PrimaryScreen.Bounds.Height,BoundsSpecified.All);
			WindowState = FormWindowState.Maximized;
			Cursor.Hide();

			mW2 = Size.Width/2;
			mH2 = Size.Height/2;
			// Zero tells Render that no picture has started, so the first fade begins at once.
			mBeginFadeTicksTarget = 0;
			// The first picture is due now. Ticks are compared by their difference, which stays
			// right when the tick count is negative or wraps.
			mEndFadeTicksTarget = Environment.TickCount;
		}

		string FilePath(int index) { return (string) mFilePaths[index]; }

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(292, 266);
			this.ControlBox = false;
			this.Cursor = System.Windows.Forms.Cursors.Cross;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "GLSlideShowForm";
			this.ShowInTaskbar = false;
			this.Text = "";
			this.TopMost = true;
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.GLSlideShowForm_KeyDown);
			this.Resize += new System.EventHandler(this.GLSlideShowForm_Resize);
			this.DoubleClick += new System.EventHandler(this.GLSlideShowForm_DoubleClick);
		}
		#endregion

		void InitRenderContext()
		{
			// mRC stays 0 if no context was made; OnPaint then retries on the next paint.
			WGL.DemoInitOpenGL((uint) Handle.ToInt32(),ref mDC,ref mRC);

			GL.glEnable(GL.GL_TEXTURE_2D);

			gl_texture_indexes = new uint[2];
			GL.glGenTextures(2, gl_texture_indexes);
			mTextures = new Texture[2];
			mTextures[0] = new Texture(this,new Texture.TextureLoadedHandler(TextureLoaded),gl_texture_indexes[0],true);
			mTextures[1] = new Texture(this,new Texture.TextureLoadedHandler(TextureLoaded),gl_texture_indexes[1],false);

			// Additive blending, so fade weights alpha and 1 - alpha sum to full brightness.
			GL.glBlendFunc (GL.GL_SRC_ALPHA, GL.GL_ONE);
			GL.glEnable (GL.GL_BLEND) ;
			GL.glDisable (GL.GL_DEPTH_TEST) ;

  			GL.glViewport (0, 0, mW2*2, mH2*2);
		    GL.glMatrixMode (GL.GL_PROJECTION);
			GL.glLoadIdentity ();
		    // Pixel units with the origin at the screen centre.
		    GL.glOrtho (-mW2, mW2, -mH2, mH2, -100, 1000);
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}

		/// <summary>
		/// Each paint draws a frame, sleeps, and invalidates so another paint follows. The context
		/// is made here because it needs the window handle.
		/// </summary>
		protected override void OnPaint(PaintEventArgs args)
		{
			if (mRC == 0)
				InitRenderContext();
			if (mRC != 0)
				Render();
			// 25 fps
			
			Thread.Sleep(40);
			Invalidate(false);
		}

		void TextureLoaded(Texture sender, Bitmap bitmap)
		{
			sender.SetTexture(bitmap);
		}

		void Render()
		{
			GL.glClearColor(0,0,0,0);
			GL.glClear(GL.GL_COLOR_BUFFER_BIT + GL.GL_DEPTH_BUFFER_BIT);

			int ticks = Environment.TickCount;
			if (ticks - mEndFadeTicksTarget > 0)
			{
				mPictureIndex++;
				if (mPictureIndex >= mFilePaths.Count)
					mPictureIndex = 0;
				// Later pictures wait HoldTicks; a fade ending at 10000 schedules the next fade
				// from 17000 to 20000.
				if (mBeginFadeTicksTarget == 0)	mBeginFadeTicksTarget = ticks;
				else mBeginFadeTicksTarget = ticks + Texture.HoldTicks;
				mEndFadeTicksTarget = mBeginFadeTicksTarget + Texture.FadeTicks;
				// Loading is asynchronous, so this texture may still hold the previous picture
				// when drawing of it begins.
				// With no pictures there is nothing to load, and the screen stays black.
				if (mFilePaths.Count > 0)
					mTextures[mFrontTexIndex].LoadTexture(FilePath(mPictureIndex));
				// Zoom begins with the fade-in, so its 13000 ms cycle spans fade-in, hold and
				// fade-out.
				mTextures[mFrontTexIndex].ZoomStartTicks = mBeginFadeTicksTarget;

				// Front is now the picture on screen; the slot just loaded fades in next.
				mFrontTexIndex = 1 - mFrontTexIndex;
				DrawQuad(mTextures[mFrontTexIndex],1,z,ticks);
			}
			else if (ticks - mBeginFadeTicksTarget > 0)
			{
				int elapsed = ticks-mBeginFadeTicksTarget;
				float t = elapsed/(float) Texture.FadeTicks;
				// Cosine ease: t = 0, 0.5, 1 give alpha 1, 0.5, 0.
				float alpha = (float)(Math.Cos(t*Math.PI)+1)/2;

				DrawQuad(mTextures[mFrontTexIndex],alpha,z,ticks);
				DrawQuad(mTextures[1-mFrontTexIndex],1-alpha,z,ticks);
			}
			else
			{
				DrawQuad (mTextures[mFrontTexIndex],1,z,ticks);
			}
			WGL.wglSwapBuffers(mDC);
		}

		void Vertex(float s, float t, float x, float y, float z)
		{
			GL.glTexCoord2f(s,t);
			GL.glVertex3f(x,y,z);
		}

		void DrawQuad(Texture tex, float alpha, float z, int ticks)
		{
			const float zoomspeed = 0.4f;
			float zoomcycle = tex.ZoomCycle(ticks);
			float scaleX = tex.Width/(float) Size.Width;
			float scaleY = tex.Height/(float) Size.Height;
			// Dividing by the smaller ratio covers the screen, overflowing one way; 1600x1200 on
			// 1280x800 gives ratios 1.25 and 1.5, drawn 1280x960.
			float scaleToFit = Math.Min(scaleX,scaleY);
			float actualW2 = tex.Width/scaleToFit/2;
			float actualH2 = tex.Height/scaleToFit/2;
			// Slot 0 runs the cycle backwards, so its scale shrinks from 1.4 to 1.0 while slot 1
			// grows; successive pictures alternate.
			if (tex.ZoomIn) zoomcycle = 1-zoomcycle;
			GL.glMatrixMode(GL.GL_MODELVIEW);
			GL.glLoadIdentity();
			// Pans across the overflow: in the example, 160 excess pixels shift from -80 to +80.
			if (scaleX > scaleY)
			{
				float excessscrollX = 2*actualW2-Size.Width;
				GL.glTranslatef(excessscrollX*(zoomcycle - 0.5f),0,0);
			}
			else
			{
				float excessscrollY = 2*actualH2-Size.Height;
				GL.glTranslatef(0,excessscrollY*(zoomcycle - 0.5f),0);
			}
			float zoom = 1+zoomcycle*zoomspeed;
			actualW2 *= zoom;
			actualH2 *= zoom;
			GL.glColor4f(1,1,1,alpha);
			GL.glBindTexture(GL.GL_TEXTURE_2D, tex.Index);
			GL.glBegin (GL.GL_QUADS);
			Vertex (0, 0, -actualW2, -actualH2, z);
			Vertex (1, 0, actualW2, -actualH2, z);
			Vertex (1, 1, actualW2, actualH2, z);
			Vertex (0, 1, -actualW2, actualH2, z);
			GL.glEnd ();
		}

		void GLSlideShowForm_Resize(object sender, System.EventArgs e)
		{
			mW2 = Size.Width/2;
			mH2 = Size.Height/2;
		}

		/// <summary>
		/// Only Escape closes; the hidden cursor is shown first.
		/// </summary>
		private void GLSlideShowForm_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			switch(e.KeyCode)
			{
				case Keys.Escape:
					Cursor.Show();
					Close();
					break;
			}
		}

		private void GLSlideShowForm_DoubleClick(object sender, System.EventArgs e)
		{
			Cursor.Show();
			Close();
		}
	}
}
