/*
 * Holds a popup's content and anchor with change notification, plus an optional callback run when
 * the popup closes. Host and Parent are filled in by the host when the popup opens and cleared
 * when it closes.
 */
using System;
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.ViewModels.Popup;

public class PopupViewModel : ViewModelBase
{
    private ViewModelBase? _content;
    private ViewModelBase? _anchor;

    public PopupViewModel(ViewModelBase? content = null, ViewModelBase? anchor = null, Action<PopupViewModel>? onClosed = null)
    {
        _content = content;
        _anchor = anchor;
        OnClosed = onClosed;
        CloseCommand = new(Close);
    }

    public PopupHostViewModel? Host { get; internal set; }

    public PopupViewModel? Parent { get; internal set; }

    public ViewModelBase? Content
    {
        get => _content;
        set
        {
            if (value == _content)
                return;

            _content = value;
            OnPropertyChanged();
        }
    }

    public ViewModelBase? Anchor
    {
        get => _anchor;
        set
        {
            if (value == _anchor)
                return;

            _anchor = value;
            OnPropertyChanged();
        }
    }

    public Action<PopupViewModel>? OnClosed { get; set; }

    public void Close()
    {
        // Does nothing when the popup is not open on a host; otherwise the host closes it along
        // with every popup after it.
        Host?.Close(this);
    }

    public RelayCommand CloseCommand { get; }
}
