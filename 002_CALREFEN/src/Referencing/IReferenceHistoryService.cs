using System;
using System.Collections.Generic;
using CALREFEN.Common.Data;
using CALREFEN.Driver;

namespace CALREFEN.Referencing
{
    /// <summary>
    /// Provides the functionality to store and retrieve reference measurements.
    /// </summary>
    public interface IReferenceHistoryService
    {
        /// <summary>
        /// Gets or sets the maximum number of reference spectra per channel to keep.
        /// </summary>
        uint MaximumReferenceSpectraPerChannelToKeep { get; set; }

        /// <summary>
        /// Gets or sets the maximum length of energy trends.
        /// </summary>
        TimeSpan MaximumEnergyTrendLength { get; set; }

        /// <summary>
        /// MaximumEnergyTrendLength bounds how long the appended trends are kept.
        /// </summary>
        void AppendEnergyTrends(ReferenceMeasurementResultBase rmr);

        void AddToHistory(ReferenceMeasurementResultBase referenceMeasurementResult);

        /// <summary>
        /// Looks up by unit name; the V2 service goes through a unit key instead.
        /// </summary>
        ReferenceMeasurementQuickInfo[] GetHistory(string measurementUnitName);

        /// <summary>
        /// An entry is identified by unit, type and timestamp, not by an id.
        /// </summary>
        ReferenceMeasurementResultBase GetReferenceMeasurementFromHistory(string measurementUnitName, ReferenceMeasurementType referenceMeasurementType, DateTime timestamp);

        IEnumerable<NamedByteData> GetSnapshot();

        bool IsInitialized { get; }

        /// <summary>
        /// Keeps references only while this is set.
        /// </summary>
        bool StoreReferences { get; set; }

        string Path { get; }

        IEnumerable<ReferenceMeasurementResultBase> GetLastValidReferences(string measurementUnitName);

        void DeInit();

        /// <summary>
        /// Brings the service in line with the current list of measurement units.
        /// </summary>
        void Update(IList<IMeasurementUnit> measurementUnits);
    }
}
