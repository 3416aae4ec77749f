using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.DirectX.Direct3D;
using Xunit;

// Form1 keeps much of its state in static fields.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EvolveProjection.Tests
{
	/// <summary>
	/// Form1 started as Main starts it, with its keys and its click at hand, and its fields read where it shows them nowhere.
	/// </summary>
	public class Program : Form1
	{
		public Program()
		{
			Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
			// what an earlier test left in the static fields
			Set("moving", true);
			Set("changeFlag", false);
			Set("world1", null);
			Set("world2", null);
			Assert.True(InitializeGraphics());
		}

		public void Key(Keys key)
		{
			OnKeyDown(new KeyEventArgs(key));
		}

		public void ClickMouse()
		{
			OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, 10, 10, 0));
		}

		static FieldInfo Field(string name)
		{
			return typeof(Form1).GetField(name, BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance);
		}

		public T Get<T>(string name)
		{
			return (T)Field(name).GetValue(this);
		}

		public void Set(string name, object value)
		{
			Field(name).SetValue(this, value);
		}

		public void Call(string method, params object[] args)
		{
			typeof(Form1).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(this, args);
		}

		public void Frames(int milliseconds)
		{
			for (Stopwatch sw = Stopwatch.StartNew(); sw.ElapsedMilliseconds < milliseconds; )
				renderFrame();
		}

		// The colour in the middle of display 1's last frame, as the frame capture saves it.
		public Color ShownColour()
		{
			string file = Path.GetTempFileName();
			SurfaceLoader.Save(file, ImageFileFormat.Jpg, Get<Device>("device1").GetBackBuffer(0, 0, BackBufferType.Mono));
			return Centre(file);
		}

		public static Color Centre(string jpg)
		{
			using (Bitmap b = new Bitmap(jpg))
				return b.GetPixel(b.Width / 2, b.Height / 2);
		}

		public static void AssertColour(Color expected, Color actual)
		{
			Assert.True(Math.Abs(expected.R - actual.R) + Math.Abs(expected.G - actual.G) + Math.Abs(expected.B - actual.B) < 24, "expected " + expected + ", shown " + actual);
		}

		[DllImport("libX11.so.6")]
		static extern IntPtr XOpenDisplay(IntPtr name);
		[DllImport("libX11.so.6")]
		static extern int XSendEvent(IntPtr display, IntPtr window, bool propagate, IntPtr mask, byte[] xevent);
		[DllImport("libX11.so.6")]
		static extern int XCloseDisplay(IntPtr display);

		// A client message for the window from another X client: a message that waits for the program.
		public void SendXEvent()
		{
			IntPtr display = XOpenDisplay(IntPtr.Zero);
			byte[] xevent = new byte[192];
			xevent[0] = 33;	// ClientMessage
			BitConverter.GetBytes(Handle.ToInt64()).CopyTo(xevent, 32);
			BitConverter.GetBytes(1L).CopyTo(xevent, 40);	// of any type
			xevent[48] = 32;
			XSendEvent(display, Handle, false, IntPtr.Zero, xevent);
			XCloseDisplay(display);
		}
	}
}
