/*
 * Equipment controller giving the name of its printer and the label template to print with.
 */
namespace CALREFEN.Driver.TestEquipment;

public interface ITestEquipmentLabelPrinter : ITestEquipmentController
{
    string PrinterName { get; }

    string PrinterTemplate { get; }
}
