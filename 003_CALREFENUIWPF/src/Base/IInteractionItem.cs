namespace CALREFEN.UI.WPF.Base;

/// <summary>
/// Data context of an element that InteractionManager hit-tests and hands pointer input to; the
/// derived interfaces name the input an item takes.
/// </summary>
public interface IInteractionItem
{
}
