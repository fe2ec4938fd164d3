/*
 * Contract for view models that attach to and detach from their model.
 */
namespace CALREFEN.UI.WPF;

public interface IModelChangeListeningViewModel
{
    void AttachToModel();
    void DetachFromModel();
}
