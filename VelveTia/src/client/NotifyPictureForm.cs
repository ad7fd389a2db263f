/*
 * Shows queued picture thumbnails one at a time in a small pop-up at the bottom-right of the
 * primary screen's working area. SetFile adds a FileElement to a shared queue and, when idle,
 * starts a timer. The timer's Tick runs a state machine: slide up, hold, fade out, then either
 * fade the next queued picture in or hide. The queue is locked by both SetFile and Tick. Clicking
 * the window raises PictureClick with the picture being shown.
 */
namespace velvetia.client
{
	using System;
	using System.Collections;
	using System.Drawing;
	using System.Windows.Forms;
	using velvetia.protocol;
	using velvetia.util;
	using SWF = System.Windows.Forms;

	/// <summary>
	/// Pop-up window that slides a picture thumbnail up from the bottom of the screen.
	/// </summary>
	public class NotifyPictureForm : System.Windows.Forms.Form {
		private const int border = 1 ;
		/// <summary>
		/// Durations in milliseconds; Tick divides the time elapsed since mStartTicks by them to
		/// get animation progress, where 1 means done.
		/// </summary>
		private const int mSlideTicks = 2000;
		private const int mFadeTicks = 1000;
		private const int mHoldTicks = 5000;
		private enum States {none = 0, slide, hold, fadeout, fadein};
		private System.Windows.Forms.Timer mTimer;
		private States mState = States.none;
		private int mStartTicks;
		private FileElement mCurrentFile;
		private Queue mQueue;

		public delegate void PictureClickedHandler(FileElement fe);
		public event PictureClickedHandler PictureClick;
		
		private static NotifyPictureForm instance;
		
		public NotifyPictureForm() {
			InitializeComponent();
			Enabled = false;
			mTimer = new System.Windows.Forms.Timer();
			mTimer.Tick += new EventHandler(Tick);
			mQueue = new Queue();
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(250, 250);
			this.ControlBox = false;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "NotifyPictureForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Click += new System.EventHandler(this.NotifyPictureForm_Click);

		}
		#endregion

		public static NotifyPictureForm Instance() {
			if (instance == null) instance = new NotifyPictureForm();
			return instance;
		}

		public void SetFile(FileElement fe) {
			lock (mQueue) {
				mQueue.Enqueue(fe);
				// Only an idle form starts the cycle; otherwise the file waits in the queue until
				// the current picture fades out.
				if (mState == States.none) {
					mTimer.Interval = 30;
					mTimer.Start();
					// StartNext runs while the state is still none, so the window is placed just
					// below the working area and can slide up into view.
					StartNext();
					mState = States.slide;
					Win32Window.SetVisibleNoActivate(this, true);
				}
			}
		}

		private void StartNext() {
			mStartTicks = Environment.TickCount;
			mCurrentFile = (FileElement) mQueue.Dequeue();
			this.BackgroundImage = mCurrentFile.Thumbnail ;
			this.Size = new Size(BackgroundImage.Width + border + border, BackgroundImage.Height + border + border);
			Rectangle rect = SWF.Screen.PrimaryScreen.WorkingArea;
			this.Location = new Point(rect.Width - this.Width, rect.Height - (mState == States.none ? 0 : this.Height));
		}

		private void Tick(object sender, EventArgs args) {
			// Sine easing: after 1000 ms of a 2000 ms slide, x is 0.5 and y is sin(π/4), about
			// 0.71, so the window shows 71% of its height at 71% opacity.
			double x = (Environment.TickCount - mStartTicks) / (double) mSlideTicks;
			double y = Math.Sin(x * Math.PI / 2);
			double x2 = (Environment.TickCount - mStartTicks) / (double) mFadeTicks;
			double y2 = Math.Sin(x2 * Math.PI / 2);
			switch (mState) {
				case States.slide: // slide up
					if (x >= 1) {
						mState = States.hold;
						// The next tick comes after the whole hold time and only switches to fade
						// out.
						mTimer.Interval = mHoldTicks;
						y = 1;
						this.Opacity = 1;
					} else {
						this.Opacity = y;
					}
					this.Location = new Point(
						this.Location.X,
						SWF.Screen.PrimaryScreen.WorkingArea.Height - (int) (y * this.Height));
					break;
				case States.hold: // hold
					mState = States.fadeout;
					mTimer.Interval = 30;
					mStartTicks = Environment.TickCount;
					break;
				case States.fadeout: // fade out
					if (x2 >= 1) {
						this.Opacity = 0;
						lock (mQueue) {
							if (mQueue.Count == 0) {
								mState = States.none;
								mTimer.Stop();
								this.Hide();
							} else {
								mState = States.fadein;
								StartNext();
							}
						}
					} else {
						this.Opacity = 1 - y2;
					}
					break;
				case States.fadein: // fade new in
					if (x2 >= 1) {
						mState = States.hold;
						mTimer.Interval = 3000;
						this.Opacity = 1;
					} else {
						this.Opacity = y2;
					}
					break;
			}
		}

		private void NotifyPictureForm_Click(object sender, EventArgs e) {
			if ( PictureClick != null ) {
				PictureClick(mCurrentFile);
			}
		}
	}
}
