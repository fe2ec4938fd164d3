/*
 * Describes one context-menu entry whose properties are fixed after construction. The first
 * constructor always builds a separator, with no command, id or hide flag. The second builds a
 * command entry and is the only way to set Command, Id and HideIfDisabled.
 */
using System.Windows.Input;
using CALREFEN.Babel;

namespace CALREFEN.UI.WPF.ViewModels.ResultView;

public class ContextCommandModel
{
    public LazyLocalizationString Header { get; }
    public bool IsSeparator { get; }
    public ICommand Command { get; }
    public string IconKey { get; }
    public bool IsChecked { get; }
    public bool HideIfDisabled { get; }
    public string Id { get; }

    public ContextCommandModel(LazyLocalizationString header = null, bool isChecked = false, string iconKey = null)
    {
        Header = header;
        IsChecked = isChecked;
        IconKey = iconKey;
        IsSeparator = true;
    }

    public ContextCommandModel(LazyLocalizationString header, ICommand command, string id = null, bool isChecked = false, string iconKey = null, bool hideIfDisabled = false)
    {
        Header = header;
        Command = command;
        Id = id;
        IsChecked = isChecked;
        IconKey = iconKey;
        HideIfDisabled = hideIfDisabled;
    }
}
