/*
 * Keeps a list of dialog items in step with a provider's input requests and shows them one at a
 * time through a dialog host. Update filters the requests by scope, optional measurement system
 * and an exclusion pattern, then matches each by type and UniqueID against the current items.
 * Matches are updated in place, new requests get new items, and items with no request left are
 * removed, with the dialog closed if it is the one shown. ShowNextDialog opens the first enabled
 * item when none is selected, and CloseDialog clears the selection and moves on, so closing one
 * dialog brings up the next.
 */
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Driver;
using CALREFEN.Toolkit.Control;
using CALREFEN.UI.Base;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using CALREFEN.UI.WPF.TypeConversion;

namespace CALREFEN.UI.WPF.ViewModels.Measurement
{
    /// <summary>
    /// Base for one pending request in the list. IsEnabled marks the item as eligible to be shown,
    /// and subclasses supply the request and how to show and refresh it.
    /// </summary>
    public abstract class DialogListItemViewModel : ListItemViewModelBase<DialogListViewModel, DialogListItemViewModel>
    {
        private bool _isEnabled;
        protected bool _useAppWindowAsParent;

        protected abstract void OnShow();

        public abstract InputRequestBase Request { get; }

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
                OnPropertyChanged();
            }
        }

        public abstract void Update(InputRequestBase item);

        /// <summary>
        /// Disabling the item before OnShow keeps ShowNextDialog from choosing it again while its
        /// dialog is open.
        /// </summary>
        public void Show()
        {
            IsEnabled = false;
            OnShow();
        }

        /// <summary>
        /// Goes through the owning list so the selection is cleared and the next enabled item is
        /// shown. Nothing happens when the item has no list.
        /// </summary>
        protected void Close(MessageDialogViewModel dialog = null)
        {
            List?.CloseDialog(dialog);
        }
    }

    public class DialogListViewModel : ListViewModelBase<DialogListViewModel, DialogListItemViewModel>
    {
        /// <summary>
        /// Guards both Update and ShowNextDialog. Monitor locks are reentrant, so the CloseDialog
        /// calls made inside Update can re-enter ShowNextDialog on the same thread.
        /// </summary>
        private readonly object _itemsLock;
        private string? _measurementSystemName;

        public DialogListViewModel(IInputRequestProvider model, MessageDialogHostViewModel dialogHost, InputRequestScope scope) : this(null, model, dialogHost, scope)
        {
        }

        public DialogListViewModel(string? measurementSystemName, IInputRequestProvider model, MessageDialogHostViewModel dialogHost, InputRequestScope scope)
        {
            DialogHost = dialogHost;
            Items = new UIObservableCollection<DialogListItemViewModel>();
            _itemsLock = new object();
            Scope = scope;
            Update(measurementSystemName, model);
        }

        /// <summary>
        /// Returns or sets exactly which requests will be handled.
        /// </summary>
        public InputRequestScope Scope { get; set; }

        /// <summary>
        /// Returns the model
        /// </summary>
        public IInputRequestProvider Model { get; private set; }

        /// <summary>
        /// Returns or sets the reference to the dialog host bound to this control
        /// </summary>
        public MessageDialogHostViewModel DialogHost { get; }

        /// <summary>
        /// Requests whose Group matches this pattern are dropped. Requests without a Group are
        /// always kept.
        /// </summary>
        public Regex? ExcludeMatch { get; set; }

        /// <summary>
        /// A request passes the scope filter if any of its flags overlaps Scope. With Scope A|B, a
        /// request of scope B gives a non-zero AND and is kept, while one of scope C is dropped. A
        /// null or empty system name calls GetRequests without a name.
        /// </summary>
        public void Update()
        {
            lock (_itemsLock)
            {
                // This snapshot of the current items loses every item that gets matched to a
                // request, so whatever remains afterwards has no request left and is removed
                // below.
                var itemsCopy = new UIObservableCollection<DialogListItemViewModel>(Items);

                // Filter to get only the applicable dialogs requests.
                var dialogRequests = (!string.IsNullOrEmpty(_measurementSystemName)
                        ? Model.GetRequests(_measurementSystemName)
                        : Model.GetRequests())
                    .Where(r => (r.Scope & Scope) != 0)
                    .ToList();
                if (ExcludeMatch != null)
                {
                    dialogRequests = dialogRequests.Where(x => x.Group == null || !ExcludeMatch.IsMatch(x.Group)).ToList();
                }

                // Each request type is matched only against items of its own list item type, by
                // UniqueID. A new item is built for every request, but it is added only when there
                // is no match.
                foreach (var dialogRequest in dialogRequests.OfType<DialogRequest>())
                {
                    var oldItem = itemsCopy.OfType<MessageDialogListItemViewModel>().FirstOrDefault(x => x.Model.UniqueID.Equals(dialogRequest.UniqueID));
                    AddOrUpdate(itemsCopy, dialogRequest, new MessageDialogListItemViewModel(dialogRequest), oldItem);
                }

                foreach (var dialogRequest in dialogRequests.OfType<ProgressDialogRequest>())
                {
                    var oldItem = itemsCopy.OfType<ProgressDialogListItemViewModel>().FirstOrDefault(x => x.Model.UniqueID.Equals(dialogRequest.UniqueID));
                    AddOrUpdate(itemsCopy, dialogRequest, new ProgressDialogListItemViewModel(dialogRequest), oldItem);
                }

                foreach (var dialogRequest in dialogRequests.OfType<InputDialogRequest>())
                {
                    var oldItem = itemsCopy.OfType<InputDialogListItemViewModel>().FirstOrDefault(x => x.Model.UniqueID.Equals(dialogRequest.UniqueID));
                    AddOrUpdate(itemsCopy, dialogRequest, new InputDialogListItemViewModel(dialogRequest), oldItem);
                }

                foreach (var dialogRequest in dialogRequests.OfType<OpenFileDialogRequest>())
                {
                    var oldItem = itemsCopy.OfType<OpenFileDialogListItemViewModel>().FirstOrDefault(x => x.Model.UniqueID.Equals(dialogRequest.UniqueID));
                    AddOrUpdate(itemsCopy, dialogRequest, new OpenFileDialogListItemViewModel(dialogRequest), oldItem);
                }

                foreach (var dialogRequest in dialogRequests.OfType<FolderBrowserRequest>())
                {
                    var oldItem = itemsCopy.OfType<FolderBrowserListItemViewModel>().FirstOrDefault(x => x.Model.UniqueID.Equals(dialogRequest.UniqueID));
                    AddOrUpdate(itemsCopy, dialogRequest, new FolderBrowserListItemViewModel(dialogRequest), oldItem);
                }

                foreach (var dialogRequest in dialogRequests.OfType<SaveFileDialogRequest>())
                {
                    var oldItem = itemsCopy.OfType<SaveFileDialogListItemViewModel>().FirstOrDefault(x => x.Model.UniqueID.Equals(dialogRequest.UniqueID));
                    AddOrUpdate(itemsCopy, dialogRequest, new SaveFileDialogListItemViewModel(dialogRequest), oldItem);
                }

                // The leftover items have lost their request. If one of them is the shown item,
                // its dialog is closed first, which clears the selection.
                foreach (var item in itemsCopy)
                {
                    if (item == SelectedItem)
                    {
                        CloseDialog(DialogHost.ActiveDialog);
                    }

                    Items.Remove(item);
                }

                // A selection that is no longer part of Items also has its active dialog closed.
                if (SelectedItem != null && !Items.Contains(SelectedItem))
                {
                    CloseDialog(DialogHost.ActiveDialog);
                }
            }

            // Runs after the lock is released and takes it again itself. It opens the next enabled
            // item if nothing is shown.
            ShowNextDialog();
        }

        /// <summary>
        /// Works on the snapshot: removing oldItem from it keeps that item alive in Items. A new
        /// item goes straight into Items, not the snapshot, so the cleanup loop never sweeps it.
        /// </summary>
        private void AddOrUpdate(UIObservableCollection<DialogListItemViewModel> items, InputRequestBase request, DialogListItemViewModel newItem, DialogListItemViewModel? oldItem)
        {
            if (oldItem != null && SelectedItem == oldItem)
            {
                // A request that is disabled while its dialog is shown closes that dialog. The
                // item stays in the snapshot and is then removed from Items by the cleanup loop.
                if (!request.IsEnabled)
                {
                    CloseDialog(DialogHost.ActiveDialog);
                }
                else
                {
                    oldItem.Update(request);
                    // The shown item stays disabled so ShowNextDialog does not pick it again.
                    oldItem.IsEnabled = false;
                    items.Remove(oldItem);
                    return;
                }
            }

            if (oldItem != null)
            {
                oldItem.Update(request);
                items.Remove(oldItem);
            }
            else
            {
                Items.Add(newItem);
            }
        }

        /// <summary>
        /// Replaces the source and the system name, then refreshes at once.
        /// </summary>
        public void Update(string? measurementSystemName, IInputRequestProvider model)
        {
            _measurementSystemName = measurementSystemName;
            Model = model;
            Update();
        }

        /// <summary>
        /// Only one dialog is shown at a time. While an item is selected this returns; otherwise it
        /// picks the first enabled item in list order.
        /// </summary>
        public void ShowNextDialog()
        {
            lock (_itemsLock)
            {
                if (SelectedItem != null)
                {
                    return;
                }

                var item = Items.FirstOrDefault(x => x.IsEnabled);
                if (item == null)
                {
                    return;
                }

                SelectedItem = item;
                item.Show();
            }
        }

        /// <summary>
        /// The order matters: the selection must be cleared before ShowNextDialog, which returns
        /// early while an item is selected.
        /// </summary>
        public void CloseDialog(MessageDialogViewModel dialog)
        {
            DialogHost.CloseDialog(dialog);
            SelectedItem = null;
            ShowNextDialog();
        }
    }
}
