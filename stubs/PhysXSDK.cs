// Stands in for the PhysX runtime, which this machine lacks: Settings asks it whether PhysX
// hardware is present. The answer is what HardwarePresent says, false by default.
namespace BmLauncherUtils
{
	public class PhysXSDK
	{
		public static bool HardwarePresent;

		public bool IsPhysXHardwarePresent()
		{
			return HardwarePresent;
		}
	}
}
