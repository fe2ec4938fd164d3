// Stand-in for the environment selector of the licensing enforcement library (not served).
namespace Zeiss.Licensing.EnforcementNet.NativeLibrary
{
	public enum SwlEnvironment
	{
		Release,
		Test
	}
}
