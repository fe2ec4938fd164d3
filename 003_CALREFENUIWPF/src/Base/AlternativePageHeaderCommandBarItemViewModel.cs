/*
 * Extends the page-header command bar item view model with a background theme entry key, and
 * raises a change notification only when the assigned key differs from the current one.
 */
namespace CALREFEN.UI.WPF.Base
{
    public class AlternativePageHeaderCommandBarItemViewModel :
        PageHeaderCommandBarItemViewModel
    {
        private string _backgroundThemeEntryKey;

        public string BackgroundThemeEntryKey
        {
            get { return _backgroundThemeEntryKey; }
            set
            {
                if (value == _backgroundThemeEntryKey)
                    return;

                _backgroundThemeEntryKey = value;
                OnPropertyChanged(nameof(BackgroundThemeEntryKey));
            }
        }
    }
}
