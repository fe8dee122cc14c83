/*
 * Declares native bindings to the GL, GLU, GLUT and C libraries, and builds a movable camera plus
 * a few drawing and input handlers on top of them. Each camera function takes a pointer to a
 * caller-owned Camera struct and changes its position or its yaw and roll angles. It then calls
 * CameraRefresh, which rederives the direction and right vectors and rebuilds the view matrix with
 * gluLookAt. Each refresh starts that matrix from identity, so any transform put on it earlier is
 * discarded. Reshape rebuilds the projection when the window is resized, Mouse records button
 * state in shared flags, and Grid and RenderBitmapString draw a ground grid and text.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

internal unsafe partial class Module1
{
	/// <summary>
	/// Every import is bound by library name only. SuppressUnmanagedCodeSecurity skips the per-call
	/// security stack walk. SetLastError keeps the native error code available to
	/// Marshal.GetLastWin32Error after each call.
	/// </summary>
	[DllImport("GL", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void glLoadIdentity();

	[DllImport("GL", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void glMatrixMode(uint mode);

	[DllImport("GLU", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void gluLookAt(double eyeX, double eyeY, double eyeZ, double centerX, double centerY, double centerZ, double upX, double upY, double upZ);

	[DllImport("GL", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void glRasterPos3f(float x, float y, float z);

	/// <summary>
	/// The libc imports use Cdecl, the C calling convention, while the GL, GLU and GLUT imports
	/// declare StdCall.
	/// </summary>
	[DllImport("libc", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void exit(int status);

	/// <summary>
	/// The font is an opaque GLUT font handle passed straight through. Each call draws one
	/// character at the current raster position and then advances that position.
	/// </summary>
	[DllImport("glut", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void glutBitmapCharacter(void* font, int character);

	[DllImport("GL", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void glCallList(uint list);

	[DllImport("GL", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void glColor3f(float red, float green, float blue);

	[DllImport("glut", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void glutInitWindowSize(int width, int height);

	[DllImport("GL", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void glGenTextures(int n, uint* textures);

	[DllImport("glut", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void glutMainLoop();

	[DllImport("GL", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void glEnable(uint cap);

	[DllImport("GL", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void glVertexPointer(int size, uint type, int stride, void* pointer);

	[DllImport("GLU", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void gluOrtho2D(double left, double right, double bottom, double top);

	[DllImport("GL", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern uint glGenLists(int range);

	[DllImport("GL", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void glViewport(int x, int y, int width, int height);

	[DllImport("GL", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void glNewList(uint list, uint mode);

	[DllImport("GL", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void glEndList();

	[DllImport("GL", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void glVertex3f(float x, float y, float z);

	[DllImport("GL", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void glPushMatrix();

	[DllImport("libc", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int rand();

	[DllImport("glut", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void glutInitDisplayMode(uint mode);

	[DllImport("GL", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void glPopMatrix();

	[DllImport("GL", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void glTexParameteri(uint target, uint pname, int param);

	[DllImport("glut", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void glutSetCursor(int cursor);

	[DllImport("glut", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int glutGet(uint state);

	[DllImport("glut", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void glutIgnoreKeyRepeat(int ignore);

	[DllImport("GL", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void glDrawArrays(uint mode, int first, int count);

	[DllImport("glut", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void glutWarpPointer(int x, int y);

	[DllImport("GL", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void glBegin(uint mode);

	[DllImport("glut", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void glutSwapBuffers();

	[DllImport("GL", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void glDisable(uint cap);

	[DllImport("glut", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int glutGetModifiers();

	[DllImport("GL", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void glTexImage2D(uint target, int level, int internalFormat, int width, int height, int border, uint format, uint type, void* pixels);

	[DllImport("GL", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void glBindTexture(uint target, uint texture);

	[DllImport("GLU", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void gluPerspective(double fovy, double aspect, double zNear, double zFar);

	[DllImport("GL", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void glEnd();

	[DllImport("glut", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void glutWireSphere(double radius, int slices, int stacks);

	[DllImport("GL", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void glColor3ub(byte red, byte green, byte blue);

	[DllImport("GL", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void glTexCoord2f(float s, float t);

	[DllImport("GL", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void glClearColor(float red, float green, float blue, float alpha);

	[DllImport("GL", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void glClear(uint mask);

	[DllImport("GL", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void glEnableClientState(uint array);

	/// <summary>
	/// Sets both angles and the position to zero, then refreshes. With yaw 0 and roll 0 the camera
	/// looks along +x, so the direction becomes (1,0,0).
	/// </summary>
	internal static void CameraInit(Camera* _This)
	{
		_This->roll = 0;
		_This->yaw = 0;
		_This->pos[0] = 0;
		_This->pos[1] = 0;
		_This->pos[2] = 0;
		Module1.CameraRefresh(_This);
	}

	/// <summary>
	/// Derives the look direction from the two angles as (cos roll·cos yaw, sin roll, cos roll·sin
	/// yaw). This vector always has length 1, so pos plus direction is a point one unit ahead.
	/// </summary>
	internal static void CameraRefresh(Camera* _This)
	{
		float yaw = _This->yaw;
		float roll = _This->roll;
		float cosYaw = (float)Math.Cos(yaw);
		float sinYaw = (float)Math.Sin(yaw);
		float cosRoll = (float)Math.Cos(roll);

		_This->direction[0] = (float)((double)cosRoll * (double)cosYaw);
		_This->direction[1] = (float)Math.Sin(roll);
		_This->direction[2] = (float)((double)cosRoll * (double)sinYaw);

		// The right vector stores only its x and z parts, and it depends only on yaw. Subtracting
		// π/2 makes it perpendicular to the horizontal heading (cos yaw, sin yaw). For example,
		// yaw 0 gives angle −π/2 and right (0, −1).
		double strafeAngle = yaw - Math.PI / 2;
		_This->right[0] = (float)Math.Cos(strafeAngle);
		_This->right[1] = (float)Math.Sin(strafeAngle);

		// Selects the same matrix mode that Reshape leaves active, then rebuilds it from identity.
		// Calling this mid-frame therefore discards any object transforms already applied to that
		// matrix.
		Module1.glMatrixMode(5888u);
		Module1.glLoadIdentity();
		// The target is one unit ahead of the eye and the up vector is fixed at +y. gluLookAt
		// needs the direction to be not parallel to +y, which is why CameraRotateRoll keeps roll
		// short of ±π/2.
		Module1.gluLookAt(
			_This->pos[0], _This->pos[1], _This->pos[2],
			(double)_This->pos[0] + (double)_This->direction[0],
			(double)_This->direction[1] + (double)_This->pos[1],
			(double)_This->direction[2] + (double)_This->pos[2],
			0, 1, 0);
	}

	internal static void CameraSetPos(Camera* _This, float _x, float _y, float _z)
	{
		_This->pos[0] = _x;
		_This->pos[1] = _y;
		_This->pos[2] = _z;
		Module1.CameraRefresh(_This);
	}

	/// <summary>
	/// Copies the position out through the three pointers; nothing is recomputed.
	/// </summary>
	internal static void CameraGetPos(Camera* _This, float* _x, float* _y, float* _z)
	{
		*_x = _This->pos[0];
		*_y = _This->pos[1];
		*_z = _This->pos[2];
	}

	internal static void CameraGetDirectionVector(Camera* _This, float* _x, float* _y, float* _z)
	{
		*_x = _This->direction[0];
		*_y = _This->direction[1];
		*_z = _This->direction[2];
	}

	/// <summary>
	/// Moves along the full 3D look direction, vertical part included. The trig is recomputed here
	/// rather than read from the stored direction, but it matches what CameraRefresh produced. For
	/// example, yaw 0, roll 0 and incr 2 adds 2 to x only.
	/// </summary>
	internal static void CameraMove(Camera* _This, float incr)
	{
		float cosYaw = (float)Math.Cos(_This->yaw);
		float sinYaw = (float)Math.Sin(_This->yaw);
		float cosRoll = (float)Math.Cos(_This->roll);
		float sinRoll = (float)Math.Sin(_This->roll);

		_This->pos[0] = (float)((double)(float)((double)cosRoll * (double)cosYaw) * (double)incr + (double)_This->pos[0]);
		_This->pos[1] = (float)((double)sinRoll * (double)incr + (double)_This->pos[1]);
		_This->pos[2] = (float)((double)(float)((double)cosRoll * (double)sinYaw) * (double)incr + (double)_This->pos[2]);
		Module1.CameraRefresh(_This);
	}

	/// <summary>
	/// Moves sideways in the horizontal plane using the stored right vector, so height never
	/// changes. right[1] is applied to z. With yaw 0, incr 1 moves z by −1 and leaves x unchanged,
	/// because cos(−π/2) is 0.
	/// </summary>
	internal static void CameraStrafe(Camera* _This, float incr)
	{
		_This->pos[0] = (float)((double)_This->right[0] * (double)incr + (double)_This->pos[0]);
		_This->pos[2] = (float)((double)_This->right[1] * (double)incr + (double)_This->pos[2]);
		Module1.CameraRefresh(_This);
	}

	/// <summary>
	/// Changes only the height, independent of where the camera faces.
	/// </summary>
	internal static void CameraFly(Camera* _This, float incr)
	{
		_This->pos[1] = (float)((double)incr + (double)_This->pos[1]);
		Module1.CameraRefresh(_This);
	}

	/// <summary>
	/// Adds to yaw with no wrapping, so yaw can grow past 2π. The trig functions handle any value.
	/// </summary>
	internal static void CameraRotateYaw(Camera* _This, float angle)
	{
		_This->yaw = (float)((double)angle + (double)_This->yaw);
		Module1.CameraRefresh(_This);
	}

	/// <summary>
	/// Clamps the summed roll to ±1.553343, just under π/2 (about 1.5708). This keeps cos roll
	/// positive and the view direction away from the +y up vector. For example, roll 1.5 plus 0.2
	/// gives 1.7, which is stored as 1.553343.
	/// </summary>
	internal static void CameraRotateRoll(Camera* _This, float angle)
	{
		float _Roll = (float)((double)angle + (double)_This->roll);
		_This->roll = _Roll;
		if (_Roll < -1.553343f)
		{
			_This->roll = -1.553343f;
		}
		if (_This->roll > 1.553343f)
		{
			_This->roll = 1.553343f;
		}
		Module1.CameraRefresh(_This);
	}

	/// <summary>
	/// Stores the angle as given and refreshes.
	/// </summary>
	internal static void CameraSetYaw(Camera* _This, float angle)
	{
		_This->yaw = angle;
		Module1.CameraRefresh(_This);
	}

	/// <summary>
	/// Stores the angle as given; unlike CameraRotateRoll, the value is not clamped here.
	/// </summary>
	internal static void CameraSetRoll(Camera* _This, float angle)
	{
		_This->roll = angle;
		Module1.CameraRefresh(_This);
	}

	/// <summary>
	/// Initializes the caller's storage in place and returns the same pointer.
	/// </summary>
	internal static Camera* CameraConstruct(Camera* _This)
	{
		Module1.CameraInit(_This);
		return _This;
	}

	/// <summary>
	/// Does nothing; the camera holds no resources of its own.
	/// </summary>
	internal static void CameraDestruct(Camera* _This)
	{
	}

	/// <summary>
	/// Draws a 100 by 100 grid of unit-spaced lines in the y = 0 plane.
	/// </summary>
	internal static void Grid()
	{
		Module1.glPushMatrix();
		Module1.glColor3f(1, 1, 1);
		// The bound i < 50 is checked after each pass, so lines sit at −50 through 49: 100 lines
		// parallel to z, each spanning −50 to 50.
		int i = -50;
		do
		{
			Module1.glBegin(1u);
			float f = (float)i;
			Module1.glVertex3f(f, 0, -50);
			Module1.glVertex3f(f, 0, 50);
			Module1.glEnd();
			i++;
		}
		while (i < 50);
		// This loop draws the matching 100 lines parallel to x.
		int i1 = -50;
		do
		{
			Module1.glBegin(1u);
			float f1 = (float)i1;
			Module1.glVertex3f(-50, 0, f1);
			Module1.glVertex3f(50, 0, f1);
			Module1.glEnd();
			i1++;
		}
		while (i1 < 50);
		// glPopMatrix restores only the matrix, so the white colour set above stays current for
		// whatever is drawn next.
		Module1.glPopMatrix();
	}

	/// <summary>
	/// Turns on two capabilities with glEnable and one client array with glEnableClientState. These
	/// stay on for all later drawing until they are disabled.
	/// </summary>
	internal static void Enable()
	{
		Module1.glEnable(3553u);
		Module1.glEnable(2929u);
		Module1.glEnableClientState(32884u);
	}

	/// <summary>
	/// Stores the size for other code and rebuilds the projection: 60° vertical field of view, near
	/// 0.1, far 200. A zero height is taken as 1 for the aspect.
	/// </summary>
	internal static void Reshape(int w, int h)
	{
		g_viewport_width = w;
		g_viewport_height = h;
		Module1.glViewport(0, 0, w, h);
		Module1.glMatrixMode(5889u);
		Module1.glLoadIdentity();
		// glViewport has already received the real height. The substitute 1 is used only to avoid
		// dividing by zero in the aspect, so h = 0 with w = 800 gives aspect 800. For comparison,
		// 800×600 gives 1.333.
		if (h == 0)
		{
			h = 1;
		}
		Module1.gluPerspective(60, (double)w / h, 0.1, 200);
		// Switches back to the mode CameraRefresh uses, so later matrix calls don't alter the
		// projection.
		Module1.glMatrixMode(5888u);
	}

	/// <summary>
	/// Redraws the whole frame directly on every idle callback.
	/// </summary>
	internal static void Idle()
	{
		Module1.Display();
	}

	/// <summary>
	/// State 0 sets a flag and state 1 clears it. Button 0 maps to the left flag and button 2 to
	/// the right flag; any other button or state is ignored. For example, (0, 0) sets
	/// g_mouse_left_down and (2, 1) clears g_mouse_right_down.
	/// </summary>
	internal static void Mouse(int button, int state, int x, int y)
	{
		if (state != 0)
		{
			if (state != 1)
			{
				return;
			}
			else
			{
				if (button == 0)
				{
					g_mouse_left_down = false;
					return;
				}
				else
				{
					if (button != 2)
					{
						return;
					}
					else
					{
						g_mouse_right_down = false;
						return;
					}
				}
			}
		}
		else
		{
			if (button == 0)
			{
				g_mouse_left_down = true;
				return;
			}
			else
			{
				if (button != 2)
				{
					return;
				}
				else
				{
					g_mouse_right_down = true;
					return;
				}
			}
		}
	}

	/// <summary>
	/// Positions the raster once, then draws bytes until the NUL terminator. Each character
	/// advances the raster position, so the text runs on from x, y, z. An empty string draws
	/// nothing.
	/// </summary>
	internal static void RenderBitmapString(float x, float y, float z, void* font, sbyte* @string)
	{
		Module1.glRasterPos3f(x, y, z);
		sbyte character = *@string;
		sbyte* cursor = @string;
		if (*@string != 0)
		{
			do
			{
				// Each sbyte is passed as its signed int value, so bytes above 127 arrive
				// negative.
				Module1.glutBitmapCharacter(font, (int)character);
				cursor++;
				character = *cursor;
			}
			while (character != 0);
		}
	}
}
