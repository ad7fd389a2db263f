/*
 * While Animate is on, draws a small blue dot that steps one eighth of a turn around the button's
 * centre every 125 ms. Animate starts or stops the timer and resets the frame. Each tick advances
 * the frame and repaints, and frame -1 draws nothing.
 */
namespace velvetia.client
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;
	using bedrock.util;

	/// <summary>
	/// The button that opens the transfers window; while Animate is on, a dot circles over its
	/// picture.
	/// </summary>
	[RCS("$Header$")]
	public class ProgressButton : Button
	{
		private Timer mTimer = new Timer();
		private int mFrame = -1;

		public ProgressButton()
		{
			mTimer.Interval = 125;
			mTimer.Tick += new EventHandler(this.Tick);
		}

		public bool Animate
		{
			get { return mTimer.Enabled; }
			set {
				mTimer.Enabled = value;
				mFrame = value ? 0 : -1;
				Invalidate();
			}
		}

		private void Tick(object sender, EventArgs e)
		{
			mFrame = (mFrame + 1) % 8;
			Invalidate();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			if (mFrame < 0)
				return;
			// Frame 2 gives angle π/2. On a 60×30 button r is 10, so the dot centres at (30, 25),
			// below the middle.
			double angle = mFrame * Math.PI / 4;
			int r = Math.Min(Width, Height) / 3;
			int x = Width / 2 + (int)(r * Math.Cos(angle)), y = Height / 2 + (int)(r * Math.Sin(angle));
			e.Graphics.FillEllipse(Brushes.RoyalBlue, x - 3, y - 3, 6, 6);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				mTimer.Dispose();
			base.Dispose(disposing);
		}
	}
}
