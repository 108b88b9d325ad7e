using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using Microsoft.DirectX.Direct3D;


namespace BmLauncher
{
	// This routine compares modes only in terms of their width.
	internal class ModeCompareWidth : IComparer<DEVMODE1>
	{
		public int Compare(DEVMODE1 x, DEVMODE1 y )
		{
			// Subtracting widths yields a negative, zero or positive result, ordering ascending by
			// width; List.Sort is unstable, so equal widths may be reordered.
			return (x.dmPelsWidth - y.dmPelsWidth);
		}
	}
	
	public class DisplaySettings
	{
		public const int MIN_X_RES = 800;
		public const int MIN_Y_RES = 400;

		/// <summary>
		/// These are PCI vendor IDs, compared against Direct3D's VendorId for adapter 0.
		/// </summary>
		const int nvVendorID = 4318;
		const int atiVendorID = 4098;

		int desktopModeIndex;										// The display mode we begin with
		List<DEVMODE1> modes;

		bool[] supportsNVAAMode;
		bool supportsNVAA;
		bool hasCheckedNVAASupport;

		bool recommendNewNVDriver;
		bool hasCheckedNVDriverVersion;

		public BmLauncherUtils.NVAPI nvAPI;


		/// <summary>
		/// Returns true if the system's GPU is Shader 3.0 or better compatible.
		/// Returns false otherwise.
		/// </summary>
		/// <returns></returns>
		public bool CheckShaderSupport()
		{
			Version minVer = new Version(3,0);

			try
			{
				// A first probe: if querying the caps throws, the check gives up and reports
				// support rather than blocking the player.
				Manager.GetDeviceCaps(0, DeviceType.Hardware);
			}
			catch
			{
				// This call is expected to fail a few times before it succeeds.
				return true;
			}

			Caps caps = Manager.GetDeviceCaps(0, DeviceType.Hardware);

			// Both vertex and pixel shader versions must reach 3.0.
			if (caps.VertexShaderVersion >= minVer && caps.PixelShaderVersion >= minVer)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Gets the display mode index for the current mode.
		/// </summary>
		public int DesktopModeIndex {
			get { return desktopModeIndex; }
		}
		
		public int DefaultResX()
		{
			return modes[desktopModeIndex].dmPelsWidth;
		}
		
		public int DefaultResY()
		{
			return modes[desktopModeIndex].dmPelsHeight;
		}

		/// <summary>
		/// Gets a list of the display modes which were initially retrieved during construction
		/// of this object.
		/// </summary>
		public List<DEVMODE1> GetModes()
		{
			return modes;
		}
		
		/// <summary>
		/// Predicate function that is true if and only if the specified screen resolution
		/// is already present in the list of available modes.
		/// </summary>
		/// <param name="scr_width"></param>
		/// <param name="scr_height"></param>
		/// <returns></returns>
		bool IsResolutionAlreadyPresent(int scr_width, int scr_height)
		{
			foreach(DEVMODE1 mode in modes)
			{
				if (mode.dmPelsWidth == scr_width && mode.dmPelsHeight == scr_height)
				{
					return true;
				}
			}
			
			return false;
		}

		
		/// <summary>
		/// Selects available display modes beginning with MIN_X_RES x MIN_Y_RES or greater
		/// or the same width/height as the current display mode.  Aspect ratio is either respected
		/// or ignored based on the respectAspectRatio flag.
		/// Modes are added in order of screen width.
		/// </summary>
		/// <param name="respectAspectRatio"></param>
		/// <param name="fullscreen"></param>
		public void EnumDisplayModes(bool respectAspectRatio, bool fullscreen)
		{
			modes = new List<DEVMODE1>();

			// Replacing this routine with Directx causes out of memory exceptions.
			// http://stackoverflow.com/questions/964225/enumdisplaymodes
			
			DEVMODE1 vDevMode = new DEVMODE1();							// temporary device mode
			
			// DEVMODE name fields are fixed 32-character buffers, so the strings are pre-sized
			// before dmSize is measured.
			vDevMode.dmDeviceName = new string(new char[32]);
			vDevMode.dmFormName = new string(new char[32]);
			vDevMode.dmSize = (short)Marshal.SizeOf(vDevMode);
			
			DEVMODE1 currMode = vDevMode;								// desktop device mode, sized like vDevMode
			// Mode -1 asks for the current desktop settings of the primary display.
			User32.EnumDisplaySettings(null, -1, ref currMode);

			// Compute the desktop aspect ratio to compare against other modes.
			float currModeAspect = (float)currMode.dmPelsWidth / (float)currMode.dmPelsHeight;

			// Enumerate Displays
			int i = 0;

			while (User32.EnumDisplaySettings(null, i, ref vDevMode) != 0)
			{
				// Only add the display mode if it is LCD friendly
				if (vDevMode.dmBitsPerPel > 16)
				{
					// The desktop resolution is always let through, even when below the 800x400
					// minimum.
					if (vDevMode.dmPelsWidth == currMode.dmPelsWidth &&
					    vDevMode.dmPelsHeight == currMode.dmPelsHeight ||
					    vDevMode.dmPelsWidth >= MIN_X_RES &&
					    vDevMode.dmPelsHeight >= MIN_Y_RES)
					{
						// Compute the candidate mode's aspect ratio.
						float devModeAspect = (float)vDevMode.dmPelsWidth / (float)vDevMode.dmPelsHeight;
						
						// Compute the difference, we'll use this to limit popup mode resolutions.
						float aspectDiff = System.Math.Abs(devModeAspect - currModeAspect);

						// Discard modes that do not match the current aspect ratio within a limit
						if (respectAspectRatio == false || aspectDiff < 0.2f)
						{
							// Do not add modes beginning with the same width/height components
							if (IsResolutionAlreadyPresent(vDevMode.dmPelsWidth, vDevMode.dmPelsHeight) == false)
							{
								// In windowed modes we ensure a desktop resolution smaller than the native display
								// in fullscreen mode there is no such limitation.
								if ((vDevMode.dmPelsWidth <= currMode.dmPelsWidth && vDevMode.dmPelsHeight <= currMode.dmPelsHeight) ||
								    fullscreen)
								{
									modes.Add(vDevMode);
								}
							}
						}
					}
				}
				
				i++;
			}

			// Sorting by width puts the narrowest mode first; modes[0] below depends on at least
			// one mode having survived the filters.
			modes.Sort(new ModeCompareWidth());
			
			// Include VGA mode if absent from list
			if (IsResolutionAlreadyPresent(640, 480) == false)
			{
				// Construct a default 640x480 mode.
				DEVMODE1 vga_mode = new DEVMODE1();	

				// Copy DEVMODE1 structure
				vga_mode.dmBitsPerPel = modes[0].dmBitsPerPel;
				vga_mode.dmCollate = modes[0].dmCollate;
				vga_mode.dmColor = modes[0].dmColor;
				vga_mode.dmCopies = modes[0].dmCopies;
				vga_mode.dmDefaultSource = modes[0].dmDefaultSource;
				vga_mode.dmDeviceName = modes[0].dmDeviceName;
				vga_mode.dmDisplayFlags = modes[0].dmDisplayFlags;
				vga_mode.dmDisplayFrequency = modes[0].dmDisplayFrequency;
				vga_mode.dmDitherType = modes[0].dmDitherType;
				vga_mode.dmDriverExtra = modes[0].dmDriverExtra;
				vga_mode.dmDriverVersion = modes[0].dmDriverVersion;
				vga_mode.dmDuplex = modes[0].dmDuplex;
				vga_mode.dmFields = modes[0].dmFields;
				vga_mode.dmFormName = modes[0].dmFormName;
				vga_mode.dmICMIntent = modes[0].dmICMIntent;
				vga_mode.dmICMMethod = modes[0].dmICMMethod;
				vga_mode.dmLogPixels = modes[0].dmLogPixels;
				vga_mode.dmMediaType = modes[0].dmMediaType;
				vga_mode.dmOrientation = modes[0].dmOrientation;
				vga_mode.dmPanningHeight = modes[0].dmPanningHeight;
				vga_mode.dmPanningWidth = modes[0].dmPanningWidth;
				vga_mode.dmPaperLength = modes[0].dmPaperLength;
				vga_mode.dmPaperSize = modes[0].dmPaperSize;
				vga_mode.dmPaperWidth = modes[0].dmPaperWidth;
				vga_mode.dmPrintQuality = modes[0].dmPrintQuality;
				vga_mode.dmReserved1 = modes[0].dmReserved1;
				vga_mode.dmReserved2 = modes[0].dmReserved2;
				vga_mode.dmScale = modes[0].dmScale;
				vga_mode.dmSize = modes[0].dmSize;
				vga_mode.dmSpecVersion = modes[0].dmSpecVersion;
				vga_mode.dmTTOption = modes[0].dmTTOption;
				vga_mode.dmYResolution = modes[0].dmYResolution;

				// Every other field comes from the narrowest mode, so the added 640x480 entry
				// inherits its depth and refresh rate.
				vga_mode.dmPelsWidth = 640;
				vga_mode.dmPelsHeight = 480;

				// Add a 640x480 mode to the beginning and re-sort the list.
				modes.Insert(0, vga_mode);
				modes.Sort(new ModeCompareWidth());
			}
			
			// Compute the display mode index
			desktopModeIndex = -1;

			int ii = 0;

			foreach(DEVMODE1 one_mode in modes)
			{
				if (one_mode.dmPelsWidth == currMode.dmPelsWidth && one_mode.dmPelsHeight == currMode.dmPelsHeight)
				{
					desktopModeIndex = ii;
					break;
				}
				ii++;
			}
			
			// This should never trigger because it should only occur when the current
			// mode is less than 800x600.
			if (desktopModeIndex < 0)
			{
				// With no desktop match, the last, widest mode is used; if modes is empty this
				// becomes -1.
				desktopModeIndex = (ii - 1);
			}
		}

		

		///<summary>
		/// Computes the square of a specified integral value.  Thus IntSquare(7) returns 49,
		/// IntSquare(63) returns 3969, etc.
		///</summary>
		static int IntSquare(int value)
		{
			return value * value;
		}

		/// <summary>
		/// Adjusts xRes and yRes to the best valid video mode it can find by computing the minimum
		/// vector distance between the modes found using EnumDisplaySettings versus xRes and yRes.
		/// Returns true if xRes and yRes were changed (they were not valid modes) and false if
		/// they were not changed.
		/// </summary>
		/// <param name="xRes"></param>
		/// <param name="yRes"></param>
		public bool ValidateModeSumOfSquares(ref int xRes, ref int yRes)
		{
			// We just go off the main modes array here.
			int best_mode = -1;	
			int best_dist = 0;

			for (int i = 0; i != modes.Count; i++)
			{
				if (modes[i].dmPelsWidth == xRes && modes[i].dmPelsHeight == yRes)
				{
					// We have a valid mode (full screen mode) so there's no need to modify our
					// arguments or return false like we would in windowed mode.
					return false;
				}
				
				// The distance measured in pixels
				int dist = IntSquare(modes[i].dmPelsWidth - xRes) + IntSquare(modes[i].dmPelsHeight - yRes);

				// Squared Euclidean distance: from 1000x700, 1024x768 scores 24²+68² = 576+4624 =
				// 5200.
				if (best_mode < 0 || dist < best_dist)
				{
					// The best we found so far
					best_dist = dist;
					// Ties keep the earlier, narrower mode; an empty modes list leaves best_mode
					// at -1 and the copy below throws.
					best_mode = i;
				}
			}
			
			// Copy the best mode into the output
			xRes = modes[best_mode].dmPelsWidth;
			yRes = modes[best_mode].dmPelsHeight;

			return true;
		}

		/// <summary>
		/// This function may modify xRes and yRes in order to select the "best" video mode
		/// for the supplied values of xRes and yRes.  Returns true if the values of xRes and yRes
		/// were changed or false if they were not changed.  When matchDesktopAspect is true the routine
		/// selects the resolution of the best video mode whose aspect raito most closely matches the aspect
		/// ratio of the desktop.  When matchDesktopAspect is false the routine selects the first
		/// available video mode.
		/// </summary>
		/// <param name="xRes"></param>
		/// <param name="yRes"></param>
		/// <param name="matchDesktopAspect"></param>
		/// <returns></returns>
		public bool ValidateMode(ref int xRes, ref int yRes, bool matchDesktopAspect)
		{
			bool retVal = false;
			// When no candidate qualifies, the fallback stays at mode 0, the narrowest.
			int closestModeId = 0;

			// Record the index of the mode closest to the supplied parameters with the desktop aspect,
			// both at least as wide as and narrower than the supplied x resolution.
			int closestGreater = modes.Count;
			// modes.Count marks a slot as not yet found, for the priority order below.
			int closestInScreen = modes.Count;

			// We also record the modes with the closest aspect ratio in case we have to use them.
			int closestAspectGreater = modes.Count;
			int closestAspectInScreen = modes.Count;

			// Obtain the desktop's aspect ratio.
			DEVMODE1 currMode = modes[desktopModeIndex];
			float currModeAspect = (float)currMode.dmPelsWidth / (float)currMode.dmPelsHeight;

			float closestAspectDiffInScreen = float.MaxValue;
			float closestAspectDiffGreater = float.MaxValue;


			// Loop through all modes until we locate the one closest
			// to the values we've been given by maximizing the information available
			for(int i = 0; i < modes.Count; i++)
			{
				float candidateModeAspect = (float)modes[i].dmPelsWidth / (float)modes[i].dmPelsHeight;
				
				// Compute the difference, we'll use this to limit popup mode resolutions.
				float aspectDiff = System.Math.Abs(currModeAspect - candidateModeAspect);

				// Choose the exact mode if it is present and matching the desktop aspect already.
				if ( (modes[i].dmPelsWidth == xRes && modes[i].dmPelsHeight == yRes &&
				      	candidateModeAspect == currModeAspect) || matchDesktopAspect == false)
				{
						closestModeId = i;
						closestGreater = i;
						break;
				}

				// Record the closest matches we find.
				if (modes[i].dmPelsWidth < xRes)
				{
					// Aspect ratios are compared as exact floats here, so only modes whose
					// quotient equals the desktop's bit for bit count as matching.
					if (candidateModeAspect == currModeAspect)
					{
						// Being visited in ascending width, the last narrower match kept is the
						// widest of them.
						closestInScreen = i;
					}
					else if (aspectDiff <= closestAspectDiffInScreen)
					{
						closestAspectDiffInScreen = aspectDiff;
						closestAspectInScreen = i;
					}
				}
				else if (modes[i].dmPelsWidth >= xRes)
				{
					// Only the first, narrowest match at least as wide as xRes is kept.
					if (candidateModeAspect == currModeAspect && closestGreater > i)
					{
						closestGreater = i;
					}
					else if (aspectDiff <= closestAspectDiffGreater)
					{
						closestAspectDiffGreater = aspectDiff;
						closestAspectGreater = i;
					}
				}
			}

			// Select from the largest of the closest matches available.
			if (closestGreater < modes.Count)
			{
				closestModeId = closestGreater;
			}
			else if (closestInScreen < modes.Count)
			{
				closestModeId = closestInScreen;
			}
			else if (closestAspectGreater < modes.Count)
			{
				closestModeId = closestAspectGreater;
			}
			else if (closestAspectInScreen < modes.Count)
			{
				closestModeId = closestAspectInScreen;
			}

			if (xRes != modes[closestModeId].dmPelsWidth)
			{
				xRes = modes[closestModeId].dmPelsWidth;
				retVal = true;
			}
			
			if (yRes != modes[closestModeId].dmPelsHeight)
			{
				yRes = modes[closestModeId].dmPelsHeight;
				retVal = true;
			}
			
			return retVal;
		}



		/// <summary>
		/// Default constructor for the class.
		/// Enumerates the display modes and initializes the NVIDIA API interface.
		/// </summary>
		public DisplaySettings()
		{
			// Enumerate the display mode information.
			// This function is moderately slow so then results are cached in this object for future use.
			EnumDisplayModes( false, true );

			// NVAA is not supported initially.
			supportsNVAAMode = new bool[(int)MSAASettingIndex.Num_MSAA];
			for (int i = 0; i != (int)MSAASettingIndex.Num_MSAA; i++)
			{
				supportsNVAAMode[i] = false;
			}
			supportsNVAA = false;
			hasCheckedNVAASupport = false;
			recommendNewNVDriver = false;
			hasCheckedNVDriverVersion = false;

			// Initialize the NVIDIA API interface.
			nvAPI = new BmLauncherUtils.NVAPI();
		}
		
		
		/// <summary>
		/// Obtains the number of D3D multisample quality levels supported by the specified video
		/// adapter for the specified number of multisamples (samples).  Note that the NV self-defined
		/// MST_SS etc multisampleTypes are not compatible with this system!
		///
		/// Returns -1 on failure or no support, zero or more on success.
		/// </summary>
		/// <param name="adapterIx"></param>
		/// <param name="msType"></param>
		/// <param name="d3dFmt"></param>
		int QualityLevelsSupportedByAdapter(int adapterIx, MultiSampleType msType, Format d3dFmt)
		{
			int baseQuality = -1;
			int qualityIx = 0;

			// Determine if the hardware does not support the requested mode.
			if (!Manager.CheckDeviceMultiSampleType(adapterIx, DeviceType.Hardware, d3dFmt,
				true, msType, out qualityIx, out baseQuality))
			{
				return -1;
			}

			// The smaller quality count of windowed and fullscreen use is taken, so the result
			// works in both.
			int qualityLevels = baseQuality;

			if (!Manager.CheckDeviceMultiSampleType(adapterIx, DeviceType.Hardware, d3dFmt, false, msType,
				out qualityIx, out baseQuality))
			{
				return -1;
			}

			qualityLevels = System.Math.Min(qualityLevels, baseQuality);
			return qualityLevels;
		}

		/// Obtains the number of D3D multisample quality levels supported by the specified video
		/// adapter for the specified number of multisamples (samples).  Note that the NV self-defined
		/// MST_SS etc multisampleTypes are not compatible with this system!
		///
		/// Returns -1 on failure or no support, zero or more on success.
		/// Returns the lowest number of quality levels over all checked formats.
		int QualityLevelsSupportedByAdapter(int adapterIx, MultiSampleType msType)
		{
			int qualityLevels;

			// Check all of our supported formats: A16B16G16R16F, D24S8, G16R16 and A8R8G8B8
			qualityLevels = QualityLevelsSupportedByAdapter(adapterIx, msType, Format.A16B16G16R16F);
			// An unsupported format returns -1, which Min carries through, so any failed format
			// makes the whole type unsupported.
			qualityLevels = System.Math.Min(qualityLevels, QualityLevelsSupportedByAdapter(adapterIx, msType, Format.D24S8));
			qualityLevels = System.Math.Min(qualityLevels, QualityLevelsSupportedByAdapter(adapterIx, msType, Format.G16R16));
			qualityLevels = System.Math.Min(qualityLevels, QualityLevelsSupportedByAdapter(adapterIx, msType, Format.A8R8G8B8));
			return qualityLevels;
		}

		/// <summary>
		/// Returns true when the current display adapter is an ATI or AMD GPU.
		/// Returns false when the current display adapter is not an ATI or AMD GPU.
		/// </summary>
		/// <returns></returns>
		public bool IsATICard()
		{
			if (Manager.Adapters.Count == 0)
			{
				return false;
			}
			
			// Only the first adapter is consulted, so a secondary AMD card is not detected.
			if (atiVendorID == Manager.Adapters[0].Information.VendorId)
			{
				return true;
			}
			
			return false;
		}

		/// <summary>
		/// True of and only if the specified NVAA setting may be used.
		/// This function is only meaningful on NVIDIA GPUs using the NVidia DX9 DLL.
		/// </summary>
		/// <param name="index"></param>
		/// <returns></returns>
		public bool SupportsNVAAMode(MSAASettingIndex index)
		{
			// First call only -- check support for all display modes.
			if (hasCheckedNVAASupport == false)
			{
				CheckNVAASupport();
				hasCheckedNVAASupport = true;
			}

			// Num_MSAA is the array length, not a real setting, and would index past the array.
			if (index == MSAASettingIndex.Num_MSAA)
				return false;

			return supportsNVAAMode[(int)index];
		}

		/// <summary>
		/// True of and only if the current video card and video card DLL are capable of supporting
		/// any NVAA mode.  This function is only meaningful on NVIDIA GPUs using the NVidia DX9 DLL.
		/// </summary>
		/// <returns></returns>
		public bool SupportsNVAA()
		{
			// First call only -- check support for all display modes.
			if (hasCheckedNVAASupport == false)
			{
				CheckNVAASupport();
				hasCheckedNVAASupport = true;
			}

			return supportsNVAA;
		}


		/// <summary>
		/// Checks NVAA support and records the result into the supportsNVAA and
		/// supportsNVAAMode variables.  This function is only meaningful on NVIDIA
		/// GPUs using the NVidia DX9 DLL.
		/// </summary>
		void CheckNVAASupport()
		{
			int ii;

			for (ii = 0; ii != (int)MSAASettingIndex.Num_MSAA; ii++)
			{
				supportsNVAAMode[ii] = false;
			}
			
			// Disabled is always available, even off NVIDIA hardware or after a failure.
			supportsNVAAMode[(int)MSAASettingIndex.MSAA_Index_Disabled] = true;
			supportsNVAA = false;

			if (Manager.Adapters.Count == 0)
			{
				return;
			}
			
			// Stop if the current video card is not an NVIDIA card
			if (nvVendorID != Manager.Adapters[0].Information.VendorId)
			{
				return;
			}

			int minQual2x, minQual4x, minQual8x;				// Minimum quality levels for (safe) usage
			
			try
			{
				minQual2x = QualityLevelsSupportedByAdapter(0, MultiSampleType.TwoSamples);
				minQual4x = QualityLevelsSupportedByAdapter(0, MultiSampleType.FourSamples);
				minQual8x = QualityLevelsSupportedByAdapter(0, MultiSampleType.EightSamples);

				// Mark sufficient 2x support.
				if (minQual2x >= 0)
				{
					supportsNVAA = true;
					supportsNVAAMode[(int)MSAASettingIndex.MSAA_Index_2x] = true;
				}

				// Mark sufficient 4x support.
				if (minQual4x >= 0)
				{
					supportsNVAA = true;
					supportsNVAAMode[(int)MSAASettingIndex.MSAA_Index_4x] = true;
				}

				// The enhanced modes build on 4x and 8x sampling and also need enough quality
				// levels: 8x MSAA needs at least two at 4x, 16x at least four.
				if (minQual4x >= 2)
				{
					supportsNVAAMode[(int)MSAASettingIndex.MSAA_Index_8x] = true;
				}

				if (minQual4x >= 4)
				{
					supportsNVAAMode[(int)MSAASettingIndex.MSAA_Index_16x] = true;
				}

				// Mark sufficient 8x sampling support (8xQ).
				if (minQual8x >= 0)
				{
					supportsNVAA = true;
					supportsNVAAMode[(int)MSAASettingIndex.MSAA_Index_8xQ] = true;
				}

				if (minQual8x >= 2)
				{
					supportsNVAAMode[(int)MSAASettingIndex.MSAA_Index_16xQ] = true;
				}
			}
			catch(Exception)
			{
				// If an exception happens here just give up -- may occur with ATI cards.
			}
		}


		/// <summary>
		/// True of and only if an old NVIDIA driver version is running and a new driver is
		/// recommended.  The driver is only Direct3D DLL oriented
		/// so it has nothing to do with other drivers like OpenGL.
		/// </summary>
		/// <returns></returns>
		public bool RecommendNewNVDriver()
		{
			// First call only -- check driver version.
			if (hasCheckedNVDriverVersion == false)
			{
				CheckNVDriver();
				hasCheckedNVDriverVersion = true;
			}
			
			return recommendNewNVDriver;
		}

		/// <summary>
		/// Checks NVIDIA driver support validity and records the result into the
		/// recommendNewNVDriver flags.
		/// </summary>
		void CheckNVDriver()
		{
			recommendNewNVDriver = false;

			if (Manager.Adapters.Count == 0)
			{
				return;
			}
			
			// Stop if the current video card is not an NVIDIA card
			if (nvVendorID != Manager.Adapters[0].Information.VendorId)
			{
				return;
			}
			
			Version ver = Manager.Adapters[0].Information.DriverVersion;
			// Only the last two version parts are compared; the major and minor parts are zeroed
			// so they cannot affect the result.
			ver = new Version(	0,
								0,
								ver.Build,
								ver.Revision);
			
			Version minVer = new Version(0,0,11,9038);
			
			if (ver < minVer)
			{
				recommendNewNVDriver = true;
			}
		}
	}
}
