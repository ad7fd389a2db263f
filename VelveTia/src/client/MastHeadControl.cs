using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.Windows.Forms;
using Salamander.Windows.Forms;
using bedrock.util;

namespace velvetia.client 
{
	///<summary>
	/// Simply draws the masthead image and then whatever animations we like
	/// on a composed frame.  May have one day been important also for true
	/// alpha blending; but we've moved to 2003 l.n.f.
	/// <seealso cref="velvetia.util.IO.ResourceBitmapNamed">ResourceBitmapNamed</seealso>
  ///</summary>
	public class MastHeadControl : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.Timer timer;
		private System.ComponentModel.IContainer components;
		private Image image = null;
		private float lastr = 25.55f;
		private float rotation = 0;
		
		public MastHeadControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
			// Double buffering prevents flicker, since the control is repainted on every 33 ms
			// timer tick.
			SetStyle(ControlStyles.DoubleBuffer, true); // double buffer
			SetStyle(ControlStyles.AllPaintingInWmPaint, true); // dont draw bg
			SetStyle(ControlStyles.UserPaint, true);
			image = velvetia.util.IO.ResourceBitmapNamed("img.loginMasthead.png");
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}


		protected override void OnPaint ( PaintEventArgs e )
		{
			Graphics gr = e.Graphics;
			gr.DrawImageUnscaled(image, Point.Empty);
			// The ring is drawn only while animating. Each paint turns it another 12 degrees, so a
			// full turn takes 30 paints, about one second at 33 ms.
			if (timer.Enabled) {
				Pen pen = new Pen(Color.White, 10);
				pen.DashStyle = DashStyle.Dot;
				GraphicsState state = gr.Save();
				// Scaling by DpiY/96 keeps the ring centre at 101,48 aligned with the image when
				// the display uses large fonts.
				gr.ScaleTransform(gr.DpiY / 96, gr.DpiY / 96);
				gr.TranslateTransform(101,48);
				gr.RotateTransform(rotation = rotation - 12);
				gr.DrawEllipse(pen, -lastr, -lastr, lastr + lastr, lastr + lastr);
				gr.Restore(state);
				pen.Dispose();
			}
			// The image is painted again over the ring so its opaque parts cover the ring, and the
			// ring shows only through the transparent areas.
			gr.DrawImageUnscaled(image, Point.Empty);
		}

		public bool Animate { 
			get { return timer.Enabled; }
			set  {
				timer.Enabled = value;
				// Repainting on stop removes the last ring frame, because OnPaint skips the ring
				// once the timer is off.
				if (!value) Invalidate();
			}
		}

		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			this.timer = new System.Windows.Forms.Timer(this.components);
			this.timer.Interval = 33;
			this.timer.Tick += new System.EventHandler(this.timer_Tick);
			this.BackColor = System.Drawing.Color.FromArgb(255,192,128);
			this.Name = "MastHeadControl";
			this.Size = new System.Drawing.Size(206,120);
		}


		private void timer_Tick(object sender, EventArgs e) {
			Invalidate();
		}
	}
}
