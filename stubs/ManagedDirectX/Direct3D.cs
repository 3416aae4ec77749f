// Stand-in for Managed DirectX 9 (Microsoft.DirectX.Direct3D): adapters are the screens, a device's back buffer
// is a bitmap that Clear fills and Present draws into the device's window. Nothing is rasterised: that is the
// renderer, which this stand-in does not rebuild.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace Microsoft.DirectX.Direct3D
{
	public enum DeviceType { Hardware }
	[Flags] public enum CreateFlags { SoftwareVertexProcessing = 1, HardwareVertexProcessing = 2, PureDevice = 4 }
	public enum Format { X8R8G8B8 }
	public enum Usage { DepthStencil }
	public enum ResourceType { Surface }
	public enum DepthFormat { D24S8, D16 }
	public enum MultiSampleType { None }
	public enum SwapEffect { Discard }
	public enum PresentFlag { DiscardDepthStencil }
	public enum PresentInterval { Immediate }
	[Flags] public enum ClearFlags { Target = 1, ZBuffer = 2 }
	public enum Cull { None }
	public enum TextureFilter { Linear }
	public enum BackBufferType { Mono }
	public enum ImageFileFormat { Jpg }
	public enum ShaderFlags { NotCloneable }

	public struct DisplayMode
	{
		public int Width, Height, RefreshRate;
		public Format Format;
	}

	public class AdapterInformation
	{
		public DisplayMode CurrentDisplayMode;
	}

	public struct DeviceCaps
	{
		public bool SupportsHardwareTransformAndLight, SupportsPureDevice;
	}

	public struct Caps
	{
		public DeviceCaps DeviceCaps;
	}

	public static class Manager
	{
		// One adapter a screen, in the mode the screen is in.
		public static List<AdapterInformation> Adapters
		{
			get
			{
				List<AdapterInformation> adapters = new List<AdapterInformation>();
				foreach (Screen screen in Screen.AllScreens)
				{
					AdapterInformation adapter = new AdapterInformation();
					adapter.CurrentDisplayMode.Width = screen.Bounds.Width;
					adapter.CurrentDisplayMode.Height = screen.Bounds.Height;
					adapters.Add(adapter);
				}
				return adapters;
			}
		}

		static bool Exists(int adapter)
		{
			return adapter >= 0 && adapter < Adapters.Count;
		}

		internal static void CheckAdapter(int adapter)
		{
			if (!Exists(adapter))
				throw new DirectXException("There is no adapter " + adapter + ".");
		}

		// No vertex processing happens in hardware here.
		public static Caps GetDeviceCaps(int adapter, DeviceType deviceType)
		{
			CheckAdapter(adapter);
			// The Caps come back with every flag false, SupportsPureDevice too, unlike Managed
			// DirectX, which reports what the adapter's driver supports.
			return new Caps();
		}

		// The back buffer is a bitmap: every adapter takes every depth format.
		public static bool CheckDeviceFormat(int adapter, DeviceType deviceType, Format adapterFormat, Usage usage, ResourceType resourceType, DepthFormat checkFormat)
		{
			return Exists(adapter);
		}
	}

	public class PresentParameters
	{
		public DepthFormat AutoDepthStencilFormat;
		public int BackBufferWidth, BackBufferHeight, BackBufferCount, MultiSampleQuality, FullScreenRefreshRateInHz;
		public Format BackBufferFormat;
		public MultiSampleType MultiSample;
		public SwapEffect SwapEffect;
		public IntPtr DeviceWindowHandle;
		public bool Windowed, EnableAutoDepthStencil;
		public PresentFlag PresentFlag;
		public PresentInterval PresentationInterval;
	}

	public struct Viewport
	{
		public int Width, Height;
	}

	public struct Material
	{
		public Color Diffuse, Ambient, Specular;
	}

	public struct ExtendedMaterial
	{
		public Material Material3D;
		public string TextureFilename;
	}

	public class Transforms
	{
		public Matrix World, View, Projection;
	}

	public class RenderStates
	{
		public Cull CullMode;
		public bool Lighting, NormalizeNormals;
	}

	public class SamplerStateManager
	{
		public TextureFilter MinFilter, MagFilter;
	}

	public class SamplerStates
	{
		/// <summary>
		/// Only two sampler stages exist here, so an index above 1 throws IndexOutOfRangeException,
		/// while a real Direct3D 9 device has more stages.
		/// </summary>
		SamplerStateManager[] stages = { new SamplerStateManager(), new SamplerStateManager() };

		public SamplerStateManager this[int stage]
		{
			get { return stages[stage]; }
		}
	}

	public class Device : IDisposable
	{
		Rectangle screen;
		IntPtr window;
		Bitmap backBuffer;
		Texture[] textures = new Texture[2];
		public readonly Transforms Transform = new Transforms();
		public readonly RenderStates RenderState = new RenderStates();
		public readonly SamplerStates SamplerState = new SamplerStates();
		public Material Material;
		public bool Disposed;

		public Device(int adapter, DeviceType deviceType, IntPtr renderWindowHandle, CreateFlags behaviorFlags, PresentParameters presentationParameters)
		{
			Manager.CheckAdapter(adapter);
			screen = Screen.AllScreens[adapter].Bounds;
			window = renderWindowHandle;
			// deviceType, behaviorFlags and the depth stencil settings are ignored. A zero width
			// or height makes the Bitmap constructor throw, whereas windowed Direct3D takes the
			// window's client size for a zero.
			backBuffer = new Bitmap(presentationParameters.BackBufferWidth, presentationParameters.BackBufferHeight);
		}

		public Viewport Viewport
		{
			get
			{
				Viewport viewport = new Viewport();
				viewport.Width = backBuffer.Width;
				viewport.Height = backBuffer.Height;
				return viewport;
			}
		}

		public void SetTexture(int stage, Texture texture)
		{
			textures[stage] = texture;
		}

		public Texture GetTexture(int stage)
		{
			return textures[stage];
		}

		public void Clear(ClearFlags flags, Color color, float zdepth, int stencil)
		{
			// Only the target is cleared: the ZBuffer flag, zdepth and stencil are ignored, as
			// there is no depth buffer.
			if ((flags & ClearFlags.Target) != 0)
				using (Graphics g = Graphics.FromImage(backBuffer))
					g.Clear(color);
		}

		/// <summary>
		/// Unlike Direct3D, unbalanced or nested BeginScene and EndScene calls raise no error here.
		/// </summary>
		public void BeginScene()
		{
		}

		public void EndScene()
		{
		}

		// Shows the back buffer where the adapter's screen lies in the window.
		public void Present()
		{
			Control control = Control.FromHandle(window);
			using (Graphics g = control.CreateGraphics())
				g.DrawImageUnscaled(backBuffer, control.PointToClient(screen.Location));
		}

		public Surface GetBackBuffer(int swapChain, int backBufferIndex, BackBufferType type)
		{
			return new Surface(backBuffer);
		}

		public void Dispose()
		{
			backBuffer.Dispose();
			Disposed = true;
		}
	}

	public class Surface
	{
		internal readonly Bitmap bitmap;

		internal Surface(Bitmap bitmap)
		{
			this.bitmap = bitmap;
		}
	}

	public static class SurfaceLoader
	{
		// Jpg is the one format asked for.
		public static void Save(string destFile, ImageFileFormat destFormat, Surface sourceSurface)
		{
			sourceSurface.bitmap.Save(destFile, ImageFormat.Jpeg);
		}
	}

	public class Texture : IDisposable
	{
		public readonly Device Device;
		readonly Bitmap image;
		public bool Disposed;

		internal Texture(Device device, Bitmap image)
		{
			Device = device;
			this.image = image;
		}

		public void Dispose()
		{
			image.Dispose();
			Disposed = true;
		}
	}

	public static class TextureLoader
	{
		// Throws when the file is missing or holds no image.
		public static Texture FromFile(Device device, string srcFile)
		{
			return new Texture(device, new Bitmap(srcFile));
		}
	}

	public class GraphicsStream
	{
		internal readonly int[] data;

		internal GraphicsStream(int[] data)
		{
			this.data = data;
		}
	}

	public class Font
	{
	}

	public class VertexBuffer
	{
	}
}
