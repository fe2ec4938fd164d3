/*
 * Descriptive settings of a path, such as scan mode, size, line speed, repeat count and offsets,
 * kept as plain auto-properties. Path inherits them, and each carries DataMember like Path's own
 * serialized members. No logic or validation is attached, so values are stored exactly as set.
 */
using System;
using System.Runtime.Serialization;

namespace CALREFEN.Driver.Data.Positioning
{
    public class PathMetaData
    {
        #region constructor

        #endregion

        #region properties
        [DataMember]
        public bool WaitAtParkPosition { get; set; }
        [DataMember]
        public ScanMode ScanMode { get; set; }
        [DataMember]
        public double Width { get; set; }
        [DataMember]
        public double Length { get; set; }
        [DataMember]
        public int Points { get; set; }
        [DataMember]
        public double Center { get; set; }
        [DataMember]
        public bool UpdateLineSpeed { get; set; }
        [DataMember]
        public double LineSpeed { get; set; }
        [DataMember]
        public int RepeatCount { get; set; }
        [DataMember]
        public double ConveyorOffsetMm { get; set; }
        [DataMember]
        public double TriggerPointOffsetMm { get; set; }
        [DataMember]
        public bool MapToLoadCoordinates { get; set; }
        [DataMember]
        public string SelectedStartTriggerName { get; set; }
        [DataMember]
        public Int32 NoOfAir { get; set; }
        #endregion
    }
}
