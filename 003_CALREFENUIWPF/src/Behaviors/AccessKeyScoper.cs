using System.Windows;
using System.Windows.Input;

namespace CALREFEN.UI.WPF.Behaviors;

/// <summary>
/// Makes an element the scope of the access keys inside it, so a popup's access keys do not reach
/// the window behind it.
/// </summary>
public static class AccessKeyScoper
{
    public static readonly DependencyProperty IsAccessKeyScopeProperty =
        DependencyProperty.RegisterAttached("IsAccessKeyScope", typeof(bool), typeof(AccessKeyScoper),
            new PropertyMetadata(false, OnIsAccessKeyScopeChanged));

    public static bool GetIsAccessKeyScope(DependencyObject d) => (bool) d.GetValue(IsAccessKeyScopeProperty);

    public static void SetIsAccessKeyScope(DependencyObject d, bool value) => d.SetValue(IsAccessKeyScopeProperty, value);

    private static void OnIsAccessKeyScopeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (e.NewValue is true) AccessKeyManager.AddAccessKeyPressedHandler(d, OnAccessKeyPressed);
        else AccessKeyManager.RemoveAccessKeyPressedHandler(d, OnAccessKeyPressed);
    }

    private static void OnAccessKeyPressed(object sender, AccessKeyPressedEventArgs e)
    {
        if (e.Handled || e.Scope != null || !GetIsAccessKeyScope((DependencyObject) sender)) return;
        e.Scope = sender;
        e.Handled = true;
    }
}
