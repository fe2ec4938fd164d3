using System.Collections.Generic;

namespace CALREFEN.Toolkit
{
    /// <summary>
    /// Defines a provider for data histories.
    /// </summary>
    public interface IDataHistoryProvider
    {
        /// <summary>
        /// Gets all available data histories.
        /// </summary>
        List<IDataHistory> GetAvailableDataHistories();
    }
}
