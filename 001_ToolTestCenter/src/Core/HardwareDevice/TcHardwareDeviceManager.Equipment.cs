using System;
using System.IO;
using System.Linq;
using CALREFEN.Composables;
using CALREFEN.Composables.Data;
using CALREFEN.Driver;
using Tool.TestCenter.Workflow.Tasks;

namespace Tool.TestCenter.Core.HardwareDevice;

public partial class TcHardwareDeviceManager
{
    #region Equipment

    /// <summary>
    /// Builds the first equipment of an equipment configuration file (*.oscx) and returns its control and
    /// its spectrometer device. On failure errorMsg is a localizable format and errorMsgParameters its
    /// parameters; an exception is also handed to exceptionNotification.
    /// </summary>
    public static bool CreateEquipment(string path, IUILink uiLink, Action<Exception> exceptionNotification,
        out IEquipmentControl driverControl, out ISpectrometerDevice instrument, out string errorMsg, out string[] errorMsgParameters)
    {
        driverControl = null;
        instrument = null;
        errorMsg = null;
        errorMsgParameters = null;
        try
        {
            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
            {
                errorMsg = "Equipment configuration '{0}' not found";
                errorMsgParameters = new[] { path };
                return false;
            }

            var store = ComposableConfigurationStoreExtensions.Load(path);
            var configuration = store.GetConfigurations(ComposableKind.Equipment).FirstOrDefault();
            var equipment = configuration == null ? null : new ComposableBuilder(store, false).Build(configuration.UniqueID) as IEquipment;
            instrument = equipment?.Devices.OfType<ISpectrometerDevice>().FirstOrDefault();
            if (instrument == null)
            {
                errorMsg = "No spectrometer device in equipment configuration '{0}'";
                errorMsgParameters = new[] { path };
                return false;
            }

            driverControl = equipment.GetEquipmentControl();
            LogInfo($"Equipment created from '{path}'");
            return true;
        }
        catch (Exception e)
        {
            LogError(e);
            exceptionNotification?.Invoke(e);
            errorMsg = "Equipment configuration '{0}' could not be created: {1}";
            errorMsgParameters = new[] { path, e.Message };
            return false;
        }
    }

    /// <summary>
    /// <see cref="CreateEquipment(string, IUILink, Action{Exception}, out IEquipmentControl, out ISpectrometerDevice, out string, out string[])"/>
    /// without a user interface link.
    /// </summary>
    public static bool CreateEquipment(string path, Action<Exception> exceptionNotification,
        out IEquipmentControl driverControl, out ISpectrometerDevice instrument, out string errorMsg, out string[] errorMsgParameters)
    {
        return CreateEquipment(path, null, exceptionNotification, out driverControl, out instrument, out errorMsg, out errorMsgParameters);
    }

    #endregion
}
