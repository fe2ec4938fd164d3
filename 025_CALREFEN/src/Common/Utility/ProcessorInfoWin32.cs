/*
 * Fills a ProcessorInfo from the WMI Win32_Processor query. A missing text property becomes "?"
 * and a missing number becomes zero. On a machine with several processors, each instance
 * overwrites the same object, so the last one returned supplies every field.
 */
using System.Management;
using CALREFEN.Common;
using CALREFEN.Common.Utility;

namespace CALREFEN.Common.Utility
{
	[TargetPlatform(TargetPlatform.Windows)]
	public class ProcessorInfoWin32 : IProcessorInfoProvider
	{
		public ProcessorInfo CreateProcessorInfo()
		{
			ProcessorInfo processorInfo = new ProcessorInfo();

			using (ManagementObjectSearcher cpuSearcher = new ManagementObjectSearcher("select * from Win32_Processor"))
			{
				using (ManagementObjectCollection queryCollection = cpuSearcher.Get())
				{
					foreach (ManagementBaseObject mo in queryCollection)
					{
						if (mo != null)
						{
							processorInfo.ID = (string) mo["ProcessorId"] ?? "?";
							processorInfo.Socket = (string) mo["SocketDesignation"] ?? "?";
							processorInfo.Name = (string) mo["Name"] ?? "?";
							processorInfo.Description = (string)mo["Caption"] ?? "?";
							// WMI returns boxed values, and unboxing needs the exact type, so each
							// null fallback is boxed with the same type as the property.
							processorInfo.AddressWidth = (ushort) (mo["AddressWidth"] ?? (ushort)0);
							processorInfo.DataWidth = (ushort) (mo["DataWidth"] ?? (ushort) 0);
							processorInfo.Architecture = (ushort) (mo["Architecture"] ?? (ushort) 0);
							processorInfo.SpeedMHz = (uint) (mo["MaxClockSpeed"] ?? 0u);
							processorInfo.BusSpeedMHz = (uint) (mo["ExtClock"] ?? 0u);
							// WMI reports cache sizes in kilobytes; 256 becomes 262144 bytes.
							processorInfo.L2Cache = ((uint) (mo["L2CacheSize"] ?? 0u)) * 1024ul;
							processorInfo.L3Cache = ((uint) (mo["L3CacheSize"] ?? 0u)) * 1024ul;
							processorInfo.Cores = (uint) (mo["NumberOfCores"] ?? 0u);
							processorInfo.Threads = (uint) (mo["NumberOfLogicalProcessors"] ?? 0u);
							processorInfo.AdditionalInfo = string.Empty;
							processorInfo.VolumeIdentifier = string.Empty;

							mo.Dispose();
						}
					}
				}
			}

			return processorInfo;
		}
	}
}
