/*
 * Holds a description of one processor as a data contract that the shared serialization base can
 * write and read, and gives it value semantics: field-by-field Equals, a hash over the same
 * fields, a one-line-per-field text form and a member-wise copy. CreateProcessorInfo hands the
 * actual gathering to a platform-specific provider, while GetProcessorID queries the processor
 * identifier directly by running wmic through ProcessStart.
 */
using System;
using System.Runtime.Serialization;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Serialization;

namespace CALREFEN.Common.Utility
{
    [DataContract(Name = "ProcessorInfo")]
    public class ProcessorInfo : SerializableObjectBase<ProcessorInfo>
    {
        /// <summary>
        /// The DataMember names fix the serialized element names, so renaming a property leaves the
        /// format alone but changing a Name value does not.
        /// </summary>
        [DataMember(Name = "ID")]
        public string ID { get; set; }
        [DataMember(Name = "Socket")]
        public string Socket { get; set; }
        [DataMember(Name = "Name")]
        public string Name { get; set; }
        [DataMember(Name = "Description")]
        public string Description { get; set; }
        [DataMember(Name = "AddressWidth")]
        public ushort AddressWidth { get; set; }
        [DataMember(Name = "DataWidth")]
        public ushort DataWidth { get; set; }
        [DataMember(Name = "Architecture")]
        public ushort Architecture { get; set; }
        [DataMember(Name = "SpeedMHz")]
        public uint SpeedMHz { get; set; }
        [DataMember(Name = "BusSpeedMHz")]
        public uint BusSpeedMHz { get; set; }

        [DataMember(Name = "L2Cache")]
        public ulong L2Cache { get; set; }
        [DataMember(Name = "L3Cache")]
        public ulong L3Cache { get; set; }
        [DataMember(Name = "Cores")]
        public uint Cores { get; set; }
        [DataMember(Name = "Threads")]
        public uint Threads { get; set; }
        [DataMember(Name = "AdditionalInfo")]
        public string AdditionalInfo { get; set; }

        [DataMember(Name = "VolumeIdentifier")]
        public string VolumeIdentifier { get; set; }

        protected override string XmlNamespace => @"http://www.zenlelio.com/spectral/ProcessorInfo/1_0";

        /// <summary>
        /// Both strings start empty so Equals, which calls AdditionalInfo.Equals directly, does not
        /// throw on a freshly built instance.
        /// </summary>
        public ProcessorInfo()
        {
            AdditionalInfo = string.Empty;
            VolumeIdentifier = string.Empty;
        }

        public override bool Equals(object obj)
        {
            // Returns false for null and for any object that is not a ProcessorInfo; the pattern
            // variable gives the typed view used by every check below.
            if (!(obj is ProcessorInfo infoObj))
            {
                return false;
            }

            // AdditionalInfo must be non-null on this instance. Strings compare ordinally.
            if (!string.Equals(ID, infoObj.ID))
            {
                return false;
            }

            if (!string.Equals(Socket, infoObj.Socket))
            {
                return false;
            }

            if (!string.Equals(Name, infoObj.Name))
            {
                return false;
            }

            if (!string.Equals(Description, infoObj.Description))
            {
                return false;
            }

            if (!AddressWidth.Equals(infoObj.AddressWidth))
            {
                return false;
            }

            if (!DataWidth.Equals(infoObj.DataWidth))
            {
                return false;
            }

            if (!Architecture.Equals(infoObj.Architecture))
            {
                return false;
            }

            if (!SpeedMHz.Equals(infoObj.SpeedMHz))
            {
                return false;
            }

            if (!BusSpeedMHz.Equals(infoObj.BusSpeedMHz))
            {
                return false;
            }

            if (!L2Cache.Equals(infoObj.L2Cache))
            {
                return false;
            }

            if (!L3Cache.Equals(infoObj.L3Cache))
            {
                return false;
            }

            if (!Cores.Equals(infoObj.Cores))
            {
                return false;
            }

            if (!Threads.Equals(infoObj.Threads))
            {
                return false;
            }

            if (!AdditionalInfo.Equals(infoObj.AdditionalInfo))
            {
                return false;
            }

            if (VolumeIdentifier != null && !VolumeIdentifier.Equals(infoObj.VolumeIdentifier))
            {
                return false;
            }

            return true;
        }

        public override int GetHashCode()
        {
            // unchecked lets the repeated multiply-by-397 wrap around instead of throwing in a
            // checked build; each step scales the running value and XORs in the next field's hash.
            unchecked
            {
                // Null strings add 0, e.g. with ID, Socket, Name and Description all null the
                // value is still 0 after four steps.
                var hashCode = ID?.GetHashCode() ?? 0;
                hashCode = (hashCode * 397) ^ (Socket?.GetHashCode() ?? 0);
                hashCode = (hashCode * 397) ^ (Name?.GetHashCode() ?? 0);
                hashCode = (hashCode * 397) ^ (Description?.GetHashCode() ?? 0);
                hashCode = (hashCode * 397) ^ AddressWidth.GetHashCode();
                hashCode = (hashCode * 397) ^ DataWidth.GetHashCode();
                hashCode = (hashCode * 397) ^ Architecture.GetHashCode();
                // The unsigned fields are cast to int and used as their own hash; values above
                // int.MaxValue become negative but still mix in.
                hashCode = (hashCode * 397) ^ (int)SpeedMHz;
                hashCode = (hashCode * 397) ^ (int)BusSpeedMHz;
                hashCode = (hashCode * 397) ^ L2Cache.GetHashCode();
                hashCode = (hashCode * 397) ^ L3Cache.GetHashCode();
                hashCode = (hashCode * 397) ^ (int)Cores;
                hashCode = (hashCode * 397) ^ (int)Threads;
                hashCode = (hashCode * 397) ^ (AdditionalInfo?.GetHashCode() ?? 0);
                hashCode = (hashCode * 397) ^ (VolumeIdentifier?.GetHashCode() ?? 0);
                return hashCode;
            }
        }

        public static string GetProcessorID()
        {
            string output;
            string error;
            // A failed start leaves output empty, so the split below yields no second entry and
            // the indexing throws.
            ProcessStart.Execute("wmic", "cpu get ProcessorId", out output, out error);
            // Splits on the "\r\r\n" sequence and drops empty pieces; entry 0 is skipped as the
            // column header and entry 1 is trimmed of padding, so with several processors only the
            // first value is returned.
            var result = output.Split(new[] { "\r\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            return result[1].Trim();
        }

        public static ProcessorInfo CreateProcessorInfo()
        {
            // A new provider is built on each call; which platform implementation it uses is
            // decided by its proxy base.
            var provider = new ProcessorInfoProvider();
            return provider.CreateProcessorInfo();
        }

        public override string ToString()
        {
            // Each property becomes a "Name = value" line, the last one also ending in a newline;
            // null strings print as nothing after the equals sign.
            return $@"ID = {ID}{Environment.NewLine}" +
                   $@"Socket = {Socket}{Environment.NewLine}" +
                   $@"Name = {Name}{Environment.NewLine}" +
                   $@"Description = {Description}{Environment.NewLine}" +
                   $@"AddressWidth = {AddressWidth}{Environment.NewLine}" +
                   $@"DataWidth = {DataWidth}{Environment.NewLine}" +
                   $@"Architecture = {Architecture}{Environment.NewLine}" +
                   $@"SpeedMHz = {SpeedMHz}{Environment.NewLine}" +
                   $@"BusSpeedMHz = {BusSpeedMHz}{Environment.NewLine}" +
                   $@"L2Cache = {L2Cache}{Environment.NewLine}" +
                   $@"L3Cache = {L3Cache}{Environment.NewLine}" +
                   $@"Cores = {Cores}{Environment.NewLine}" +
                   $@"Threads = {Threads}{Environment.NewLine}" +
                   $@"AdditionalInfo = {AdditionalInfo}{Environment.NewLine}" +
                   $@"VolumeIdentifier = {VolumeIdentifier}{Environment.NewLine}";

        }

        public ProcessorInfo Clone()
        {
            // A shallow copy: the strings are shared references, which is enough because strings
            // cannot change, and the numeric fields are copied by value.
            return new ProcessorInfo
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
                VolumeIdentifier = VolumeIdentifier,
            };
        }
    }
}
