/*
 * Holds the acquisition metadata attached to a spectrum: module, lamp and head information lists,
 * timestamps, validity state, device and certificate names, digital input counters, trigger edge
 * counts and free-form properties. Members marked DataMember are written by data-contract
 * serialization, and the Property attributes give each member a name, label, category and
 * description. Both constructors start with empty lists and flag collections and reset the
 * validity state. DigInCounter, the trigger edge arrays and the strings stay null until they are
 * set. Clone starts from a shallow copy and then replaces the collection members so the copy gets
 * its own instances.
 */
using System.Collections.Generic;
using System;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Utility;
using CALREFEN.Composables;
using System.Runtime.Serialization;

namespace CALREFEN.Common.Data
{
    /// <summary>
    /// Spectrum information that contains additional information about the Spectrum
    /// </summary>
    [DataContract]
    [Serializable]
    public class SpectrumInformation : IBaseInformation, ICloneable<SpectrumInformation>, System.ICloneable, ITriggerInfo
    {
        /// <summary>
        /// This is always 1. Since it has no DataMember, data-contract serialization does not write
        /// it, and it reports only the format of the running code, not the format of a stored
        /// instance.
        /// </summary>
        [Property("InfoVersion", "InfoVersion", "General", "Format version of information")]
        public int InfoVersion => 1;

        // List with present MetaInfo for the whole system (Example: List MetaInfoModules, List MetaInfoLamps, ...)
        [Property("ModuleInfo", "ModuleInformation", "General", "List of available module information")]
        [DataMember]
        public List<ModuleInformation> ListMetaInfoModule { get; set; }

        [Property("LampInfo", "LampInformation", "General", "List of available lamp information")]
        [DataMember]
        public List<LampInformation> ListMetaInfoLamp { get; set; }

        [Property("HeadInfo", "HeadInformation", "General", "List of available head information")]
        [DataMember]
        public List<HeadInformation> ListMetaInfoHead { get; set; }

        // Additional information about acquisition
        [Property("TimeStamp", "TimeStamp", "General", "")]
        [DataMember]
        public DateTime TimeStamp { get; set; }

        [Property("TimeOfLastInternalReference", "TimeOfLastInternalReference", "Referencing", "")]
        [DataMember]
        public DateTime? TimeOfLastInternalReference { get; set; }

        [Property("TimeOfLastExternalReference", "TimeOfLastExternalReference", "Referencing", "")]
        [DataMember]
        public DateTime? TimeOfLastExternalReference { get; set; }

        /// <summary>
        /// IsInvalid and InvalidFlags are reset together with IsUnsafe and UnsafeFlags by
        /// ResetInvalidUnsafe.
        /// </summary>
        [Property("IsInvalid", "IsInvalid", "Validity", "")]
        [DataMember]
        public bool IsInvalid { get; set; }

        [Property("IsUnsafe", "IsUnsafe", "Validity", "")]
        [DataMember]
        public bool IsUnsafe { get; set; }

        [Property("DeviceTemperature", "DeviceTemperature", "General", "")]
        [DataMember]
        public float? DeviceTemperature { get; set; }

        [Property("DistanceInMm", "DistanceInMm", "General", "")]
        [DataMember]
        public int? DistanceInMm { get; set; }

        [Property("OperationBehaviour", "OperationBehaviour", "General", "")]
        [DataMember]
        public SpectralOperationBehavior OperationBehaviour { get; set; }

        [Property("ExecutionStep", "ExecutionStep", "General", "")]
        [DataMember]
        public ModuleCompensationFlags ExecutionStep { get; set; }

        // END Additional Information section

        [Property("ProducingApplication", "ProducingApplication", "General", "")]
        [DataMember]
        public string ProducingApplication { get; set; }

        [Property("DeviceType", "DeviceType", "General", "")]
        [DataMember]
        public string DeviceType { get; set; }

        [Property("DeviceSerial", "DeviceSerial", "General", "")]
        [DataMember]
        public string DeviceSerial { get; set; }

        [Property("DeviceProfile", "DeviceProfile", "General", "")]
        [DataMember]
        public string DeviceProfile { get; set; }

        [Property("WhiteCertificateName", "WhiteCertificateName", "Certificates", "")]
        [DataMember]
        public string WhiteCertificateName { get; set; }

        [Property("BlackCertificateName", "BlackCertificateName", "Certificates", "")]
        [DataMember]
        public string BlackCertificateName { get; set; }

        [Property("RfbCertificateName", "RfbCertificateName", "Certificates", "")]
        [DataMember]
        public string RfbCertificateName { get; set; }

        [Property("AdditionalCorrectionNameR", "AdditionalCorrectionNameR", "Certificates", "")]
        [DataMember]
        public string AdditionalCorrectionNameR { get; set; }

        [Property("AdditionalCorrectionNameT", "AdditionalCorrectionNameT", "Certificates", "")]
        [DataMember]
        public string AdditionalCorrectionNameT { get; set; }

        [DataMember]
        public SpectralMeasurementChannelType SourceType { get; set; }

        [DataMember]
        public SpectralStatusFlags StatusFlags { get; set; }

        [DataMember]
        public KeyedSpectralStatusFlagCollection UnsafeFlags { get; set; }

        [DataMember]
        public KeyedSpectralStatusFlagCollection InvalidFlags { get; set; }

        /// <summary>
        /// Stays null after construction. Clone keeps a null value as null instead of creating an
        /// empty array.
        /// </summary>
        [DataMember]
        public uint?[] DigInCounter { get; set; }

        [DataMember]
        public int CycleId { get; set; }

        [DataMember]
        public ushort? DigInsBeforeMeasurement { get; set; }

        [DataMember]
        public ushort? DigInsChangeDuringMeasurement { get; set; }

        [DataMember]
        public ushort? DigInsAfterMeasurement { get; set; }

        /// <summary>
        /// Neither constructor sets this array or NumberOfStopTriggerEdges, so both are null on a
        /// new instance until a caller assigns them.
        /// </summary>
        [DataMember]
        public uint[] NumberOfStartTriggerEdges { get; set; }

        [DataMember]
        public uint[] NumberOfStopTriggerEdges { get; set; }

        [DataMember]
        public List<Property> AdditionalProperties { get; set; }

        /// <summary>
        /// The timestamp defaults to the current UTC time from CalrefenDateTime.
        /// </summary>
        public SpectrumInformation() : this(CalrefenDateTime.UtcNow) { }

        /// <summary>
        /// The parameterless constructor routes through here with CalrefenDateTime.UtcNow, so both
        /// paths set the same defaults.
        /// </summary>
        public SpectrumInformation(DateTime timeStamp)
        {
            TimeStamp = timeStamp;
            ListMetaInfoModule = new List<ModuleInformation>();
            ListMetaInfoLamp = new List<LampInformation>();
            ListMetaInfoHead = new List<HeadInformation>();
            SourceType = SpectralMeasurementChannelType.Unspecified;
            StatusFlags = SpectralStatusFlags.None;
            // Reusing the reset method keeps the validity defaults after construction the same as
            // after a later reset: empty flag collections and both booleans false.
            ResetInvalidUnsafe();
            DigInCounter = null;
            AdditionalProperties = new List<Property>();
        }

        /// <summary>
        /// resets the states IsInvalid, IsUnsafe, InvalidFlags and UnsafeFlags to their default values
        /// </summary>
        public void ResetInvalidUnsafe()
        {
            // New collections are assigned rather than clearing the existing ones, so any other
            // holder of the previous collections keeps their contents.
            InvalidFlags = new KeyedSpectralStatusFlagCollection();
            UnsafeFlags = new KeyedSpectralStatusFlagCollection();
            IsInvalid = false;
            IsUnsafe = false;
        }

        /// <summary>
        /// Clone SpectrumInformation
        /// </summary>
        public SpectrumInformation Clone()
        {
            var self = this;
            // MemberwiseClone copies value members such as timestamps, flags and nullable numbers,
            // while reference members like the lists and arrays would still point at the source's
            // instances. That is why the statements below replace them.
            var clone = (SpectrumInformation)MemberwiseClone();
            // Clone the variable objects
            clone.ListMetaInfoModule = self.ListMetaInfoModule.Clone();
            clone.ListMetaInfoLamp = self.ListMetaInfoLamp.Clone();
            clone.ListMetaInfoHead = self.ListMetaInfoHead.Clone();
            // A null flag collection in the source becomes an empty collection in the clone,
            // whereas a null DigInCounter stays null.
            clone.UnsafeFlags = UnsafeFlags != null ? UnsafeFlags.Clone() : new KeyedSpectralStatusFlagCollection();
            clone.InvalidFlags = InvalidFlags != null ? InvalidFlags.Clone() : new KeyedSpectralStatusFlagCollection();
            // Array.Clone copies the nullable uint elements by value, so changing a counter in the
            // clone does not change the source.
            clone.DigInCounter = (uint?[])DigInCounter?.Clone();
            // The clone gets a new list filled with the result of each item's own Clone, so adding
            // or removing properties on the clone leaves the source list unchanged.
            clone.AdditionalProperties = new List<Property>();
            foreach (var item in self.AdditionalProperties)
            {
                clone.AdditionalProperties.Add(item.Clone());
            }

            // NumberOfStartTriggerEdges and NumberOfStopTriggerEdges are copied, so the clone
            // does not share those arrays with the source. A null array stays null.
            clone.NumberOfStartTriggerEdges = (uint[])NumberOfStartTriggerEdges?.Clone();
            clone.NumberOfStopTriggerEdges = (uint[])NumberOfStopTriggerEdges?.Clone();
            return clone;
        }

        /// <summary>
        /// Explicit implementation of the non-generic interface, so callers holding a
        /// System.ICloneable get the same copy as the typed Clone, returned as object.
        /// </summary>
        object System.ICloneable.Clone()
        {
            return Clone();
        }
    }
}
