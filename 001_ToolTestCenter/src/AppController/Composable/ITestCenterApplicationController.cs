/*
 * Declares what the test center's application controller exposes to the rest of the program. It
 * lists equipment controllers by kind (power, pressure, robot, digital I/O, label printing, filter
 * changers), the filter changer manager, the test mode, the instance slots and flags for reference
 * warnings. Through its base interfaces it is also configurable, initializable and a provider of
 * diagnostic cases.
 */
using System.Collections.Generic;
using CALREFEN.Common;
using CALREFEN.Composables;
using CALREFEN.Driver.TestEquipment;
using CALREFEN.Interface;
using CALREFEN.Toolkit;
using CALREFEN.Toolkit.Configuration;
using Tool.TestCenter.AppController.TestEquipment;
using Tool.TestCenter.Core;
using Tool.TestCenter.Core.HardwareDevice;

namespace Tool.TestCenter.AppController.Composable;

public interface ITestCenterApplicationController : IApplicationController, IDiagnosticCaseProvider, IConfigurable, IInitializable
{
    IList<ITestEquipmentPowerConsumptionController> PowerConsumptionControllers { get; }

    IList<ITestEquipmentPressureTestController> PressureTestControllers { get; }

    IList<ITestEquipmentRobotBraccioController> RobotBraccioControllers { get; }

    IList<ITestEquipmentDioController> DioControllers { get; }

    IList<ITestEquipmentLabelPrinter> LabelPrinters { get; }

    IList<ITestEquipmentFilterChangerController> FilterChangers { get; }

    TcFilterChangerManager FilterChangerManager { get; }

    TestCenterTestMode TestMode { get; }

    bool SupportsMultipleInstances { get; }

    IComposableCollection<TcInstanceSlot> Slots { get; }

    bool AllowInternalRefWarnings { get; }

    bool AllowExternalRefWarnings { get; }

    bool TrackInternalRef { get; }
}
