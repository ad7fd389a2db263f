// Stand-in for JCMLib.NotifyIconEx: the tray icon with balloons, through
// System.Windows.Forms.NotifyIcon.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace JCMLib
{
	public class NotifyIconEx : Component
	{
		public delegate void BalloonClickedCallback(object state);

		public enum NotifyInfoFlags
		{
			Info
		}

		NotifyIcon mIcon = new NotifyIcon();
		BalloonClickedCallback mCallback;
		object mCallbackState;

		public event EventHandler Click;
		public event EventHandler DoubleClick;
		public event EventHandler BalloonClick;

		public NotifyIconEx()
		{
			mIcon.Click += delegate(object s, EventArgs e) { if (Click != null) Click(this, e); };
			mIcon.DoubleClick += delegate(object s, EventArgs e) { if (DoubleClick != null) DoubleClick(this, e); };
			mIcon.BalloonTipClicked += delegate(object s, EventArgs e)
			{
				if (BalloonClick != null)
					BalloonClick(this, e);
				if (mCallback != null)
					mCallback(mCallbackState);
			};
		}

		public ContextMenu ContextMenu { get { return mIcon.ContextMenu; } set { mIcon.ContextMenu = value; } }
		public Icon Icon { get { return mIcon.Icon; } set { mIcon.Icon = value; } }
		public string Text { get { return mIcon.Text; } set { mIcon.Text = value; } }
		public bool Visible { get { return mIcon.Visible; } set { mIcon.Visible = value; } }

		/// <summary>Shows a balloon; a click on it calls cb with state.</summary>
		public void ShowBalloon(string title, string text, BalloonClickedCallback cb, object state, NotifyInfoFlags flags, int timeout)
		{
			mCallback = cb;
			mCallbackState = state;
			mIcon.ShowBalloonTip(timeout, title, text, ToolTipIcon.Info);
		}

		public void Remove()
		{
			mIcon.Visible = false;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				mIcon.Dispose();
			base.Dispose(disposing);
		}
	}
}
