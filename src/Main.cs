using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;

internal unsafe struct Camera
{
	internal float roll;
	internal float yaw;
	internal fixed float pos[3];
	internal fixed float direction[3];
	internal fixed float right[2];
}

internal unsafe partial class Module1
{
	internal delegate void GlutCallback();

	// (w, h) for reshape, (x, y) for motion.
	internal delegate void GlutPairCallback(int a, int b);

	internal delegate void GlutMouseCallback(int button, int state, int x, int y);

	internal delegate void GlutKeyboardCallback(byte key, int x, int y);

	[DllImport("glut", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void glutInit(int* argcp, string[] argv);

	[DllImport("glut", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int glutCreateWindow(string title);

	[DllImport("glut", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void glutDisplayFunc(GlutCallback func);

	[DllImport("glut", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void glutIdleFunc(GlutCallback func);

	[DllImport("glut", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void glutReshapeFunc(GlutPairCallback func);

	[DllImport("glut", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void glutMotionFunc(GlutPairCallback func);

	[DllImport("glut", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void glutPassiveMotionFunc(GlutPairCallback func);

	[DllImport("glut", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void glutMouseFunc(GlutMouseCallback func);

	[DllImport("glut", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void glutKeyboardFunc(GlutKeyboardCallback func);

	// Grid units a key press walks, strafes or flies.
	internal const float MoveStep = 0.5f;

	// Radians the view turns for each pixel the mouse moves.
	internal const float LookSpeed = 0.004f;

	// Grid units a second that a held button walks.
	internal const float WalkSpeed = 5f;

	internal static int g_viewport_width;
	internal static int g_viewport_height;
	internal static bool g_mouse_left_down;
	internal static bool g_mouse_right_down;
	internal static Camera* g_camera;
	internal static int g_last_time;
	internal static void* g_font;

	// GLUT keeps only the function pointers, so the delegates are held here.
	internal static GlutCallback g_display = Display;
	internal static GlutCallback g_idle = Idle;
	internal static GlutPairCallback g_reshape = Reshape;
	internal static GlutPairCallback g_motion = Motion;
	internal static GlutMouseCallback g_mouse = Mouse;
	internal static GlutKeyboardCallback g_keyboard = Keyboard;

	internal static void Main(string[] args)
	{
		Module1.Start(args);
		Module1.glutMainLoop();
	}

	internal static void Start(string[] args)
	{
		string[] argv = ["Security", .. args];
		int argc = argv.Length;
		Module1.glutInit(&argc, argv);
		// 18 is GLUT_DOUBLE | GLUT_RGB | GLUT_DEPTH.
		Module1.glutInitDisplayMode(18u);
		Module1.glutInitWindowSize(800, 600);
		Module1.glutCreateWindow("Security");
		// 101 is GLUT_CURSOR_NONE: the pointer only turns the view.
		Module1.glutSetCursor(101);
		Module1.Enable();
		// freeglut's fonts are the addresses of its exported symbols.
		g_font = (void*)NativeLibrary.GetExport(NativeLibrary.Load("glut", typeof(Module1).Assembly, null), "glutBitmapHelvetica18");
		// Made once the window's GL context exists, which the camera's refresh needs; at y = 0
		// the grid would be seen edge-on.
		g_camera = Module1.CameraConstruct((Camera*)NativeMemory.Alloc((nuint)sizeof(Camera)));
		Module1.CameraSetPos(g_camera, 0, 2, 0);
		Module1.glutDisplayFunc(g_display);
		Module1.glutReshapeFunc(g_reshape);
		Module1.glutIdleFunc(g_idle);
		Module1.glutMouseFunc(g_mouse);
		Module1.glutKeyboardFunc(g_keyboard);
		Module1.glutMotionFunc(g_motion);
		Module1.glutPassiveMotionFunc(g_motion);
	}

	internal static void Display()
	{
		// 700 is GLUT_ELAPSED_TIME, in milliseconds, so held buttons walk at a pace that does not
		// follow the frame rate.
		int now = Module1.glutGet(700u);
		float step = (now - g_last_time) * 0.001f * WalkSpeed;
		g_last_time = now;
		if (g_mouse_left_down)
		{
			Module1.CameraMove(g_camera, step);
		}
		if (g_mouse_right_down)
		{
			Module1.CameraMove(g_camera, -step);
		}
		// 16640 is GL_COLOR_BUFFER_BIT | GL_DEPTH_BUFFER_BIT.
		Module1.glClear(16640u);
		Module1.CameraRefresh(g_camera);
		Module1.Grid();
		Module1.Overlay();
		Module1.glutSwapBuffers();
	}

	/// <summary>
	/// Writes the camera's position and direction at the lower left, in a 2D projection over the
	/// viewport that is popped again before the next frame's 3D drawing.
	/// </summary>
	internal static void Overlay()
	{
		float x, y, z, dx, dy, dz;
		Module1.CameraGetPos(g_camera, &x, &y, &z);
		Module1.CameraGetDirectionVector(g_camera, &dx, &dy, &dz);
		Module1.glMatrixMode(5889u);
		Module1.glPushMatrix();
		Module1.glLoadIdentity();
		Module1.gluOrtho2D(0, g_viewport_width, 0, g_viewport_height);
		Module1.glMatrixMode(5888u);
		Module1.glLoadIdentity();
		Module1.glDisable(2929u);
		Module1.Text(10, 30, $"Position: {x:F2} {y:F2} {z:F2}");
		Module1.Text(10, 8, $"Direction: {dx:F2} {dy:F2} {dz:F2}");
		Module1.glEnable(2929u);
		Module1.glMatrixMode(5889u);
		Module1.glPopMatrix();
		Module1.glMatrixMode(5888u);
	}

	internal static void Text(float x, float y, string text)
	{
		fixed (byte* chars = Encoding.ASCII.GetBytes(text + "\0"))
		{
			Module1.RenderBitmapString(x, y, 0, g_font, (sbyte*)chars);
		}
	}

	internal static void Keyboard(byte key, int x, int y)
	{
		switch (key)
		{
			case (byte)'w':
				Module1.CameraMove(g_camera, MoveStep);
				break;
			case (byte)'s':
				Module1.CameraMove(g_camera, -MoveStep);
				break;
			// At yaw 0 the strafe vector points to the screen's left, so a steps along it.
			case (byte)'a':
				Module1.CameraStrafe(g_camera, MoveStep);
				break;
			case (byte)'d':
				Module1.CameraStrafe(g_camera, -MoveStep);
				break;
			case (byte)' ':
				Module1.CameraFly(g_camera, MoveStep);
				break;
			case (byte)'c':
				Module1.CameraFly(g_camera, -MoveStep);
				break;
			// 27 is Esc.
			case 27:
				Module1.CameraDestruct(g_camera);
				Module1.exit(0);
				break;
		}
	}

	/// <summary>
	/// The pointer's offset from the window's centre turns the view, then the pointer is put back
	/// there; the event that this warp causes comes at the centre and changes nothing.
	/// </summary>
	internal static void Motion(int x, int y)
	{
		int cx = g_viewport_width / 2;
		int cy = g_viewport_height / 2;
		if (x == cx && y == cy)
		{
			return;
		}
		Module1.CameraRotateYaw(g_camera, (x - cx) * LookSpeed);
		// Window y grows downwards, so moving up looks up.
		Module1.CameraRotateRoll(g_camera, (cy - y) * LookSpeed);
		Module1.glutWarpPointer(cx, cy);
	}
}
