/*
 * Callback contract for a whole-theme change or for one changed property of the current theme.
 */
namespace CALREFEN.UI.WPF.Theming
{
    public interface IThemeSelectorWeakChangeListener
    {
        void OnThemeChanged();
        void OnCurrentThemePropertyChanged(string propertyName);
    }
}
