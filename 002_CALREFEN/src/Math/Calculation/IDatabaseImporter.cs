using System;
using CALREFEN.Common.Data;

namespace CALREFEN.Math.Calculation
{
    /// <summary>
    /// Interface for Database imports.
    /// </summary>
    public interface IDatabaseImporter
    {
        #region Methods
        /// <summary>
        /// Retrieves a scalar Result from persistance with the given id and pointIndex.
        /// </summary>
        /// <param name="id">The id of the wanted Result</param>
        /// <param name="loadId">The loadIndicator of the transfer session.</param>
        /// <param name="pointIndex">The index of the point inside the transfer session.</param>
        /// <returns>The corresponding scalar Result.</returns>
        IDoubleResult GetScalarResult(Guid id, string loadId, int pointIndex);

        /// <summary>
        /// Retrieves a Spectrum Result from persistance with the given id and pointIndex.
        /// </summary>
        /// <param name="id">The id of the wanted Result</param>
        /// <param name="loadId">The loadIndicator of the transfer session.</param>
        /// <param name="pointIndex">The index of the point inside the transfer session.</param>
        /// <returns>The corresponding spectrum Result.</returns>
        ISpectrumResult GetSpectrumResult(Guid id, string loadId, int pointIndex);

        /// <summary>
        /// Registers a scalar Result in persistance.
        /// </summary>
        /// <param name="id">The id of the Result.</param>
        /// <param name="product">The product associated with the Result.</param>
        /// <param name="group">The group of the Result.</param>
        /// <param name="result">The Result itself.</param>
        void RegisterScalarResult(Guid id,
                                  string product,
                                  string group,
                                  DatabaseImportResult result);

        /// <summary>
        /// Registers a spectrum Result in persistance.
        /// </summary>
        /// <param name="id">The id of the Result.</param>
        /// <param name="product">The product associated with the Result.</param>
        /// <param name="group">The group of the Result.</param>
        /// <param name="result">The Result itself.</param>
        void RegisterSpectrumResult(Guid id,
                                    string product,
                                    string group,
                                    DatabaseImportResult result);

        /// <summary>
        /// Retrieves statistics Result information from persistance.
        /// </summary>
        /// <param name="id">The id of the Result to retrieve.</param>
        /// <param name="loadId">the loadId of the import batch.</param>
        /// <returns>Calculation statistics of the data in a transfer session.</returns>
        ScalarStatisticsData GetStatisticsData(Guid id, string loadId);

        /// <summary>
        /// Registers a statistics Result in persistance.
        /// </summary>
        /// <param name="id">The id of the Result.</param>
        /// <param name="product">The product associated with the Result.</param>
        /// <param name="group">The group of the Result.</param>
        /// <param name="result">The Result itself.</param>
        void RegisterStatisticsResult(Guid id,
                                      string product,
                                      string group,
                                      DatabaseImportResult result);

        #endregion
    }
}
