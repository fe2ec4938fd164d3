using System;
using System.Management;
using System.Runtime.Serialization;
using CALREFEN.Common.Serialization;

namespace CALREFEN.Common.Utility
{
    /// <summary>
    /// Hardware Data that describes the current processor
    /// </summary>
    [DataContract(Name = "ProcessorInfo")]
    public class ProcessorInfo : SerializableObjectBase<ProcessorInfo>
    {
        /// <summary>
        /// Unique ID of the processor (assigned by the manufacturer)
        /// </summary>
        [DataMember(Name = "ID")]
        public string ID { get; set; }

        /// <summary>
        /// Placement of the CPU
        /// </summary>
        [DataMember(Name = "Socket")]
        public string Socket { get; set; }

        /// <summary>
        /// Name of the Processor
        /// </summary>
        [DataMember(Name = "Name")]
        public string Name { get; set; }

        /// <summary>
        /// Description of the CPU
        /// </summary>
        [DataMember(Name = "Description")]
        public string Description { get; set; }

        /// <summary>
        /// Address width/CPU (e.g. 32 Bit or 64 Bit)
        /// </summary>
        [DataMember(Name = "AddressWidth")]
        public ushort AddressWidth { get; set; }

        /// <summary>
        /// Width of the Databus (e.g. 32 Bit or 64 Bit)
        /// </summary>
        [DataMember(Name = "DataWidth")]
        public ushort DataWidth { get; set; }

        /// <summary>
        /// Architecture of the CPU
        /// </summary>
        [DataMember(Name = "Architecture")]
        public ushort Architecture { get; set; }

        /// <summary>
        /// Clock Speed of the processor
        /// </summary>
        [DataMember(Name = "SpeedMHz")]
        public uint SpeedMHz { get; set; }

        /// <summary>
        /// Bus Speed of the processor
        /// </summary>
        [DataMember(Name = "BusSpeedMHz")]
        public uint BusSpeedMHz { get; set; }

        /// <summary>
        /// Cache (Level 2) of the Processor
        /// </summary>
        [DataMember(Name = "L2Cache")]
        public ulong L2Cache { get; set; }

        /// <summary>
        /// Cache (Level 3) of the Processor
        /// </summary>
        [DataMember(Name = "L3Cache")]
        public ulong L3Cache { get; set; }

        /// <summary>
        /// Number of Cores of the processor
        /// </summary>
        [DataMember(Name = "Cores")]
        public uint Cores { get; set; }

        /// <summary>
        /// Number of threads of the processor
        /// </summary>
        [DataMember(Name = "Threads")]
        public uint Threads { get; set; }

        /// <summary>
        /// Additional data about the processor
        /// </summary>
        [DataMember(Name = "AdditionalInfo")]
        public string AdditionalInfo { get; set; }

        /// <summary>
        /// The current Volume serial number could be used as a CPU number to bind the license
        /// to the CPU.
        /// </summary>
        [DataMember(Name = "VolumeIdentifier")]
        public string VolumeIdentifier { get; set; }

        /// <summary>
        /// Namespace of the registered type.
        /// </summary>
        protected override string XmlNamespace
        {
            get
            {
                return "http://www.zenlelio.com/spectral/ProcessorInfo/1_0";
            }
        }
        
        /// <summary>
        /// Standard Constructor
        /// </summary>
        public ProcessorInfo()
        {
            AdditionalInfo = string.Empty;
            VolumeIdentifier = string.Empty;
        }

        /// <summary>
        /// Compares two objects if they are equal
        /// </summary>
        /// <param name="obj">Object to compare</param>
        /// <returns>True if object is equal</returns>
        public override bool Equals(object obj)
        {
            // Comparison is field by field. AdditionalInfo is compared by calling Equals on
            // this instance, so it must not be null on it.
            var item = obj as ProcessorInfo;

            if (item == null)
                return false;

            if (!string.Equals(ID, item.ID))
                return false;

            if (!string.Equals(Socket, item.Socket))
                return false;

            if (!string.Equals(Name, item.Name))
                return false;

            if (!string.Equals(Description, item.Description))
                return false;

            if (!AddressWidth.Equals(item.AddressWidth))
                return false;

            if (!DataWidth.Equals(item.DataWidth))
                return false;

            if (!Architecture.Equals(item.Architecture))
                return false;

            if (!SpeedMHz.Equals(item.SpeedMHz))
                return false;

            if (!BusSpeedMHz.Equals(item.BusSpeedMHz))
                return false;

            if (!L2Cache.Equals(item.L2Cache))
                return false;

            if (!L3Cache.Equals(item.L3Cache))
                return false;

            if (!Cores.Equals(item.Cores))
                return false;

            if (!Threads.Equals(item.Threads))
                return false;

            if (!AdditionalInfo.Equals(item.AdditionalInfo))
                return false;

            // A null VolumeIdentifier on this instance skips the last comparison, so it then
            // matches any value on the other instance.
            if (VolumeIdentifier != null && !VolumeIdentifier.Equals(item.VolumeIdentifier))
                return false;
            return true;
        }

        /// <summary>
        /// Serving a unique hash code for this instance
        /// </summary>
        public override int GetHashCode()
        {
            // The multiply-and-xor with 397 is allowed to overflow; unchecked makes it wrap
            // instead of throwing.
            unchecked
            {
                var hashCode = ID?.GetHashCode() ?? 0;
                hashCode = (hashCode * 397) ^ (Socket?.GetHashCode() ?? 0);
                hashCode = (hashCode * 397) ^ (Name?.GetHashCode() ?? 0);
                hashCode = (hashCode * 397) ^ (Description?.GetHashCode() ?? 0);
                hashCode = (hashCode * 397) ^ AddressWidth.GetHashCode();
                hashCode = (hashCode * 397) ^ DataWidth.GetHashCode();
                hashCode = (hashCode * 397) ^ Architecture.GetHashCode();
                hashCode = (hashCode * 397) ^ (int) SpeedMHz;
                hashCode = (hashCode * 397) ^ (int) BusSpeedMHz;
                hashCode = (hashCode * 397) ^ L2Cache.GetHashCode();
                hashCode = (hashCode * 397) ^ L3Cache.GetHashCode();
                hashCode = (hashCode * 397) ^ (int) Cores;
                hashCode = (hashCode * 397) ^ (int) Threads;
                hashCode = (hashCode * 397) ^ (AdditionalInfo?.GetHashCode() ?? 0);
                hashCode = (hashCode * 397) ^ (VolumeIdentifier?.GetHashCode() ?? 0);
                return hashCode;
            }
        }

        /// <summary>
        /// Querys the processor for hardware id.
        /// </summary>
        /// <returns>Processor ID of the current CPU. Empty if not available.</returns>
        public static string GetProcessorID(out string error)
        {
            var output = string.Empty;
            error = string.Empty;

            ProcessStart.Execute("wmic", "cpu get ProcessorId", out output, out error);
            output = output.Trim();
            error = error.Trim();
            var lines = output?.Split(new [] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries) ?? Array.Empty<string>();
            // wmic prints a header line first, so the ID is on the second non-empty line.
            var id = lines.Length > 1 ? lines[1].Trim() : string.Empty;

            if (!string.IsNullOrEmpty(id))
            {
                return id;
            }
            
            ProcessStart.Execute("powershell.exe", @"""Get-WmiObject -Class Win32_Processor | Select-Object -Property ProcessorID""", out output, out error);
            output = output.Trim();
            error = error.Trim();
            lines = output?.Split(new [] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries) ?? Array.Empty<string>();
            // The PowerShell table output has a header line and a dashed separator line before the
            // value, so the ID is on the third non-empty line.
            var id2 = lines.Length > 2 ? lines[2].Trim() : string.Empty;

            if (!string.IsNullOrEmpty(id2))
            {
                return id2;
            }
            
            error = "Processor ID is empty.";

            return "";
        }

        /// <summary>
        /// Creates an instance of class ProcessorInfo with all processor values filled with WMI data.
        /// </summary>
        /// <returns>created processor instance</returns>
        public static ProcessorInfo CreateProcessorInfo()
        {
            ProcessorInfo result = new ProcessorInfo();
            using (var searcher = new ManagementObjectSearcher("select * from Win32_Processor"))
            using (var wmiProcessors = searcher.Get())
            {
                foreach (var wmiProcessor in wmiProcessors)
                {
                    if (wmiProcessor != null)
                    {
                        // Missing WMI strings become "?" rather than null, which keeps Equals
                        // usable on the result.
                        result.ID = (string) wmiProcessor["ProcessorId"] ?? "?";
                        result.Socket = (string) wmiProcessor["SocketDesignation"] ?? "?";
                        result.Name = (string) wmiProcessor["Name"] ?? "?";
                        result.Description = (string) wmiProcessor["Caption"] ?? "?";
                        result.AddressWidth = (ushort) (wmiProcessor["AddressWidth"] ?? (ushort) 0);
                        result.DataWidth = (ushort) (wmiProcessor["DataWidth"] ?? (ushort) 0);
                        result.Architecture = (ushort) (wmiProcessor["Architecture"] ?? (ushort) 0);
                        // The fallbacks are typed to match the boxed WMI values, because unboxing
                        // to the wrong numeric type throws.
                        result.SpeedMHz = (uint) (wmiProcessor["MaxClockSpeed"] ?? 0u);
                        result.BusSpeedMHz = (uint) (wmiProcessor["ExtClock"] ?? 0u);
                        // WMI reports cache sizes in KB. Multiplying by 1024 gives bytes, so 512
                        // becomes 524288.
                        result.L2Cache = (uint) (wmiProcessor["L2CacheSize"] ?? 0u) * 1024ul;
                        result.L3Cache = (uint) (wmiProcessor["L3CacheSize"] ?? 0u) * 1024ul;
                        result.Cores = (uint) (wmiProcessor["NumberOfCores"] ?? 0u);
                        result.Threads = (uint) (wmiProcessor["NumberOfLogicalProcessors"] ?? 0u);
                        result.AdditionalInfo = string.Empty;
                        result.VolumeIdentifier = string.Empty;

                        wmiProcessor.Dispose();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Convert all data to a sting
        /// </summary>
        /// <returns>allData as string</returns>
        public override string ToString()
        {
            return "ID = " + ID + Environment.NewLine +
                   "Socket = " + Socket + Environment.NewLine +
                   "Name = " + Name + Environment.NewLine +
                   "Description = " + Description + Environment.NewLine +
                   "AddressWidth = " + AddressWidth + Environment.NewLine +
                   "DataWidth = " + DataWidth + Environment.NewLine +
                   "Architecture = " + Architecture + Environment.NewLine +
                   "SpeedMHz = " + SpeedMHz + Environment.NewLine +
                   "BusSpeedMHz = " + BusSpeedMHz + Environment.NewLine +
                   "L2Cache = " + L2Cache + Environment.NewLine +
                   "L3Cache = " + L3Cache + Environment.NewLine +
                   "Cores = " + Cores + Environment.NewLine +
                   "Threads = " + Threads + Environment.NewLine +
                   "AdditionalInfo = " + AdditionalInfo + Environment.NewLine +
                   "VolumeIdentifier = " + VolumeIdentifier + Environment.NewLine;
        }

        /// <summary>
        /// Clones the current processor info.
        /// </summary>
        public ProcessorInfo Clone()
        {
            return new ProcessorInfo()
                       {
                           ID = ID,
                           Socket = Socket,
                           Name = Name,
                           Description = Description,
                           AddressWidth = AddressWidth,
                           DataWidth = DataWidth,
                           Architecture = Architecture,
                           SpeedMHz = SpeedMHz,
                           BusSpeedMHz = BusSpeedMHz,
                           L2Cache = L2Cache,
                           L3Cache = L3Cache,
                           Cores = Cores,
                           Threads = Threads,
                           AdditionalInfo = AdditionalInfo,
                           VolumeIdentifier = VolumeIdentifier
                       };
        }

    }
}
