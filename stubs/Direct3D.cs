// Stands in for the Direct3D 9 device behind Microsoft.DirectX.Direct3D, which this machine lacks:
// DisplaySettings (src/DisplayInfo.cs) asks it for shader versions, multisample quality levels and
// the first adapter's vendor and driver. The GPU it describes is what a test or a run puts in
// Manager.Adapters; by default there is no adapter, like this machine.
using System;
using System.Collections.Generic;

namespace Microsoft.DirectX.Direct3D
{
	public enum DeviceType { Hardware }

	/// <summary>Values are the sample counts.</summary>
	public enum MultiSampleType { TwoSamples = 2, FourSamples = 4, EightSamples = 8 }

	public enum Format { A16B16G16R16F, D24S8, G16R16, A8R8G8B8 }

	public class Caps
	{
		public Version VertexShaderVersion { get; set; }
		public Version PixelShaderVersion { get; set; }
	}

	public class AdapterDetails
	{
		/// <summary>PCI vendor id.</summary>
		public int VendorId { get; set; }
		public Version DriverVersion { get; set; }
	}

	public class AdapterInformation
	{
		public AdapterDetails Information { get; } = new AdapterDetails();
		public Caps Caps { get; } = new Caps();

		/// <summary>
		/// Quality levels the adapter offers for each sample count, in every format and both
		/// windowed and fullscreen; a sample count missing here is not supported.
		/// </summary>
		public Dictionary<MultiSampleType, int> QualityLevels { get; } = new Dictionary<MultiSampleType, int>();
	}

	public static class Manager
	{
		public static List<AdapterInformation> Adapters { get; } = new List<AdapterInformation>();

		/// <summary>Throws ArgumentOutOfRangeException when there is no such adapter.</summary>
		public static Caps GetDeviceCaps(int adapter, DeviceType deviceType)
		{
			return Adapters[adapter].Caps;
		}

		/// <summary>
		/// True when the adapter supports the sample count; result is then 0, else -1. Throws
		/// ArgumentOutOfRangeException when there is no such adapter.
		/// </summary>
		public static bool CheckDeviceMultiSampleType(int adapter, DeviceType deviceType, Format format,
			bool windowed, MultiSampleType multiSampleType, out int result, out int qualityLevels)
		{
			bool supported = Adapters[adapter].QualityLevels.TryGetValue(multiSampleType, out qualityLevels);
			result = supported ? 0 : -1;
			return supported;
		}
	}
}
