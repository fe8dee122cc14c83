using System;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// GLUT takes one glutInit a process and GL answers only on the thread whose context is current, so
/// the program is started once, on a thread of its own, and each test runs there from the same state.
/// </summary>
internal static unsafe class Viewer
{
	internal const int Width = 800, Height = 600;

	static readonly BlockingCollection<Action> work = new();

	static Viewer()
	{
		new Thread(() =>
		{
			Module1.Start([]);
			foreach (Action action in work.GetConsumingEnumerable())
			{
				action();
			}
		}) { IsBackground = true }.Start();
	}

	internal static void Run(Action test)
	{
		var done = new TaskCompletionSource();
		work.Add(() =>
		{
			try
			{
				// What GLUT does when the window is first shown, then the camera the start leaves.
				Module1.g_reshape(Width, Height);
				Module1.CameraSetPos(Module1.g_camera, 0, 2, 0);
				Module1.CameraSetYaw(Module1.g_camera, 0);
				Module1.CameraSetRoll(Module1.g_camera, 0);
				Module1.g_mouse_left_down = Module1.g_mouse_right_down = false;
				Module1.g_display();
				test();
				done.SetResult();
			}
			catch (Exception e)
			{
				done.SetException(e);
			}
		});
		done.Task.GetAwaiter().GetResult();
	}
}

public unsafe class ViewerTests
{
	[DllImport("GL")]
	static extern void glReadBuffer(uint mode);

	[DllImport("GL")]
	static extern void glReadPixels(int x, int y, int width, int height, uint format, uint type, void* pixels);

	/// <summary>Counts the lit pixels of a rectangle of the frame shown last.</summary>
	static int Lit(int x, int y, int width, int height)
	{
		byte[] rgba = new byte[width * height * 4];
		int lit = 0;
		fixed (byte* pixels = rgba)
		{
			// 1029 is GL_BACK, which Mesa's software swap leaves holding the frame (the front reads
			// empty here, with no events handled); 6408 is GL_RGBA, 5121 GL_UNSIGNED_BYTE.
			glReadBuffer(1029u);
			glReadPixels(x, y, width, height, 6408u, 5121u, pixels);
		}
		for (int i = 0; i < rgba.Length; i += 4)
		{
			lit += rgba[i] > 128 ? 1 : 0;
		}
		return lit;
	}

	static float[] Pos()
	{
		float x, y, z;
		Module1.CameraGetPos(Module1.g_camera, &x, &y, &z);
		return [x, y, z];
	}

	[Fact]
	public void DisplayDrawsTheGridAndTheTextAtTheLowerLeft() => Viewer.Run(() =>
	{
		// From below, the grid is a ceiling over the upper half and the lower half holds only the text.
		Module1.CameraSetPos(Module1.g_camera, 0, -2, 0);
		Module1.g_display();
		Assert.True(Lit(0, Viewer.Height / 2, Viewer.Width, Viewer.Height / 2) > 1000);
		Assert.True(Lit(0, 0, 250, 50) > 100);
		Assert.Equal(0, Lit(250, 0, Viewer.Width - 250, Viewer.Height / 2 - 20));
	});

	[Fact]
	public void ReshapeStoresTheSizeThatTheOverlayUses() => Viewer.Run(() =>
	{
		Module1.CameraSetPos(Module1.g_camera, 0, -2, 0);
		Module1.g_reshape(400, 300);
		Module1.g_display();
		Assert.Equal((400, 300), (Module1.g_viewport_width, Module1.g_viewport_height));
		Assert.True(Lit(0, 150, 400, 150) > 500);
		Assert.True(Lit(0, 0, 250, 50) > 100);
		Assert.Equal(0, Lit(0, 300, Viewer.Width, Viewer.Height - 300));
	});

	[Fact]
	public void RotateRollStopsAtTheClampWhileSetRollDoesNot() => Viewer.Run(() =>
	{
		Camera camera;
		Module1.CameraConstruct(&camera);
		Module1.CameraRotateRoll(&camera, 3);
		Assert.Equal(1.553343f, camera.roll);
		Module1.CameraRotateRoll(&camera, -6);
		Assert.Equal(-1.553343f, camera.roll);
		Module1.CameraSetRoll(&camera, 2);
		Assert.Equal(2f, camera.roll);
	});

	[Fact]
	public void StrafeKeepsTheHeightWhileMoveWithPitchChangesIt() => Viewer.Run(() =>
	{
		Camera camera;
		Module1.CameraConstruct(&camera);
		Module1.CameraSetRoll(&camera, 0.5f);
		Module1.CameraStrafe(&camera, 2);
		Assert.Equal(0f, camera.pos[1]);
		Assert.Equal(-2f, camera.pos[2], 5);
		Module1.CameraMove(&camera, 2);
		Assert.Equal(2 * MathF.Sin(0.5f), camera.pos[1], 5);
	});

	[Fact]
	public void DirectionFollowsYawAndRoll() => Viewer.Run(() =>
	{
		Camera camera;
		Module1.CameraConstruct(&camera);
		Module1.CameraSetYaw(&camera, MathF.PI / 2);
		Module1.CameraSetRoll(&camera, MathF.PI / 6);
		float x, y, z;
		Module1.CameraGetDirectionVector(&camera, &x, &y, &z);
		Assert.Equal(0f, x, 5);
		Assert.Equal(0.5f, y, 5);
		Assert.Equal(MathF.Cos(MathF.PI / 6), z, 5);
	});

	[Fact]
	public void KeysWalkStrafeAndFlyAndAnUnboundKeyDoesNothing() => Viewer.Run(() =>
	{
		// At yaw 0 the view looks along +X, with +Z to the screen's right.
		Module1.g_keyboard((byte)'w', 0, 0);
		Module1.g_keyboard((byte)'a', 0, 0);
		Module1.g_keyboard((byte)' ', 0, 0);
		float[] moved = [Module1.MoveStep, 2 + Module1.MoveStep, -Module1.MoveStep];
		Assert.Equal(moved, Pos());
		Module1.g_keyboard((byte)'x', 0, 0);
		Assert.Equal(moved, Pos());
	});

	[Fact]
	public void MouseOffsetTurnsTheViewAndPitchStopsAtTheClamp() => Viewer.Run(() =>
	{
		Camera* camera = Module1.g_camera;
		Module1.g_motion(Viewer.Width / 2, Viewer.Height / 2);
		Assert.Equal((0f, 0f), (camera->yaw, camera->roll));
		Module1.g_motion(Viewer.Width / 2 + 10, Viewer.Height / 2 - 20);
		Assert.Equal(10 * Module1.LookSpeed, camera->yaw, 5);
		Assert.Equal(20 * Module1.LookSpeed, camera->roll, 5);
		Module1.g_motion(Viewer.Width / 2, -100000);
		Assert.Equal(1.553343f, camera->roll);
	});

	[Fact]
	public void HeldLeftButtonWalksForwardByTimeUntilReleased() => Viewer.Run(() =>
	{
		Module1.g_mouse(1, 0, 0, 0);
		Assert.False(Module1.g_mouse_left_down || Module1.g_mouse_right_down);
		Module1.g_mouse(0, 0, 0, 0);
		Thread.Sleep(100);
		Module1.g_display();
		float[] walked = Pos();
		Assert.True(walked[0] >= Module1.WalkSpeed * 0.1f, $"walked {walked[0]}");
		Assert.Equal(2f, walked[1]);
		Module1.g_mouse(0, 1, 0, 0);
		Thread.Sleep(20);
		Module1.g_display();
		Assert.Equal(walked, Pos());
	});
}
