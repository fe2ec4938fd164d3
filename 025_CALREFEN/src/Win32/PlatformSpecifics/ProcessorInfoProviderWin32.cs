/*
 * Builds a ProcessorInfo from the WMI Win32_Processor class, substituting "?" for missing strings
 * and 0 for missing numbers. Every processor returned overwrites the same object, so with several
 * processors the result describes the last one enumerated. When none is returned, the freshly
 * constructed ProcessorInfo is returned unchanged.
 */
namespace CALREFEN.Win32.PlatformSpecifics
{
    using System.Management;
    using CALREFEN.Common.Utility;

    [TargetPlatform(TargetPlatform.Windows)]
    public class ProcessorInfoProviderWin32 : IProcessorInfoProvider
    {
        public ProcessorInfo CreateProcessorInfo()
        {
            var processorInfo = new ProcessorInfo();

            using (var searcher = new ManagementObjectSearcher("select * from Win32_Processor"))
            {
                using (var collection = searcher.Get())
                {
                    foreach (var o in collection)
                    {
                        var processor = (ManagementBaseObject)o;
                        if (processor != null)
                        {
                            processorInfo.ID = (string)processor["ProcessorId"] ?? "?";
                            processorInfo.Socket = (string)processor["SocketDesignation"] ?? "?";
                            processorInfo.Name = (string)processor["Name"] ?? "?";
                            processorInfo.Description = (string)processor["Caption"] ?? "?";
                            // WMI boxes these values as ushort, and unboxing needs the exact type,
                            // so the fallback is cast to ushort as well.
                            processorInfo.AddressWidth = (ushort)(processor["AddressWidth"] ?? (ushort)0);
                            processorInfo.DataWidth = (ushort)(processor["DataWidth"] ?? (ushort)0);
                            processorInfo.Architecture = (ushort)(processor["Architecture"] ?? (ushort)0);
                            processorInfo.SpeedMHz = (uint)(processor["MaxClockSpeed"] ?? 0U);
                            processorInfo.BusSpeedMHz = (uint)(processor["ExtClock"] ?? 0U);
                            // Cache sizes are multiplied by 1024 as ulong, so 256 becomes 262144
                            // and the product cannot overflow uint.
                            processorInfo.L2Cache = ((uint)(processor["L2CacheSize"] ?? 0U)) * 1024UL;
                            processorInfo.L3Cache = ((uint)(processor["L3CacheSize"] ?? 0U)) * 1024UL;
                            processorInfo.Cores = (uint)(processor["NumberOfCores"] ?? 0U);
                            processorInfo.Threads = (uint)(processor["NumberOfLogicalProcessors"] ?? 0U);
                            processorInfo.AdditionalInfo = string.Empty;
                            processorInfo.VolumeIdentifier = string.Empty;

                            // Each processor object is disposed once its values are copied; the
                            // collection and the searcher are disposed by their using blocks.
                            processor.Dispose();
                        }
                    }
                }
            }

            return processorInfo;
        }
    }
}
