// Stand-in for CsGL (the CsGL.OpenGL wrapper), which is not available: the GLU tessellator calls
// that ICApplication's Triangulator makes, handed on to the system's GLU library (libGLU.so.1).
using System;
using System.Runtime.InteropServices;

namespace CsGL.OpenGL
{
	/// <summary>A GLU tessellation object (a native GLUtesselator pointer).</summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct GLUtesselator
	{
		public IntPtr Handle;
	}

	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate void GLUtessBeginProc(uint type);
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate void GLUtessEndProc();
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate void GLUtessEdgeFlagProc(byte flag);
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	public delegate void GLUtessVertexProc(IntPtr data);

	public class GL
	{
		const string Lib = "libGLU.so.1";

		[DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
		public static extern void gluTessBeginPolygon(GLUtesselator tess, IntPtr data);
		[DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
		public static extern void gluTessVertex(GLUtesselator tess, double[] location, IntPtr data);
	}

	public class GLU
	{
		const string Lib = "libGLU.so.1";

		[DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
		public static extern GLUtesselator gluNewTess();
		[DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
		public static extern void gluDeleteTess(GLUtesselator tess);
		[DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
		public static extern void gluTessEndPolygon(GLUtesselator tess);
		[DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
		public static extern void gluTessCallback(GLUtesselator tess, uint which, GLUtessBeginProc callback);
		[DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
		public static extern void gluTessCallback(GLUtesselator tess, uint which, GLUtessEndProc callback);
		[DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
		public static extern void gluTessCallback(GLUtesselator tess, uint which, GLUtessEdgeFlagProc callback);
		[DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
		public static extern void gluTessCallback(GLUtesselator tess, uint which, GLUtessVertexProc callback);
	}
}
