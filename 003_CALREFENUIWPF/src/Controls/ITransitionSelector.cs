/*
 * Contract that picks a transition effect for replacing old content with new content in a
 * container.
 */
using System.Windows;

namespace CALREFEN.UI.WPF.Controls;

public interface ITransitionSelector
{
    TransitionEffect GetTransition(object oldContent, object newContent, DependencyObject container);
}
