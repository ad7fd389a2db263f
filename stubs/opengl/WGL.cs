// Stand-in for the OpenGL binding library's WGL class. On X11 a window handle is an X window id:
// DemoInitOpenGL makes a double-buffered GLX context for that window current, and wglSwapBuffers
// swaps its buffers. The Display and GLXContext pointers don't fit the uint handles the callers
// keep, so they stay here; the "dc" handed back is the window id itself.
using System;
using System.Runtime.InteropServices;

namespace OpenGL
{
	public class WGL
	{
		const string GLLib = "libGL.so.1";
		const string XLib = "libX11.so.6";

		[DllImport(XLib)] static extern IntPtr XOpenDisplay(IntPtr name);
		[DllImport(XLib)] static extern int XGetWindowAttributes(IntPtr dpy, IntPtr window, IntPtr attributes);
		[DllImport(XLib)] static extern IntPtr XVisualIDFromVisual(IntPtr visual);
		[DllImport(XLib)] static extern IntPtr XGetVisualInfo(IntPtr dpy, IntPtr mask, IntPtr template, out int count);
		[DllImport(GLLib)] static extern IntPtr glXCreateContext(IntPtr dpy, IntPtr visualInfo, IntPtr share, bool direct);
		[DllImport(GLLib)] static extern bool glXMakeCurrent(IntPtr dpy, IntPtr drawable, IntPtr context);
		[DllImport(GLLib)] static extern void glXSwapBuffers(IntPtr dpy, IntPtr drawable);

		static IntPtr mDisplay;

		public static void DemoInitOpenGL(uint hwnd, ref uint dc, ref uint rc)
		{
			if (mDisplay == IntPtr.Zero)
				mDisplay = XOpenDisplay(IntPtr.Zero);
			IntPtr window = (IntPtr)hwnd;
			// XWindowAttributes and XVisualInfo as laid out on LP64: the window's Visual* at 24,
			// the template's visualid at 8.
			IntPtr attributes = Marshal.AllocHGlobal(256);
			IntPtr template = Marshal.AllocHGlobal(64);
			try
			{
				if (mDisplay == IntPtr.Zero || XGetWindowAttributes(mDisplay, window, attributes) == 0)
					return;
				Marshal.WriteIntPtr(template, 8, XVisualIDFromVisual(Marshal.ReadIntPtr(attributes, 24)));
				int count;
				IntPtr info = XGetVisualInfo(mDisplay, (IntPtr)1, template, out count);
				if (info == IntPtr.Zero)
					return;
				IntPtr context = glXCreateContext(mDisplay, info, IntPtr.Zero, true);
				if (context == IntPtr.Zero || !glXMakeCurrent(mDisplay, window, context))
					return;
				dc = hwnd;
				rc = 1;
			}
			finally
			{
				Marshal.FreeHGlobal(attributes);
				Marshal.FreeHGlobal(template);
			}
		}

		public static bool wglSwapBuffers(uint dc)
		{
			glXSwapBuffers(mDisplay, (IntPtr)dc);
			return true;
		}
	}
}
