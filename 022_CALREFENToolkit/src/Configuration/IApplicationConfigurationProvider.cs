/*
 * WCF contract to read the application configuration section, replace it, and save it. Setting and
 * saving are separate operations, and SaveApplicationConfiguration takes no argument, so it works
 * on whatever configuration the service currently holds. Each operation declares
 * ApplicationControllerException as its fault type.
 */
namespace CALREFEN.Toolkit.Configuration
{
    using CALREFEN.Exceptions;

    using System.ServiceModel;

    [ServiceContract]
    public interface IApplicationConfigurationProvider
    {
        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        ConfigurationSection GetApplicationConfiguration();

        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        void SetApplicationConfiguration(ConfigurationSection configuration);

        [OperationContract]
        [FaultContract(typeof(ApplicationControllerException))]
        void SaveApplicationConfiguration();
    }
}
