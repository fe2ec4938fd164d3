using System;
using System.Windows;

namespace CALREFEN.UI.WPF.Controls;

/// <summary>
/// The <see cref="ConstantTransitionSelector"/> returns a transition effect that is of a specified constant type,
/// given to it in the <see cref="Transition"/> property.
/// </summary>
public class ConstantTransitionSelector : ITransitionSelector
{
    /// <summary>
    /// Gets or sets the type of the transition effect to create.
    /// </summary>
    public Type Transition { get; set; }

    /// <summary>
    /// Gets the transition effect indicating how update the element.
    /// </summary>
    /// <param name="oldContent">The old content of the transition control.</param>
    /// <param name="newContent">The new content of the transition control.</param>
    /// <param name="container">The container this transition selector belongs to.</param>
    /// <returns>
    /// A <see cref="TransitionEffect"/> describing how old elements will be updated.
    /// </returns>
    public TransitionEffect GetTransition(object oldContent, object newContent, DependencyObject container)
    {
        // Makes a new instance on every call, since each fade runs its own animation clock;
        // Transition must name a TransitionEffect type with a public parameterless constructor, or
        // this throws.
        return (TransitionEffect)Activator.CreateInstance(Transition);
    }
}
