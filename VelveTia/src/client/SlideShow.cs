/*
 * Covers the primary screen with a borderless, topmost black window and hides the cursor. It then
 * shows each file in turn, fitted and centred, wrapping back to the first. The constructor loads
 * the first picture before the timer starts. Each tick disposes the previous bitmap, loads the
 * next one and repaints. End stops the timer, shows the cursor and closes.
 */
namespace velvetia.client
{
	using System;
	using System.Collections;
	using System.Drawing;
	using System.Windows.Forms;
	using bedrock.util;
	using velvetia.util;

	/// <summary>
	/// The plain slide show: the pictures full screen, one after another; Esc or a double-click
	/// ends it.
	/// </summary>
	[RCS("$Header$")]
	public class SlideShow : System.Windows.Forms.Form
	{
		/// <summary>
		/// The timer interval in milliseconds, so each picture stays up for five seconds.
		/// </summary>
		public const int HoldTicks = 5 * 1000;

		private System.Windows.Forms.Timer timer;
		private System.ComponentModel.IContainer components;
		private ArrayList mFilePaths;
		private int mPictureIndex = -1;
		private Bitmap mPicture;

		public SlideShow(ArrayList filePaths)
		{
			mFilePaths = filePaths;
			InitializeComponent();
			// Double buffering with all painting done in OnPaint keeps the full-screen redraw from
			// flickering.
			SetStyle(ControlStyles.DoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint, true);
			SetBounds(0, 0, Screen.PrimaryScreen.Bounds.Width, Screen.PrimaryScreen.Bounds.Height, BoundsSpecified.All);
			WindowState = FormWindowState.Maximized;
			Cursor.Hide();
			NextPicture(this, EventArgs.Empty);
			timer.Start();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing ) {
				if (components != null) 
					components.Dispose();
				if (mPicture != null)
					mPicture.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.timer = new System.Windows.Forms.Timer(this.components);
			// 
			// timer
			// 
			this.timer.Interval = HoldTicks;
			this.timer.Tick += new System.EventHandler(this.NextPicture);
			// 
			// SlideShow
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.Black;
			this.ClientSize = new System.Drawing.Size(292, 266);
			this.ControlBox = false;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SlideShow";
			this.ShowInTaskbar = false;
			this.Text = "";
			this.TopMost = true;
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.SlideShow_KeyDown);
			this.DoubleClick += new System.EventHandler(this.SlideShow_DoubleClick);
		}
		#endregion

		private void NextPicture(object sender, EventArgs e)
		{
			// Starting from -1, the first call shows index 0. With three files the order runs 0,
			// 1, 2, 0.
			mPictureIndex = (mPictureIndex + 1) % mFilePaths.Count;
			if (mPicture != null)
				mPicture.Dispose();
			mPicture = IO.LoadBitmap((string)mFilePaths[mPictureIndex]);
			Invalidate();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			e.Graphics.Clear(Color.Black);
			if (mPicture != null)
				e.Graphics.DrawImage(mPicture, Geometry.FitSizeCenteredIn(mPicture.Size, ClientRectangle));
		}

		private void SlideShow_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Escape)
				End();
		}

		private void SlideShow_DoubleClick(object sender, System.EventArgs e)
		{
			End();
		}

		private void End()
		{
			timer.Stop();
			Cursor.Show();
			Close();
		}
	}
}
