/*
 * Holds one history entry of a reference measurement, keyed by a LiteDB ObjectId. It ties a
 * measurement unit, profile, device, process controller and tolerance level to a timestamp, a
 * measurement type and a rejected flag. The reference data file is linked by ObjectId and the
 * metadata file by Guid. The parameterless constructor and settable properties let LiteDB's mapper
 * build instances.
 */
using LiteDB;
using CALREFEN.Common.Constants;
using System;

namespace CALREFEN.Referencing
{
    internal class DatabaseReferenceHistoryInfoEntry
    {
        public DatabaseReferenceHistoryInfoEntry() { }
        public ObjectId Id { get; set; }
        public string UnitKey { get; set; }
        public Guid MeasurementUnitId { get; set; }
        public string ProfileName { get; set; }
        public string DeviceSerial { get; set; }
        public ToleranceLevel ToleranceLevel { get; set; }
        public DateTime Timestamp { get; set; }
        public string ProcessControllerName { get; set; }
        public string MeasurementUnitName { get; set; }
        public ReferenceMeasurementType ReferenceMeasurementType { get; set; }
        public bool Rejected { get; set; }
        public ObjectId ReferenceDataFileId { get; set; }
        public Guid ReferenceMetaDataFileId { get; set; }

        /// <summary>
        /// The "R" specifier prints Timestamp in RFC 1123 form with a GMT suffix and does not
        /// convert the value to UTC first.
        /// </summary>
        public override string ToString()
            => string.Format("Unit = {0}, Type = {1}, Timestamp = {2:R}, Tolerance = {3}, Rejected = {4}, UnitKey = {5}, Id = {6}, DataId = {7}, MetaDataId = {8}", MeasurementUnitName, ReferenceMeasurementType, Timestamp, ToleranceLevel, Rejected, UnitKey, Id, ReferenceDataFileId, ReferenceMetaDataFileId);
    }
}
