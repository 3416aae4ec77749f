// Stand-in for Managed DirectX 9 (Microsoft.DirectX.DirectInput): a mouse that can be set up and acquired;
// nothing reads it afterwards.
using System;
using System.Windows.Forms;

namespace Microsoft.DirectX.DirectInput
{
	[Flags] public enum CooperativeLevelFlags { Background = 1, NonExclusive = 2 }

	public static class SystemGuid
	{
		public static readonly Guid Mouse = Guid.NewGuid();
	}

	public class DeviceProperties
	{
		public bool AxisModeAbsolute;
	}

	public class Device
	{
		public readonly DeviceProperties Properties = new DeviceProperties();

		public Device(Guid deviceGuid)
		{
		}

		public void SetCooperativeLevel(Control parent, CooperativeLevelFlags flags)
		{
		}

		public void Acquire()
		{
		}
	}
}
