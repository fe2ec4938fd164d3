using System.Collections.Generic;

namespace CALREFEN.Toolkit.Interfaces
{
    /// <summary>
    /// Finds the available services and keeps the one connected to and the default one.
    /// </summary>
    public interface IServiceConnectionProvider
    {
        IServiceDescription CurrentService { get; }

        IServiceDescription DefaultService { get; set; }

        IEnumerable<IServiceDescription> GetAvailableServices();
    }
}
