using System.Collections.Generic;

namespace CALREFEN.Toolkit
{
    /// <summary>
    /// This interface supports history collection an retrieving.
    /// </summary>
    public interface IDataHistoryProvider
    {
        /// <summary>
        /// Retrieves a collection of all available history data. 
        /// </summary>
        List<IDataHistory> GetAvailableDataHistories();
    }
}
