using System.Collections;
using System.Windows;
using System.Windows.Input;

namespace CALREFEN.UI.WPF.Behaviors;

/// <summary>
/// Replaces an element's CommandBindings with the given collection whenever the attached value
/// changes.
/// </summary>
public static class SetCommandBindingsBehavior
{
    public static readonly DependencyProperty ValueProperty = DependencyProperty.RegisterAttached("Value", typeof(CommandBindingCollection), typeof(SetCommandBindingsBehavior), new UIPropertyMetadata(default(CommandBindingCollection), OnValueChanged));


    public static CommandBindingCollection? GetValue(UIElement uie)
    {
        return (CommandBindingCollection)uie.GetValue(ValueProperty);
    }

    public static void SetValue(UIElement uie, CommandBindingCollection value)
    {
        uie.SetValue(ValueProperty, value);
    }

    private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not UIElement uie) return;

        // Setting null clears nothing; the element keeps its previous bindings.
        if (e.NewValue is not CommandBindingCollection commandBindings) return;

        // NOTE:  Luckily for us there's this public method which literally
        // just calls the CommandBindingCollection's private AddRange method,
        // which in turn just calls Add() on each CommandBinding item within
        // the provided sequence, which finally just adds it to its internal
        // array list collection for the specific managed type.
        //
        //     https://referencesource.microsoft.com/#PresentationCore/System/Windows/Input/CommandManager.cs,532
        //
        // So it's worth noting that it doesn't take any steps to ensure no
        // binding exists between the same combination of RoutedCommand and
        // owner type, which is what you might think..
        //
        //     https://referencesource.microsoft.com/#WindowsBase/Base/System/Windows/Input/_CommandBinding.cs,f182bfc5eed808aa
        //
        // As such, we need to clear out the element's existing binding for
        // the type before we just clobber the array with a bunch of duplicate
        // commands..
        uie.CommandBindings.Clear();
        uie.CommandBindings.AddRange((ICollection)commandBindings);
    }
}
