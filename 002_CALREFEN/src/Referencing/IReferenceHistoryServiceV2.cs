using CALREFEN.Common;
using CALREFEN.Common.Data;
using System;
using System.Collections.Generic;

namespace CALREFEN.Referencing
{
    /// <summary>
    /// Provides the functionality to store and retrieve reference measurements and system images.
    /// </summary>
    public interface IReferenceHistoryServiceV2 : IDisposable
    {
        /// <summary>
        /// Adds the specified reference measurement to the history.
        /// </summary>
        /// <param name="referenceMeasurementResult">The reference measurement result.</param>
        void AddToHistory(ReferenceMeasurementResultBase referenceMeasurementResult);

        /// <summary>
        /// Keyed by process controller and unit name, unlike the older service, which uses the unit
        /// name alone.
        /// </summary>
        IEnumerable<ReferenceMeasurementResultBase> GetLastValidReferences(string processControllerName, string measurementUnitName);

        /// <summary>
        /// Returns one snapshot, where the older service returns an enumerable.
        /// </summary>
        NamedByteData GetSnapshot();

        /// <summary>
        /// Overview of all units; GetHistory below returns the entries of one unit key.
        /// </summary>
        ReferenceMeasurementsInfo[] GetHistoryOverview();

        /// <summary>
        /// Retrieve a key that can be used to retrieve history for the given unit type.
        /// </summary>
        /// <returns>Unit key</returns>
        string GetUnitKeyForInitializedMeasurementUnit(string processControllerName, string measurementUnitName);

        /// <summary>
        /// Gets summaries of all reference measurements available in the history.
        /// </summary>
        /// <returns>Summaries of reference measurements.</returns>
        ReferenceMeasurementQuickInfo[] GetHistory(string unitKey);

        /// <summary>
        /// Gets an individual reference measurement from the history.
        /// </summary>
        /// <param name="id">The identifier of the reference measurement.</param>
        /// <returns>Reference measurement.</returns>
        ReferenceMeasurementResultBase GetReferenceMeasurementFromHistory(string id);

        /// <summary>
        /// Deletes a previously stored reference from history.
        /// </summary>
        /// <param name="id">The identifier of the reference measurement which should be deleted.</param>
        void DeleteReferenceMeasurementFromHistory(string id);
    }
}
