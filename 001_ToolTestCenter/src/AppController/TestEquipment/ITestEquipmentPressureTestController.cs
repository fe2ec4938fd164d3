/*
 * Equipment controller exposing its pressure test devices as a composable collection of
 * AteqModbusConnection items.
 */
using CALREFEN.Composables;
using CALREFEN.Driver.TestEquipment;
using Tool.TestCenter.AppController.Composable.Ateq;

namespace Tool.TestCenter.AppController.TestEquipment;

public interface ITestEquipmentPressureTestController : ITestEquipmentController
{
    IComposableCollection<AteqModbusConnection> NumericalInputChannels { get; }
}
