/*
 * Keeps open popups as one chain in a list, where each popup after the first is a child of the one
 * before it. Opening under a parent first closes everything after that parent. For example, with
 * [A, B, C] open, Open(D, A) closes C, then B, and leaves [A, D]. Closing removes popups from the
 * end back to the given one, clearing each one's Host and Parent before its OnClosed runs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CALREFEN.UI.Base;

namespace CALREFEN.UI.WPF.ViewModels.Popup;

public class PopupHostViewModel : ViewModelBase
{
    private readonly ObservableCollection<PopupViewModel> _popups = new();

    public PopupHostViewModel()
    {
        Popups = new(_popups);
    }

    public ReadOnlyObservableCollection<PopupViewModel> Popups { get; }

    public IEnumerable<PopupViewModel> EnumerateChildPopups(PopupViewModel popup)
    {
        // Returns every popup after the given one in the chain; a popup that is not on this host
        // yields an empty sequence.
        return Popups.SkipWhile(x => x != popup).Skip(1);
    }

    public void Open(PopupViewModel popup, PopupViewModel? parent = null)
    {
        if (popup.Host is not null)
        {
            if (popup.Host != this)
            {
                throw new ArgumentException("Popup already opened on another host.");
            }

            if (popup.Parent != parent)
            {
                throw new ArgumentException("An open popup cannot be reparented.");
            }

            // Opening again with the same parent on the same host does nothing.
            return;
        }

        if (parent is not null && !_popups.Contains(parent))
        {
            throw new ArgumentException("Parent must be null or a popup already opened on this host.");
        }

        var parentIndex = parent is null ? -1 : _popups.IndexOf(parent);

        // With no parent the index is -1, so the first popup and every popup after it close.
        if (_popups.Count > parentIndex + 1)
        {
            Close(_popups[parentIndex + 1]);
        }

        popup.Parent = parent;
        popup.Host = this;
        _popups.Add(popup);
    }

    public void CloseAll()
    {
        Close(_popups.FirstOrDefault());
    }

    public void CloseAllChildren(PopupViewModel popup)
    {
        Close(_popups.SkipWhile(x => x != popup).Skip(1).FirstOrDefault());
    }

    internal void Close(PopupViewModel? popup)
    {
        // A null popup, or one that is not in the list, leaves the loop unentered, so CloseAll on
        // an empty host does nothing.
        while (_popups.Contains(popup))
        {
            var p = _popups.Last();
            _popups.RemoveAt(_popups.Count - 1);
            p.Host = null;
            p.Parent = null;

            if (p.OnClosed is not null)
            {
                p.OnClosed(p);
            }
        }
    }
}
