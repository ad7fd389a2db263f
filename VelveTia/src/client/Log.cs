/*
 * Routes log messages to up to three outputs: debug output, the progress form's log, and a balloon
 * on the tray icon. Which outputs are used depends on the LogType flags. The progress form is
 * created once, in the static constructor. Balloons are shown only after SetNotifyIcon has
 * supplied an icon, and GetReadyToDispose needs that icon to be set.
 */
using System;
using System.Diagnostics;

using bedrock.util;
using JCMLib;

namespace velvetia.client {
  public class Log {
	private static ProgressForm mProgress;
	private static NotifyIconEx mNotifyIcon;
	static Log() {
	  mProgress = new ProgressForm();
	}

	public static ProgressForm Progress {
	  get {
		return mProgress;
	  }
	}
	
	public static void ShowProgress() {
	  mProgress.Show();
	  mProgress.BringToFront();
	}

	public static void SetNotifyIcon(NotifyIconEx ni) {
	  mNotifyIcon = ni;
	}
	
	public static void GetReadyToDispose() {
	  mNotifyIcon.Remove();
	  mNotifyIcon.Dispose();
	  mNotifyIcon = null;
	}

	public static void Message(string s1) { Message(s1,"",LogType.debug); }

	public static void Message(string s1, string s2,LogType type) {
	  Message(s1, s2, type, null, null);
	}
	
	/// <summary>
	/// Each LogType flag is tested bitwise, so a combined value such as LogType.all reaches every
	/// output. The balloon is skipped when no icon is set. The callback is wrapped in a new
	/// delegate only when one is given.
	/// </summary>
	public static void Message(string s1, string s2, LogType type, NotifyIconEx.BalloonClickedCallback MyCallback, object MyCallbackState) {
	  if ((type & LogType.debug) != 0)
		Debug.WriteLine(s1 + " " + s2, DateTime.Now.ToShortTimeString());
	  if ((type & LogType.eventlog) != 0)
		mProgress.Log(s1,s2);
	  if ((type & LogType.balloon) != 0 && mNotifyIcon != null)
		mNotifyIcon.ShowBalloon(s1, s2,
								(MyCallback == null)?null:
								new NotifyIconEx.BalloonClickedCallback(MyCallback),
								MyCallbackState, NotifyIconEx.NotifyInfoFlags.Info,
								1000);
	}

	private void Dispose() {
	  mProgress.Close();
	  mProgress.Dispose();
	  mNotifyIcon.Remove();
	  mNotifyIcon.Dispose();
	}
  }
}
