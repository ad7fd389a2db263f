/*
 * Checks once a second, through a Windows Forms timer, how long it has been since the last desktop
 * input reported by the native IdleTracker library. It raises IdleStateChanged when that time
 * crosses the timeout in either direction. The constructor initializes the native tracker, and
 * Dispose ends it.
 */
namespace velvetia.util {
  using System;
  using System.Runtime.InteropServices;
  using System.Windows.Forms;
  using bedrock.util;

  [RCS("$Header: /opt/cvs/VelveTia/VelveTia/velvetia/util/Idle.cs,v 1.2 2003/03/04 20:37:04 devuser Exp $")]
  public class Idle {
    /* Initialize the Idle Tracker */
    [DllImport("IdleTracker.dll", CallingConvention=CallingConvention.Cdecl)]
    public static extern int IdleTrackerInit();

    /* Cleanup the Idle Tracker */
    [DllImport("IdleTracker.dll", CallingConvention=CallingConvention.Cdecl)]
    public static extern void IdleTrackerTerm();

    /* Returns number of ms since user activity on desktop */
    [DllImport("IdleTracker.dll", CallingConvention=CallingConvention.Cdecl)]
    public static extern int IdleTrackerGetLastTickCount();

    public void Dispose() { IdleTrackerTerm(); }

    int GetTickCount() { 
      return Environment.TickCount;
    }

    public delegate void IdleHandler(bool isIdle);
    public event IdleHandler IdleStateChanged;

    public Idle(int timeout) {
      mTimeout = timeout;
      mIsIdle = false;
      IdleTrackerInit();
      // A Windows Forms Timer fires on the thread that created it, so IdleStateChanged handlers
      // run on that UI thread.
      Timer timer = new Timer();
      timer.Interval = 1000;
      timer.Tick += new EventHandler(this.Tick);
      timer.Start();
    }
    int mTimeout;
    bool mIsIdle;

    void Tick (object sender, EventArgs args) {
      // Subtracts the tracker's last-input tick count from Environment.TickCount, both in
      // milliseconds. For example, 50000 minus 20000 gives 30000 ms without input.
      int elapsed = GetTickCount() - IdleTrackerGetLastTickCount();
      // The event fires only on transitions. An elapsed time exactly equal to the timeout changes
      // neither state.
      if (mIsIdle) {
        if (elapsed < mTimeout) {
          mIsIdle = false;
          if (IdleStateChanged != null)
            IdleStateChanged(false);
        }
      } else if (elapsed > mTimeout) {
        mIsIdle = true;
        if (IdleStateChanged != null)
          IdleStateChanged (true);
      }
    }
  }
}
