// Stand-in for the OpenGL binding library's GL class: the GL 1.1 functions and constants that
// the slide shows call, bound to Mesa's libGL.so.1.
using System;
using System.Runtime.InteropServices;

namespace OpenGL
{
	public unsafe class GL
	{
		const string Lib = "libGL.so.1";

		public const uint GL_TEXTURE_2D = 0x0DE1;
		public const uint GL_RGB8 = 0x8051;
		public const uint GL_BGR_EXT = 0x80E0;
		public const uint GL_UNSIGNED_BYTE = 0x1401;
		public const uint GL_SRC_ALPHA = 0x0302;
		public const uint GL_ONE = 1;
		public const uint GL_BLEND = 0x0BE2;
		public const uint GL_DEPTH_TEST = 0x0B71;
		public const uint GL_PROJECTION = 0x1701;
		public const uint GL_MODELVIEW = 0x1700;
		public const uint GL_COLOR_BUFFER_BIT = 0x4000;
		public const uint GL_DEPTH_BUFFER_BIT = 0x0100;
		public const uint GL_QUADS = 7;
		public const uint GL_MAX_TEXTURE_SIZE = 0x0D33;
		public const uint GL_TEXTURE_MIN_FILTER = 0x2801;
		public const uint GL_LINEAR = 0x2601;

		[DllImport(Lib)] public static extern void glEnable(uint cap);
		[DllImport(Lib)] public static extern void glDisable(uint cap);
		[DllImport(Lib)] public static extern void glGenTextures(int n, uint[] textures);
		[DllImport(Lib)] public static extern void glBindTexture(uint target, uint texture);
		[DllImport(Lib)] public static extern void glTexParameteri(uint target, uint pname, int param);
		[DllImport(Lib)] public static extern void glGetIntegerv(uint pname, out int param);
		[DllImport(Lib)] public static extern void glTexImage2D(uint target, int level, uint internalformat, int width, int height, int border, uint format, uint type, void* pixels);
		[DllImport(Lib)] public static extern void glBlendFunc(uint sfactor, uint dfactor);
		[DllImport(Lib)] public static extern void glViewport(int x, int y, int width, int height);
		[DllImport(Lib)] public static extern void glMatrixMode(uint mode);
		[DllImport(Lib)] public static extern void glLoadIdentity();
		[DllImport(Lib)] public static extern void glOrtho(double left, double right, double bottom, double top, double near, double far);
		[DllImport(Lib)] public static extern void glClearColor(float r, float g, float b, float a);
		[DllImport(Lib)] public static extern void glClear(uint mask);
		[DllImport(Lib)] public static extern void glColor4f(float r, float g, float b, float a);
		[DllImport(Lib)] public static extern void glBegin(uint mode);
		[DllImport(Lib)] public static extern void glEnd();
		[DllImport(Lib)] public static extern void glTexCoord2f(float s, float t);
		[DllImport(Lib)] public static extern void glVertex3f(float x, float y, float z);
		[DllImport(Lib)] public static extern void glTranslatef(float x, float y, float z);
	}
}
