/*
 * Exposes one logging category's name and log level for editing. The level is not stored here: it
 * is read from and written to the Logger's global category table under the category's name, so
 * changes act on the shared logger.
 */
using CALREFEN.Common.Logging;
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.ViewModels;

public class LoggingCategoryViewModel : ViewModelBase
{
    #region LogLevel

    private LoggingCategory _loggingCategory;

    public LogLevel LogLevel
    {
        get
        {
            return GetLogLevel();
        }
        set
        {
            SetLogLevel(value);
        }
    }

    #endregion

    private void SetLogLevel(LogLevel value)
    {
        Logger.LoggingCategories[_loggingCategory.Name].LogLevel = value;
        OnPropertyChanged(nameof(LogLevel));

    }

    #region Constructor

    public LoggingCategoryViewModel(LoggingCategory category)
    {
        _loggingCategory = category;
        Name = category.Name;
        // Copies the level of the passed category into the global entry with the same name and
        // raises the notification.
        SetLogLevel(category.LogLevel);
    }

    #endregion

    private LogLevel GetLogLevel()
    {
        return Logger.LoggingCategories[_loggingCategory.Name].LogLevel;
    }

    #region Name

    public string Name { get; private set; }

    #endregion
}
