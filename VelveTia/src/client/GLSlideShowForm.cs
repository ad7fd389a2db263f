/*
 * Runs a full-screen OpenGL slideshow that cross-fades through a list of image paths. The first
 * paint creates the GL context and two textures. After that, each paint renders a frame, sleeps 40
 * ms and invalidates itself, so painting drives the animation loop. Render picks the phase from
 * TickCount. After the end target it loads the next picture and swaps the textures' roles; inside
 * the fade window it draws both with complementary alpha; otherwise it draws the front one alone.
 * DrawQuad sizes each picture to cover the form, then pans and enlarges it by its zoom value.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;
using OpenGL;

namespace velvetia.client
{
	public class GLSlideShowForm : System.Windows.Forms.Form
	{
		// opengl
		private uint mDC;
		/// <summary>
		/// mRC stays 0 until InitRenderContext has created a context, and OnPaint uses that to
		/// decide whether to initialise.
		/// </summary>
		private uint mRC;
		
		// window
		private int mW2;
		/// <summary>
		/// Half the form size in pixels; the orthographic projection spans -mW2..mW2 and -mH2..mH2,
		/// so one GL unit is one pixel with the origin at the centre.
		/// </summary>
		private int mH2;
		
		// textures
		private uint[] gl_texture_indexes = new uint[2];
		private Texture[] mTextures;
		
		// animation
		private int mFrontTexIndex = 1;
		
		// pictures
		private ArrayList mFilePaths;
		/// <summary>
		/// Incremented before each load, so starting at -1 makes the first picture index 0.
		/// </summary>
		private int mPictureIndex = -1;
		
		// zoom
		private int z = 0;
		/// <summary>
		/// Zero marks that no picture has been shown yet, so Render starts the first fade at once
		/// instead of after a hold.
		/// </summary>
		private int mBeginFadeTicksTarget = 0;
		private int mEndFadeTicksTarget = 0;

		public GLSlideShowForm(System.Collections.ArrayList filepaths)
		{
			// The list must hold at least one path, because Render indexes it without checking for
			// an empty list.
			mFilePaths = filepaths;

			//
			// Required for Windows Form Designer support
			//
			this.InitializeComponent();
			
			// set windows size        
			this.SetBounds(0, 0, Screen.PrimaryScreen.Bounds.Width, Screen.PrimaryScreen.Bounds.Height, BoundsSpecified.All);
			this.WindowState = FormWindowState.Maximized;

			// Hidden for the slideshow; both ways of closing the form show it again.
			Cursor.Hide();
			mW2 = Size.Width / 2;
			mH2 = Size.Height / 2;

			mBeginFadeTicksTarget = 0;
			// The first picture is due now. Ticks are compared by their difference, which stays
			// right when the tick count is negative or wraps.
			mEndFadeTicksTarget = System.Environment.TickCount;
		}
		
		private String FilePath(int index)
		{
			return (String)mFilePaths[index];
		}
		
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
			//
			// GLSlideShowForm
			//
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(292, 266);
			this.ControlBox = false;
			this.Cursor = Cursors.Cross;
			this.FormBorderStyle = FormBorderStyle.None;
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

		// rendering
		private static float[] LightAmbient = new float[] {0.5f, 0.5f, 0.5f, 1.0f};
		private static float[] LightDiffuse = new float[] {1.0f, 1.0f, 1.0f, 1.0f};
		private static float[] LightPosition = new float[] {0.0f, 0.0f, 2.0f, 1.0f};

		// rendering context
		private void InitRenderContext()
		{
			WGL.DemoInitOpenGL((uint)Handle.ToInt32(), ref mDC, ref mRC);

			// setup textures
			GL.glEnable(GL.GL_TEXTURE_2D);
			gl_texture_indexes = new uint[2];
				
			// Gen two textures in the texture array
			GL.glGenTextures(2, gl_texture_indexes);

			// Both textures report finished loads through TextureLoaded, which hands the bitmap
			// back to the same texture.
			mTextures = new Texture[2];
			mTextures[0] = new Texture(this, new Texture.TextureLoadedHandler(TextureLoaded), gl_texture_indexes[0], true);
			mTextures[1] = new Texture(this, new Texture.TextureLoadedHandler(TextureLoaded), gl_texture_indexes[1], false);
			
			// setup blending
			GL.glBlendFunc(GL.GL_SRC_ALPHA, GL.GL_ONE);
			// Additive blending (source alpha, one) sums the two cross-fading quads, whose alphas
			// add up to 1; depth testing is off so both quads at the same z are drawn.
			GL.glEnable(GL.GL_BLEND);
			GL.glDisable(GL.GL_DEPTH_TEST);
			
			// setup viewport
			GL.glViewport(0, 0, mW2 * 2, mH2 * 2);
			
			// setup coords
			GL.glMatrixMode(GL.GL_PROJECTION);
			GL.glLoadIdentity();
			GL.glOrtho( -mW2, mW2, -mH2, mH2, -100.0f, 1000.0f);
		}

		// rendering
		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}
		
		protected override void OnPaint(PaintEventArgs args)
		{
			if (mRC == 0)
				InitRenderContext();
			
			if (mRC != 0)
				Render();

			// Sleeping and then invalidating schedules the next paint, which caps the loop at
			// roughly 25 frames per second.
			Thread.Sleep(40);
			Invalidate(false);
		}

		private void TextureLoaded(Texture sender, Bitmap bitmap)
		{
			sender.SetTexture(bitmap);
		}
		
		private void Render() 
		{
			// Render OpenGL scene
			GL.glClearColor(0, 0, 0, 0);
			GL.glClear( GL.GL_COLOR_BUFFER_BIT | GL.GL_DEPTH_BUFFER_BIT );
			
			int ticks = System.Environment.TickCount;
			if (ticks - mEndFadeTicksTarget > 0)
			{
				// next
				mPictureIndex++;
				if (mPictureIndex >= mFilePaths.Count)
					mPictureIndex = 0;
				
				// setup fade target
				if (mBeginFadeTicksTarget == 0)
					mBeginFadeTicksTarget = ticks;
				else
					mBeginFadeTicksTarget = ticks + Texture.HoldTicks;
				
				// Apart from the first picture, the next fade begins HoldTicks from now and ends
				// FadeTicks later. The new picture is loaded into the current front texture, and
				// the swap then makes the other texture the front. So mFrontTexIndex names the
				// picture fading out and 1 - mFrontTexIndex the one fading in.
				mEndFadeTicksTarget = mBeginFadeTicksTarget + Texture.FadeTicks;
				
				// set file
				mTextures[mFrontTexIndex].LoadTexture(FilePath(mPictureIndex));
                
				// setup zoom
				mTextures[mFrontTexIndex].ZoomStartTicks = mBeginFadeTicksTarget;
				
				// change textures
				mFrontTexIndex = 1 - mFrontTexIndex;
				
				// draw front picture only
				DrawQuad(mTextures[mFrontTexIndex], 1.0f, z, ticks);
			}
			else if (ticks - mBeginFadeTicksTarget > 0)
			{
				int dt = ticks - mBeginFadeTicksTarget;
				float t = dt / (float)Texture.FadeTicks;
				// Cosine ease: alpha is 1 at dt = 0, 0.5 at half of FadeTicks and 0 at FadeTicks,
				// so the outgoing picture fades smoothly while the incoming one gets 1 - alpha.
				float alpha = (float)(Math.Cos(t * Math.PI) + 1.0) / 2.0f;
				
				// draw both
				DrawQuad(mTextures[mFrontTexIndex], alpha, z, ticks);
				DrawQuad(mTextures[1 - mFrontTexIndex], 1.0f - alpha, z, ticks);
			}
			else
			{
				// draw front picture only
				DrawQuad(mTextures[mFrontTexIndex], 1.0f, z, ticks);
			}

			// Double-buffered: nothing drawn above becomes visible until this swap.
			WGL.wglSwapBuffers (mDC);			
		}
		
		private void Vertex(float s, float t, float x, float y, float z)
		{
			GL.glTexCoord2f(s, t); 
			GL.glVertex3f(x, y, z);
		}
		
		private void DrawQuad(Texture tex, float alpha, float z, int ticks)
		{
			//// zoom
			float zoom = tex.ZoomCycle(ticks);
			
			// calc dimensions
			float scaleX = (float)tex.Width / this.Size.Width;
			float scaleY = (float)tex.Height / this.Size.Height;
			float scaleToFit = Math.Min(scaleX, scaleY);
			// Dividing by the smaller ratio makes the picture cover the form. For a 1600x900
			// texture on an 800x600 form, the ratios are 2 and 1.5, giving w2 = 533.3 and h2 =
			// 300: the height fits and the width overflows.
			float w2 = tex.Width / scaleToFit / 2.0f;
			float h2 = tex.Height / scaleToFit / 2.0f;
            
			// flip zoom if needed
			if( tex.ZoomIn)
				zoom = 1.0f - zoom;

			// calc origin
			GL.glMatrixMode(GL.GL_MODELVIEW);
			GL.glLoadIdentity();

			if (scaleX > scaleY)
			{
				// h -> fixed
				// w -> variable
				float diff = 2.0f * w2 - this.Size.Width;
				// Pans across the overflow; in the example diff is 266.7, so x moves from -133.3
				// at zoom 0 to +133.3 at zoom 1, showing one edge and then the other.
				GL.glTranslatef(diff * (zoom - 0.5f), 0, 0);
			} 
			else
			{
				// w -> fixed
				// h -> variable
				float diff = 2.0f * h2 - this.Size.Height;
				GL.glTranslatef(0, diff * (zoom - 0.5f), 0);
			}
			
			// zoom points
			float zoomFactor = 1.0f + zoom * 0.4f;
			// The quad grows by up to 40 percent when zoom reaches 1.
			w2 *= zoomFactor;
			h2 *= zoomFactor;
			
			// setup texture
			GL.glColor4f(1, 1, 1, alpha);
			GL.glBindTexture(GL.GL_TEXTURE_2D, tex.Index);
			
            // draw
			GL.glBegin(GL.GL_QUADS);
				// Texture coordinates 0..1 map the whole texture onto the quad.
				Vertex (0.0f, 0.0f,    -w2,  -h2, z);
				Vertex (1.0f, 0.0f,    w2,  -h2, z);
				Vertex (1.0f, 1.0f,    w2,   h2, z);
				Vertex (0.0f, 1.0f,    -w2,   h2, z);
			GL.glEnd();
		}
		
		// event handlers
		private void GLSlideShowForm_Resize(object sender, System.EventArgs e)
		{
			mW2 = Size.Width / 2;
			mH2 = Size.Height / 2;
		}
		
		private void GLSlideShowForm_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			switch (e.KeyCode)
			{
				// Only Escape is handled; other keys are ignored.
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
