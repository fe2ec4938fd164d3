using CALREFEN.Common;

namespace CALREFEN.Composables
{
    /// <summary>
    /// A composable that is initialized and deinitialized together with its child components.
    /// </summary>
    public interface IInitializableComposable : IComposable, IInitializable, IRemoveHardwareSpecificData
    {
    }
}
