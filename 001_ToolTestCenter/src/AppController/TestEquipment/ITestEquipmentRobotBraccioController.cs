/*
 * Equipment controller driven through a named serial port, with movements held as string pairs and
 * a root path string for them.
 */
using System.Collections.Generic;
using CALREFEN.Driver.TestEquipment;

namespace Tool.TestCenter.AppController.TestEquipment;

public interface ITestEquipmentRobotBraccioController : ITestEquipmentController
{
    string SerialPort { get; }

    Dictionary<string, string> Movements { get; }

    string MovementsRootPath { get; }
}
