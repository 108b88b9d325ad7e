using System;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using System.Management;
using System.Collections;

namespace BmLauncher
{
	/// <summary>
	/// Collates information about the system hardware and architecture and provides
	/// convenient member functions for reading this information.
	/// </summary>
	public class SystemInfo
	{
		// Information obtained from the system.
		bool isVistaOrLater;										//
		ArrayList osInfo;											// The OS Information
		ArrayList cpuInfo;											// The CPU Information
		ArrayList vidInfo;											// The GPU Information
		int cpuAddressWidth;										// Represents the number of bits in the CPU address
																	// hence the architecture 32/64.
		int cpuClockSpeed;											// The Mhz rating for the CPU.
		int cpuCores;
		int osArchitecture;											// The OS architecture should match the CPU address width
																	// but for error checking we maintain this separately. 32/64
		int osVersion;												// The major version number of the OS.
		int osTotalMem;												// The memory amount in kilobytes available to the OS.
		long vidTotalMem;											// The memory amount in bytes available to the Video card.
		string gpuName;
		int numGPUs;

		float scoreSystem;
		float scoreMemory;
		float scoreCPU;
		float scoreCPUSubAgg;
		float scoreVideoEncode;
		float scoreGraphics;
		float scoreGaming;
		float scoreDisk;

		/// <summary>
		/// Gets the overall system performance index metric which Microsoft calls
		/// the "Vista Index" in their tooltip.  Higher numbers are supposedly better
		/// but it really means little without studying the algorithms by which it
		/// is computed and comparing PCMark03 benchmarks in different configurations.
		/// </summary>
		public float VistaScoreSystem { get { return scoreSystem; } }
		public float VistaScoreMemory { get { return scoreMemory; } }
		public float VistaScoreCPU { get { return scoreCPU; } }
		public float VistaScoreCPUSubAgg { get { return scoreCPUSubAgg; } }
		public float VistaScoreVideoEncode { get { return scoreVideoEncode; } }
		public float VistaScoreGraphics { get { return scoreGraphics; } }
		public float VistaScoreGaming { get { return scoreGaming; } }
		public float VistaScoreDisk { get { return scoreDisk; } }

		/// <summary>
		/// True when this class obtained the operating system version from the system and
		/// the port was found to be Vista or later.  False when reading the operating system
		/// version from the system failed or the operating system is not Vista or later.
		/// </summary>
		public bool IsVistaOrLater { get { return isVistaOrLater; } }

		/// <summary>
		/// The number of bits of address space in the CPU.  Usually 32 or 64.
		/// </summary>
		public int CPUAddressWidth { get { return cpuAddressWidth; } }

		/// <summary>
		/// The highest current clock speed in Mhz over all CPUs found.
		/// </summary>
		public int CPUClockSpeed { get { return cpuClockSpeed; } }

		public int CPUCores { get { return cpuCores; } }

		/// <summary>
		/// The number of bits of address space in the OS.  Usually 32 or 64.
		/// </summary>
		public int OSArchitecture { get { return osArchitecture; } }

		/// <summary>
		/// The major version number of the Operating System.  For example 5 represents
		/// Windows XP and 6 represents Vista or later.  Zero when the version is unknown.
		/// </summary>
		public int OSVersion { get { return osVersion; } }

		/// <summary>
		/// The amount of memory in megabytes available to the OS.  Because this
		/// excludes memory dedicated to the video card, operating systems will
		/// appear to have less memory than is actually installed.
		/// </summary>
		public float OSTotalMem { get { return (float)osTotalMem/(1024.0f); } }

		/// <summary>
		/// The amount of video memory in megabytes available for use.  Note that this
		/// is the amount of memory that is currently allocated to the video card by the
		/// OS (i.e. a dynamic value).
		/// </summary>
		public float VIDTotalMem { get { return (float)vidTotalMem/(1048576.0f); } }

		/// <summary>
		/// Gets the raw OS information being used by this class.
		/// This exists for display purposes only.
		/// </summary>
		public ArrayList OSInfo { get { return osInfo; } }

		/// <summary>
		/// Gets the raw CPU information being used by this class.
		/// This exists for display purposes only.
		/// </summary>
		public ArrayList CPUInfo { get { return cpuInfo; } }

		/// <summary>
		/// Gets the raw VID information being used by this class.
		/// This exists for display purposes only.
		/// </summary>
		public ArrayList VidInfo { get { return vidInfo; } }

		public string GPUName { get { return gpuName; } }

		public int NumGPUs { get { return numGPUs; } }

		/// <summary>
		/// Default constructor for this class.  This reads information from/about
		/// the system and computes simple metrics about the system.
		/// </summary>
		public SystemInfo()
		{
			int count = 0;
			int cpuCount = 0;
			int vidCount = 0;

			// Obtain OS Information
			osInfo = GetInfo("Win32_OperatingSystem", ref count);

			// Obtain CPU Information
			cpuInfo = GetInfo("Win32_Processor", ref cpuCount);

			// Obtain VIDEO Information
			vidInfo = GetInfo("Win32_VideoController", ref vidCount);

			// numGPUs counts Win32_VideoController instances, so a machine whose driver exposes
			// several adapters for one card reports more than one GPU.
			numGPUs = vidCount;

			// Retrieve the CPU Clock speed info
			cpuAddressWidth = GetPropertyInt(cpuInfo, "AddressWidth");
			// Over several processors the highest CurrentClockSpeed wins; a missing value yields
			// -1 from every instance and so stays -1.
			cpuClockSpeed = (int)GetPropertyIntBest(cpuInfo, "CurrentClockSpeed", true);
			cpuCores = (int)GetPropertyIntBest(cpuInfo, "NumberOfCores", true);
			// NumberOfCores may be missing or unparsable, which GetPropertyIntBest reports as -1;
			// two cores is assumed then so callers never see a count below one.
			if (cpuCores < 1) cpuCores = 2;

			// Derive the operating system architecture from the OSArchitecture member.
			osArchitecture = GetOSArchitecture();

			// Get the OS version number
			osVersion = GetOSVersion();

			// A version of 0, meaning unknown, counts as not Vista or later.
			isVistaOrLater = (osVersion >= 6);

			// Obtain Memory Information

			// There are multiple "TOTALVISIBLEMEMORYSIZE" it seems!
			// Just picking the largest so far.
			osTotalMem = (int)GetPropertyIntBest(osInfo, "TotalVisibleMemorySize", true);

			// Obtain video memory
			if (vidInfo != null)
			{
				// ATI/AMD single card modes can have more than one adapter and we want the biggest one
				vidTotalMem = GetPropertyIntBest(vidInfo, "AdapterRAM", true);
				// Caption is taken from the first controller that has one, which need not be the
				// adapter whose AdapterRAM was chosen above.
				gpuName = GetPropertyString(vidInfo, "Caption");
			}

			// Compute the "score" this machine has on the Vista scale.
			scoreSystem = 0.0f;
			scoreMemory = 0.0f;
			scoreCPU = 0.0f;
			scoreCPUSubAgg = 0.0f;
			scoreVideoEncode = 0.0f;
			scoreGraphics = 0.0f;
			scoreGaming = 0.0f;
			scoreDisk = 0.0f;
			// Every score starts at zero, so a score absent from the WinSAT file, or a machine
			// with no data store, reports 0 rather than the 1.0 default used for unparsable text.
			GetVistaPerformanceRating();
		}

		bool XmlCompareTagNoCase(XmlTextReader xml, string tag)
		{
			// Tag names are compared case-insensitively by upper-casing both sides.
			return (xml.Name.ToUpper().CompareTo(tag.ToUpper()) == 0);
		}
		
		bool XmlIsText(XmlTextReader xml)
		{
			return (xml.NodeType == XmlNodeType.Text);
		}

		float XmlReadContentAsFloat(XmlTextReader xml, float defVal)
		{
			float val = defVal;
			
			try
			{
				// Only an XmlException falls back to defVal; a FormatException from unparsable
				// text is left to the caller's handler.
				val = xml.ReadContentAsFloat();
			}
			catch (XmlException) { }

			return val;
		}
		
		void GetVistaPerformanceRating()
		{
			// If WindowsDirectory was not read this is null and the path becomes relative, so
			// Directory.Exists simply fails and no scores are read.
			string sysRoot = GetPropertyString(osInfo, "WindowsDirectory");

			// Vista Performance Score
			string dataStorePath = Path.Combine(sysRoot ?? "", "Performance", "WinSAT", "DataStore");
			
			if (Directory.Exists(dataStorePath))
			{
				DirectoryInfo diWinSAT = new DirectoryInfo(dataStorePath);
				FileInfo[] fiWinSAT = diWinSAT.GetFiles();

				// Find the data store with the latest date.
				DateTime latestTime = new DateTime(0);
				FileInfo latestWinsat = null;
				
				foreach (FileInfo fi in fiWinSAT)
				{
					// Only files with an .xml extension are considered, matched without regard to
					// case.
					if (fi.Extension.ToUpper().CompareTo(".XML") == 0)
					{
						DateTime currTime = fi.LastWriteTime;
						
						// The >= lets a later file with an equal write time replace an earlier
						// one, so on a tie the file listed last wins.
						if (currTime >= latestTime)
						{
							latestTime = currTime;
							latestWinsat = fi;
						}
					}
				}
				
				if (latestWinsat != null)
				{
					XmlTextReader xml = null;
					try
					{
						xml = new XmlTextReader(latestWinsat.FullName);
						xml.XmlResolver = null;
						// This first Read consumes the opening node, typically the XML
						// declaration, before the scan loop starts.
						xml.Read();

						// This assumes a specific XML layout but should do for the time being.
						// In any case the score will default to 1.0f
						while (xml.Read())
						{
							xml.MoveToElement();

							// No need to read beyond the start information for this file
							if (XmlCompareTagNoCase(xml, "WinSPR") == true
								&& xml.NodeType == XmlNodeType.EndElement)
							{
								// Scores are read only from the first WinSPR section; anything
								// after its end tag is ignored.
								break;
							}

							// Go through the XML looking for specific scores.
							if (XmlCompareTagNoCase(xml, "SystemScore"))
							{
								// Step onto the element's content; only a text node is parsed, so
								// an empty element leaves the score unchanged.
								xml.Read();
								if (XmlIsText(xml))
								{
									scoreSystem = XmlReadContentAsFloat(xml, 1.0f);
								}
							}
							else if (XmlCompareTagNoCase(xml, "MemoryScore"))
							{
								xml.Read();
								if (XmlIsText(xml))
								{
									scoreMemory = XmlReadContentAsFloat(xml, 1.0f);
								}
							}
							else if (XmlCompareTagNoCase(xml, "CpuScore"))
							{
								xml.Read();
								if (XmlIsText(xml))
								{
									scoreCPU = XmlReadContentAsFloat(xml, 1.0f);
								}
							}
							else if (XmlCompareTagNoCase(xml, "CPUSubAggScore"))
							{
								xml.Read();
								if (XmlIsText(xml))
								{
									scoreCPUSubAgg = XmlReadContentAsFloat(xml, 1.0f);
								}
							}
							else if (XmlCompareTagNoCase(xml, "VideoEncodeScore"))
							{
								xml.Read();
								if (XmlIsText(xml))
								{
									scoreVideoEncode = XmlReadContentAsFloat(xml, 1.0f);
								}
							}
							else if (XmlCompareTagNoCase(xml, "GraphicsScore"))
							{
								xml.Read();
								if (XmlIsText(xml))
								{
									scoreGraphics = XmlReadContentAsFloat(xml, 1.0f);
								}
							}
							else if (XmlCompareTagNoCase(xml, "GamingScore"))
							{
								xml.Read();
								if (XmlIsText(xml))
								{
									scoreGaming = XmlReadContentAsFloat(xml, 1.0f);
								}
							}
							else if (XmlCompareTagNoCase(xml, "DiskScore"))
							{
								xml.Read();
								if (XmlIsText(xml))
								{
									scoreDisk = XmlReadContentAsFloat(xml, 1.0f);
								}
							}
						}
					}
					catch (XmlException) { }
					finally
					{
						if (xml != null) xml.Close();
					}
				}
			}
		}


		/// <summary>
		/// Returns the major version number of the operating system read from the OS information.
		/// Returns 0 if the operating system version is not detected.
		/// </summary>
		public int GetOSVersion()
		{
			// Read the major version and use it to deduce the operating system.
			// Get the OS version info
			string osStr = GetPropertyString(osInfo, "Version");
			
			try
			{
				if (osStr != null)
				{
					char[] sep = { '.' };
					string[] substr = osStr.Split(sep);
					
					// Only the major part is kept, so a version string of "6.1.7601" yields 6.
					return int.Parse(substr[0]);
				}
			}
			catch (Exception)
			{
			}

			// In the event of an exception or a failure to read from the OS Version information,
			// return 0 because we cannot rely on this information.
			return 0;
		}

		/// <summary>
		/// Returns the architecture of the operating system being used.
		/// 32 bit or 64 bit.
		/// </summary>
		public int GetOSArchitecture()
		{
			string osArch = GetPropertyString(osInfo, "OSArchitecture");
			
			if (osArch != null)
			{
				// Only the leading two characters are checked, so a value starting with "64" (as
				// in "64-bit") reports 64; a value shorter than two characters throws here.
				string sub = osArch.Substring(0, 2);					//Grab the first two characters
				if (sub.CompareTo("64") == 0)							//If they match "64"
				{
					return 64;
				}
			}

			// Return 32-bit whenever the OS architecture could not be identified as 64-bit.
			return 32;
		}

		/// <summary>
		/// This utility routine dumps the value and name of all properties stored in the
		/// "OS", "CPU" and "VID" information collections.  This is a debugging function.
		/// </summary>
		public string DumpAllProperties()
		{
			string retVal = "";

			if (IsVistaOrLater == true)
			{
				retVal += "\n";
				retVal += "Vista Performance Scores\n\n";
				retVal += "System = " + scoreSystem.ToString() + "\n";
				retVal += "Memory = " + scoreMemory.ToString() + "\n";
				retVal += "CPU = " + scoreCPU.ToString() + "\n";
				retVal += "CPUSubAgg = " + scoreCPUSubAgg.ToString() + "\n";
				retVal += "VideoEncode = " + scoreVideoEncode.ToString() + "\n";
				retVal += "Graphics = " + scoreGraphics.ToString() + "\n";
				retVal += "Gaming = " + scoreGaming.ToString() + "\n";
				retVal += "Disk = " + scoreDisk.ToString() + "\n";
			}
	
			if (osInfo != null)
			{
				retVal += "\n";
				retVal += "OS Info\n\n";
				retVal += DumpPropertyStrings(osInfo);
			}

			if (cpuInfo != null)
			{
				retVal += "\n";
				retVal += "CPU Info\n\n";
				retVal += DumpPropertyStrings(cpuInfo);
			}
			if (vidInfo != null)
			{
				retVal += "\n";
				retVal += "VID Info\n\n";
				retVal += DumpPropertyStrings(vidInfo);
			}

			return retVal;
		}

		/// <summary>
		/// This lists the value and name of all properties in the collection, info, which
		/// you can either pass in or read from the OSInfo or CPUInfo properties.
		/// Results are returned as a string.
		/// </summary>
		/// <param name="info"></param>
		public string DumpPropertyStrings(ArrayList info)
		{
			string retVal = "";

			// Every entry must be a PropertyData, as GetInfo produces; any other element throws an
			// InvalidCastException.
			foreach(PropertyData prop in info)
			{
				if (prop.Value != null)
				{
					retVal += prop.Name + " = " + prop.Value.ToString() + "\n";
				}
				else
				{
					retVal += prop.Name + "\n";
				}
			}

			return retVal;
		}

		/// <summary>
		/// Gets the value of the first property named propertyName in the collection of properties info.
		/// Returns null if the property was not found.
		/// </summary>
		/// <param name="info"></param>
		/// <param name="propertyName"></param>
		/// <returns></returns>
		public string GetPropertyString(ArrayList info, string propertyName)
		{
			return GetPropertyString(info, propertyName, 0);
		}


		/// <summary>
		/// Gets the value of the property named propertyName in the collection of properties info.
		/// Returns null if the property was not found.
		/// Returns the first encountered instance of the property when property_index is 0.
		/// Returns instance property_index otherwise.
		/// </summary>
		/// <param name="info"></param>
		/// <param name="propertyName"></param>
		/// <param name="property_index"></param>
		/// <returns></returns>
		public string GetPropertyString(ArrayList info, string propertyName, int property_index)
		{
			int instance = 0;
			
			foreach(PropertyData prop in info)
			{
				// info holds the flattened properties of every WMI object, so a name can match
				// once per object; property_index selects which of those matches.
				if (prop.Name.ToUpper().CompareTo(propertyName.ToUpper()) == 0)
				{
					// A match with a null value still counts toward property_index but is never
					// returned, so asking for index 0 gives the first non-null value only if no
					// null match precedes it.
					if (instance == property_index && prop.Value != null)
					{
						return prop.Value.ToString();
					}
					instance++;
				}
			}

			return null;
		}
		

		/// <summary>
		/// Retrieves the value of the property named propertyName stored in the collection of properties
		/// info cast to a float.  Return 0.0f if the property is not found or cannot be converted to a float.
		/// </summary>
		/// <param name="info"></param>
		/// <param name="propertyName"></param>
		/// <returns></returns>
		public float GetPropertyFloat(ArrayList info, string propertyName)
		{
			string val = GetPropertyString(info, propertyName);

			// Expensive way of checking against null & converting to float
			if (val != null)
			{
				try
				{
					return float.Parse(val);
				}
				catch (Exception)
				{
				}
			}

			// In the event of any kind of failure, we return 0.0f.
			return 0.0f;
		}

		/// <summary>
		/// Obtains the lowest or highest value over all property instances with the specified
		/// name.
		/// Sets select_highest to true when the highest value is desired in order to return that
		/// property value over all instances with the matching name.
		/// Sets select_highest to false when the lowest value is desired in order to return that
		/// property value over all instances with the matching name.
		/// </summary>
		/// <param name="info"></param>
		/// <param name="propertyName"></param>
		/// <param name="select_highest"></param>
		/// <returns></returns>
		public long GetPropertyIntBest(ArrayList info, string propertyName, bool select_highest)
		{
			long bestVal = 0;
			int valId = 0;
			
			foreach(PropertyData pd in info)
			{
				// One lookup is made per entry in info, not per matching property, so indexes past
				// the last match return -1; with select_highest false those -1 values win the
				// minimum.
				long val = GetPropertyInt(info, propertyName, valId);
				
				// The first lookup always seeds bestVal, so an empty list returns 0 while a list
				// lacking the property returns -1.
				if (valId == 0 ||
					(select_highest==true && val > bestVal) ||
					(select_highest==false && val < bestVal))
				{
					bestVal = val;
				}
				
				valId++;
			}

			return bestVal;
		}

		/// <summary>
		/// Retrieves the value of the first property named propertyName from the collection
		/// of properties info and casts the result to an integer before returning it.
		/// Returns -1 if the property is not present or does not parse as an int.
		/// </summary>
		/// <param name="info"></param>
		/// <param name="propertyName"></param>
		/// <returns></returns>
		public int GetPropertyInt(ArrayList info, string propertyName)
		{
			return (int)GetPropertyInt(info, propertyName, 0);
		}
		
		/// <summary>
		/// Retrieves the value of the property_index-th instance of property named propertyName
		/// from the collection of properties info and casts the result to a long before
		/// returning it, so that unsigned 32-bit values such as AdapterRAM fit.  Returns -1 if the
		/// property is not present or does not parse as a long.
		/// </summary>
		/// <param name="info"></param>
		/// <param name="propertyName"></param>
		/// <param name="property_index"></param>
		/// <returns></returns>
		public long GetPropertyInt(ArrayList info, string propertyName, int property_index)
		{
			string val = GetPropertyString(info, propertyName, property_index);

			//Expensive way of checking against null & converting to Int
			if (val != null)
			{
				try
				{
					return long.Parse(val);
				}
				catch (Exception)
				{
				}
			}

			// Return -1 for anything else
			return -1;
		}

		/// <summary>
		/// Retrieves the value of the property named propertyName from the collection
		/// of properties info and casts the result to a bool before returning it.
		/// Returns false if the property is not present or does not parse as a bool.
		/// </summary>
		/// <param name="info"></param>
		/// <param name="propertyName"></param>
		/// <returns></returns>
		public bool GetPropertyBool(ArrayList info, string propertyName)
		{
			string val = GetPropertyString(info, propertyName);
			
			if (val != null)
			{
				try
				{
					return bool.Parse(val);
				}
				catch (Exception)
				{
				}
			}

			// Return false if anything goes wrong
			return false;
		}

		/// <summary>
		/// Executes a WMI query for the specified object type and adds all properties
		/// in that object to an array list before returning it.  The number of matching
		/// objects found is recorded into count.
		/// </summary>
		/// Original Source Code can be found here:
		/// http://support.microsoft.com/default.aspx?scid=kb;en-us;318785
		/// <param name="queryObject"></param>
		/// <returns></returns>
		public ArrayList GetInfo(string queryObject, ref int count)
		{
			ManagementObjectSearcher searcher;
			ArrayList al = new ArrayList(); 
			// count is reset up front so a failed query reports zero objects together with an
			// empty list.
			count = 0;
			
			try 
			{
				searcher = new ManagementObjectSearcher("SELECT * FROM " + queryObject);
				
				foreach (ManagementObject mo in searcher.Get()) 
				{
					count++;

					foreach(PropertyData pd in mo.Properties)
					{
						// Properties of all returned objects go into one flat list; property names
						// repeat once per object and the lookups above rely on that order.
						al.Add(pd);
					}
				} 
			}
			catch (Exception e)
			{
				// Any WMI failure shows a message box and returns whatever was gathered before it,
				// possibly an empty list.
				MessageBox.Show(e.ToString());
			}
			
			return(al);
		}
	}
}
