using CALREFEN.Composables;

namespace CALREFEN.Driver.TestEquipment
{
    /// <summary>
    /// A piece of test equipment (filter changer, DIO, power supply, ...) linked to an application
    /// controller, which picks its controllers out by their interface.
    /// </summary>
    public interface ITestEquipmentController : IComposable
    {
    }
}
