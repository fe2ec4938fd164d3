/*
 * Equipment controller reading current and voltage of the 12 V and 24 V power lines as doubles.
 */
using CALREFEN.Driver.TestEquipment;

namespace Tool.TestCenter.AppController.TestEquipment;

public interface ITestEquipmentPowerConsumptionController : ITestEquipmentController
{
    double Get12VPowerLineCurrent();

    double Get12VPowerLineVoltage();

    double Get24VPowerLineCurrent();

    double Get24VPowerLineVoltage();
}
