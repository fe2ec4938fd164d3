/*
 * A navigation bar item whose command turns GoBackParameter into a back-navigation request on the
 * frame of the page that owns the item's list. The constructor wires a RelayCommand to
 * CommandExecute and CommandCanExecute. CanExecute is true only while IsEnabled holds and the
 * parameter is null, a page view model, a Type or an int. Each change of IsEnabled passes the
 * command to UpdateCommands.
 */
using CALREFEN.UI.Base;
using System;
using System.Windows.Input;
using CALREFEN.Babel;

namespace CALREFEN.UI.WPF.Base;

public class PageHeaderNavigationBarItemViewModel : ListItemViewModelBase<PageHeaderNavigationBarViewModel, PageHeaderNavigationBarItemViewModel>
{
    private ICommand _command;

    /// <summary>
    /// Items start enabled and show their separator.
    /// </summary>
    private bool _isEnabled = true;
    private bool _isSeparatorVisible = true;
    private LazyLocalizationString _label;

    /// <summary>
    /// Gets or sets the Command for this item.
    /// </summary>
    public ICommand Command
    {
        get => _command;
        set
        {
            if (ReferenceEquals(value, _command))
            {
                return;
            }

            _command = value;
            OnPropertyChanged(nameof(Command));
        }
    }

    private void CommandExecute()
    {
        // Without a list, page or frame there is nothing to navigate, so the command quietly
        // returns.
        if (List?.Page?.Frame is not { } frame)
        {
            return;
        }

        // The parameter picks the overload. Null uses the parameterless RequestGoBack, a page view
        // model or a Type targets that page, and an int is passed on as a step count. Any other
        // type does nothing here.
        if (GoBackParameter is null)
        {
            frame.RequestGoBack();
        }
        else if (GoBackParameter is PageViewModelBase pageViewModel)
        {
            frame.RequestGoBack(pageViewModel);
        }
        else if (GoBackParameter is Type pageViewModelType)
        {
            frame.RequestGoBack(pageViewModelType);
        }
        else if (GoBackParameter is int steps)
        {
            frame.RequestGoBack(steps);
        }
    }

    /// <summary>
    /// Uses the same type checks as CommandExecute, so a parameter of another type leaves the
    /// command disabled.
    /// </summary>
    private bool CommandCanExecute()
    {
        return IsEnabled
               && (GoBackParameter is null
                   || GoBackParameter is PageViewModelBase
                   || GoBackParameter is Type
                   || GoBackParameter is int);
    }

    public bool IsEnabled
    {
        get => _isEnabled;
        set
        {
            if (value == _isEnabled)
            {
                return;
            }

            _isEnabled = value;
            OnPropertyChanged(nameof(IsEnabled));

            // IsEnabled feeds CommandCanExecute, so the command is handed to UpdateCommands after
            // each change.
            UpdateCommands(Command);
        }
    }

    public bool IsSeparatorVisible
    {
        get => _isSeparatorVisible;
        set
        {
            if (value == _isSeparatorVisible)
            {
                return;
            }

            _isSeparatorVisible = value;
            OnPropertyChanged(nameof(IsSeparatorVisible));
        }
    }

    public LazyLocalizationString Label
    {
        get => _label;
        set
        {
            if (value == _label)
            {
                return;
            }

            _label = value;
            OnPropertyChanged(nameof(Label));
        }
    }

    /// <summary>
    /// Read on every execute and can-execute check. It should be null, a PageViewModelBase, a Type
    /// or an int.
    /// </summary>
    public object GoBackParameter { get; set; }

    public PageHeaderNavigationBarItemViewModel()
    {
        Command = new RelayCommand(CommandExecute, CommandCanExecute);
    }
}
