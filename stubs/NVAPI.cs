// Stands in for NVIDIA's driver API (NVAPI), which this machine lacks: Settings asks it whether
// stereo 3D is enabled. The answer is what StereoEnabled says, false by default (no NVIDIA GPU).
namespace BmLauncherUtils
{
	public class NVAPI
	{
		public static bool StereoEnabled;

		public bool IsStereoEnabled()
		{
			return StereoEnabled;
		}
	}
}
